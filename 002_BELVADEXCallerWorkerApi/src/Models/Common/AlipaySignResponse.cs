/*
 * Carries a payment signature string. The nested AlipayInfo with Code and Money is a separate type
 * and is not one of the response's own properties.
 */
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Models.Common
{
    /// <summary>
    /// 获取支付宝签名返回对象
    /// </summary>
    public class AlipaySignResponse
    {
        /// <summary>
        /// 传入的
        /// </summary>
        public class AlipayInfo
        {
            public string Code { get; set; }
            public string Money { get; set; }
        }

        public string AlipaySign { get; set; }
    }
}
