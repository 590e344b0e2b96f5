/*
 * Answers recharge-list requests with an empty RechargeListResponse and a success Meta; the
 * request body is accepted but not read.
 */
using System.Web.Http;
using DomainModel.Enum;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    public class RechargeController : System.Web.Http.ApiController
    {
        /// <summary>
        /// 获取充值列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<RechargeListResponse> GetRechargeList(JObject obj)
        {
            dynamic data = obj;
            var meta = new Meta();
            var resultResponse = new RechargeListResponse();
            // ErrorCode is sent as the string of ErrorCode.Success's hash code, and ErrorMsg as
            // that enum value's description text from EnumHelper.
            meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            // Meta is set directly here because no service fills it.
            var rtResult = new BaseResponse<RechargeListResponse>();
            rtResult.Meta = meta;
            rtResult.Body = resultResponse;
            return rtResult;
        }
    }
}
