/*
 * Models for the unbind call: the request sends the base fields plus an openid read live from
 * UUContext.OpenID, and the response adds nothing to the base fields.
 */
namespace BELVADEX.Caller.Framework.UU.Models.Internal
{
    #region 请求
    /// <summary>
    /// 解绑请求接口
    /// </summary>
    public class BindCancelRequestModel : BaseRequestModel
    {
        /// <summary>
        /// 开发者ID
        /// </summary>
        public string openid
        {
            get
            {
                return UUContext.OpenID;
            }
        }

    }

    #endregion

    #region 返回

    /// <summary>
    /// 解绑返回接口
    /// </summary>
    public class BindCancelResponseModel : BaseResponseModel
    {
    }
    #endregion
}
