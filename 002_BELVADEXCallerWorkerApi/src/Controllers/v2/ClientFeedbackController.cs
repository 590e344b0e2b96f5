/*
 * Exposes an HTTP POST endpoint that hands the posted JSON to a shared ClientFeedback handler,
 * which fills the response Meta by reference and returns success or failure.
 */
using DomainModel;
using DomainModel.Aggregate;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Controllers.v1;
using BELVADEX.Caller.WorkerApi.Framework.Client;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Client;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    public class ClientFeedbackController : ApiController
    {
        /// <summary>
        /// One static instance serves every request to this controller, so any state it keeps is
        /// shared by concurrent calls.
        /// </summary>
        private static readonly ClientFeedback ClientFeedback = new ClientFeedback();

        /// <summary>
        /// 客户反馈
        /// </summary>
        [HttpPost]
        public WebApiCommon.BaseResponse<object> Index(JObject obj)
        {
            var meta = new WebApiCommon.Meta();

            if (!ClientFeedback.Index(obj, ref meta))
            {
                // Failure and success both return only meta with a null body, so callers tell them
                // apart solely by what Index wrote into meta.
                return new WebApiCommon.BaseResponse<object>{Meta = meta,Body = null};
            }

            return new WebApiCommon.BaseResponse<object>
            {
                Meta = meta,
                Body = null
            };
        }
    }
}
