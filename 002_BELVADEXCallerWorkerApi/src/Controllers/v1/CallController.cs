/*
 * Exposes a call-record lookup and a can-be-called check as POST actions. Each action casts the
 * posted JSON to dynamic and hands it, with a new Meta, to the shared CallService. It then wraps
 * that Meta and any result in a BaseResponse.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    /// <summary>
    /// 通话相关信息
    /// </summary>
    public class CallController : ApiController
    {
        /// <summary>
        /// Static, so one CallService instance serves every request and every controller instance.
        /// </summary>
        private static readonly CallService CallService = new CallService();
        /// <summary>
        /// 通话记录信息查询
        /// </summary>
        [HttpPost]
        public BaseResponse<CallRecordResponse> GetCallRecord(JObject obj)
        {
            var body = (dynamic) obj;
            var meta = new Meta();
            CallRecordResponse recordResult = CallService.GetCallRecord(body, ref meta);
            return new BaseResponse<CallRecordResponse> { Meta = meta, Body = recordResult };
        }
        /// <summary>
        /// 通话地址查询
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> CanBeCall(JObject obj)
        {
            var body = (dynamic)obj;
            var meta = new Meta();
            bool setresult = CallService.CanBeCall(body, ref meta);
            // Only the Meta the service filled reaches the caller; the body is always null.
            return new BaseResponse<object> { Meta = meta, Body = null };
        }

    }
}
