using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    #region 请求
    /// <summary>
    /// 绑定提交请求接口
    /// </summary>
    public class BindSubmitRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 用户手机号码
        /// </summary>
        public string user_mobile { get; set; }
        /// <summary>
        /// 验证码, 绑定申请后, 手机号会收到验证码 * 必传
        /// </summary>
        public string validate_code { get; set; }
        /// <summary>
        /// 城市标识(可选参数[获取用户所在城市名称])
        /// </summary>
        public string city_name { get; set; }
        /// <summary>
        /// 区域标识(可选参数[获取用户所在区域名称])
        /// </summary>
        public string county_name { get; set; }
        /// <summary>
        /// 注册ip
        /// </summary>
        public string reg_ip
        {
            get
            {
                return Utility.GetIp();
            }
        }
    }

    #endregion

    #region 返回

    /// <summary>
    /// 绑定提交接口
    /// </summary>
    public class BindSubmitResponseModel : BaseResponseModel
    {
        /// <summary>
        /// 用户唯一uu登录ID
        /// </summary>
        public string openid { get; set; }
    }
    #endregion
}
