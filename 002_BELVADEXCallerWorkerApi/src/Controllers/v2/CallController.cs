/*
 * Exposes POST endpoints that fetch call and spending records and that ask whether a number may
 * place a call. Each passes the dynamic JSON body and a by-ref Meta to one static CallService and
 * wraps the outcome in a BaseResponse.
 */
using System.Web.Http;
using DomainModel.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// 通话相关接口
    /// </summary>
    public class CallController : ApiController
    {
        /// <summary>
        /// Static, so all requests share this one instance.
        /// </summary>
        private static readonly CallService CallService = new CallService();
        #region 获取通话记录、消费记录
        /// <summary>
        /// 获取通话记录、消费记录
        /// </summary>
        [HttpPost]
        public BaseResponse<CallRecordResponse> GetCallRecord(JObject obj)
        {
            dynamic request = obj;
            Meta meta = new Meta();
            CallRecordResponse response = CallService.GetCallRecord(request, ref meta);
            var result = new BaseResponse<CallRecordResponse>()
            {
                Meta = meta,
                Body = response
            };
            return result;
        }
        #endregion

        /// <summary>
        /// 号码请求通话
        /// </summary>
        [HttpPost]
        public BaseResponse<object> CanBeCall(JObject obj)
        {
            dynamic request = obj;
            Meta meta = new Meta();
            bool resultFlag = CallService.CanBeCall(request, ref meta);
            // Body stays null, so the caller learns the outcome only from the error code and
            // message the service wrote into Meta.
            var result = new BaseResponse<object>
            {
                Meta = meta,
                Body = null
            };
            return result;
        }
    }
}
