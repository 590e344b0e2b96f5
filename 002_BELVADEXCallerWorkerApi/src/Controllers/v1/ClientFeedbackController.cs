/*
 * Provides a single POST entry point for device feedback: the posted JSON is cast to dynamic and
 * passed with a new Meta to a shared ClientFeedback instance, and the response carries that Meta
 * with no body.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Client;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    /// <summary>
    /// 设备端反馈
    /// </summary>
    public class ClientFeedbackController : ApiController
    {
        /// <summary>
        /// Shared across all requests because the field is static.
        /// </summary>
        private static readonly ClientFeedback ClientFeedback = new ClientFeedback();

        /// <summary>
        /// 设备反馈统一入口
        /// </summary>
        [HttpPost]
        public BaseResponse<object> Index(JObject obj)
        {
            var body = (dynamic)obj;
            var meta = new Meta();
            bool portResult = ClientFeedback.Index(body, ref meta);
            return new BaseResponse<object> { Meta = meta, Body = null };
        }
    }
}
