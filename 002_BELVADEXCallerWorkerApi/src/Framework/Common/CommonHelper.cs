/*
 * Checks a token string and wraps the outcome in the Status/Msg/Data response shape. CheckToken
 * does all its work synchronously and hands back an already completed task. CheckTokenData and
 * CheckTokenUser only carry the user id of a valid token.
 */
using System.Threading.Tasks;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Enum;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    /// <summary>
    /// Status/Msg/Data 形式接口的公共方法
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// 校验 Token：有效时 Status 为 Success，Data.User.ID 为登录用户
        /// </summary>
        public static Task<BaseResponse<CheckTokenData>> CheckToken(string token)
        {
            var result = new BaseResponse<CheckTokenData>();
            var meta = new Meta();
            // A null or empty token skips verification and ends like a token the Helper rejects.
            // The Meta that VerifyToken fills is discarded, so every failure gets the same
            // Unauthorized message.
            var found = string.IsNullOrEmpty(token) ? null : new Helper().VerifyToken(token, ref meta);
            if (found == null)
            {
                result.Status = StatusCodeEnum.Unauthorized;
                result.Msg = ErrorCode.非法token.GetDescriptionFromEnumValue();
            }
            else
            {
                result.Status = StatusCodeEnum.Success;
                result.Data = new CheckTokenData { User = new CheckTokenUser { ID = found.UserId } };
            }
            return Task.FromResult(result);
        }
    }

    /// <summary>
    /// Token 校验结果
    /// </summary>
    public class CheckTokenData
    {
        public CheckTokenUser User { get; set; }
    }

    /// <summary>
    /// Token 所属用户
    /// </summary>
    public class CheckTokenUser
    {
        public int ID { get; set; }
    }
}
