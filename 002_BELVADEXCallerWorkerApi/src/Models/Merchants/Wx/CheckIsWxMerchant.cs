using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Merchants.Wx
{
    /// <summary>
    /// 是否是微信的
    /// </summary>
    public class CheckIsWxMerchant
    {
        /// <summary>
        ///0或1, 默认0不是微信, 1则认为是微信
        /// </summary>
        public string IsWxMerchant { get; set; }

        public CheckIsWxMerchant()
        {
            // Defaults to "0", meaning not a messaging-app merchant, until set to "1".
            IsWxMerchant = "0";
        }
    }
}
