/*
 * Models for the bind-apply call: the request adds a mobile number and a registration IP to the
 * base fields, and the response carries only the base return fields.
 */
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    #region 请求
    /// <summary>
    /// 绑定申请请求接口
    /// </summary>
    public class BindApplyRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 用户手机号码
        /// </summary>
        public string user_mobile { get; set; }
        /// <summary>
        /// 注册ip
        /// </summary>
        public string user_ip
        {
            get
            {
                // Runs on every read, so the IP is looked up again each time the model is signed
                // and each time the form body is built.
                return Utility.GetIp();
            }
        }
    }

    #endregion

    #region 返回

    /// <summary>
    /// 绑定申请返回接口
    /// </summary>
    public class BindApplyResponseModel : BaseResponseModel
    {
    }
    #endregion
}
