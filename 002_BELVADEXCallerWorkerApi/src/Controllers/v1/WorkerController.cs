/*
 * Answers a POST request with one worker's details, optionally scoped to the calling customer. The
 * worker id comes from the request body. If a token is present and verifies, the customer record
 * for the token's user supplies a client id, and both ids go to the worker info query. The result
 * is wrapped with the success code and message.
 */
using Newtonsoft.Json.Linq;
using Queries.Query;
using System;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.DI;
using Ninject;
using BELVADEX.Caller.WorkerApi.Models.Worker;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Repository;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    public class WorkerController : ApiController
    {
        [HttpPost]
        public BaseResponse<WorkerInfoResponse> Index(JObject obj)
        {
            WorkerInfoResponse result = new WorkerInfoResponse();
            
            // If the body has no WorkerId, the lookup yields null and Convert.ToInt32 turns it
            // into 0.
            int workerId = Convert.ToInt32(obj["WorkerId"]);
            int clientId = 0;
            dynamic json = obj;
            var Meta = new Meta();
            if (json.Token != null)
            {
                IToken myToken = new Helper().VerifyToken(json.Token.ToString(), ref Meta);
                if(myToken!=null)
                {
                    // A valid token without a customer account leaves clientId at 0.
                    clientId = Ioc.Kernel.Get<IClientRepository>().First(a => a.UserId == myToken.UserId)?.Id ?? 0;
                }
            }
            var query = Ioc.Kernel.Get<IWorkerInfoQuery>();
            // Anonymous callers, rejected tokens and users with no customer record all reach this
            // query with clientId 0.
            result.Worker = new mWorker(query.Find(workerId, clientId));

            BaseResponse<WorkerInfoResponse> response = new BaseResponse<WorkerInfoResponse>()
            {
                Meta =
                {
                    ErrorCode = ((int)DomainModel.Enum.ErrorCode.Success).ToString(),
                    ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(DomainModel.Enum.ErrorCode.Success)
                },
                Body = result
            };
            return response;
        }
    }
}
