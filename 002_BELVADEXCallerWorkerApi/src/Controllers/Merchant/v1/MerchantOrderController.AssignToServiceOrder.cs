/*
 * Handles a merchant's POST request to assign a worker to a service order. The merchant comes from
 * the request token, and the worker and order ids come from the JSON body. The order's own domain
 * method decides whether the assignment is allowed. Only when it succeeds are the changes saved, a
 * before/after runtime log written and a background notification job queued. Any exception becomes
 * a 500 response instead of propagating.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using WebApiCommon.Holders;
using WebApiCommon.Jobs;
using BELVADEX.Caller.Framework.Token;
using WebApiCommon;
using BELVADEX.Caller.Data;
using Hangfire;
using Newtonsoft.Json.Linq;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {
        /// <summary>
        /// 指派工人给服务单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [DynamicValidation]
        public async Task<BaseResponse<object>> AssignWorkerToServiceOrder(JObject obj)
        {
            BaseResponse<object> response;
            object data = null;
            Meta meta;
            //商户
            var token = (TokenPrincipal)this.RequestContext.Principal;
            // The merchant id comes from the authenticated token, not the request body; its Id and
            // Promotion are passed to the domain assignment.
            var merchant = await CacheHolder.MerchantRepo.Get(token.GetMerchantId());
            var workerId = Convert.ToInt32(obj["WorkerId"]);
            var id = Guid.Parse(obj["ServiceOrderId"].ToString());
            // Both values label the runtime log and the error log, keyed by the service order id.
            string actionName = token.UserName + "操作给服务单分配工人";
            string actionKey = id.ToString();
            string masterOrderCode = null;
            try
            {
                Worker beforeWorker = await context.Set<Worker>().FirstOrDefaultAsync(x => x.Id == workerId);
                ServiceOrder beforeServiceOrder = await context.Set<ServiceOrder>().FirstOrDefaultAsync(x => x.Id == id);
                masterOrderCode = beforeServiceOrder.MasterOrderCode;
                // The domain method validates and applies the assignment on the tracked order;
                // nothing is saved unless it returns Success_Code.
                ActionResult result = beforeServiceOrder.AssignWorkerForOrder(beforeWorker, merchant.Id, merchant.Promotion);
                if (result.Code == ActionResult.Success_Code)
                {
                    // Saving first means the queries below and the queued job read the committed
                    // assignment.
                    context.SaveChanges();
                    DomainModel.Aggregate.Merchant aggregate = context.Set<DomainModel.Aggregate.Merchant>().Find(merchant.Id);
                    Worker worker = await context.Set<Worker>().FirstOrDefaultAsync(x => x.Id == workerId);
                    ServiceOrder serviceOrder = await context.Set<ServiceOrder>().FirstOrDefaultAsync(x => x.Id == id);
                    // Logs the worker and order loaded before assignment next to the reloaded
                    // ones, plus the merchant's CommentCost.
                    context.RuntimeLog<MerchantOrderController>(actionName, actionKey, new { BeforeWorker = beforeWorker, BeforeServiceOrder = beforeServiceOrder }, new { Worker = worker, ServiceOrder = serviceOrder, MerchantCost = aggregate.CommentCost.CommentCost });

                    //指派成功 发送环信推送
                    var model = new MerchantAssignWorkerNotifyJobArgs
                    {
                        OrderId = id,
                        MasterOrderCode = masterOrderCode,
                        MerchantCost = aggregate.CommentCost.CommentCost,
                        ServiceOrderCode = serviceOrder.OrderCode,
                        ServiceSubCode = serviceOrder.ServiceType.SubCode,
                        WorkerId = workerId
                    };
                    // Hangfire runs the push notification outside the request, so a slow or
                    // failing push does not delay or fail the assignment response.
                    BackgroundJob.Enqueue<MerchantAssignWorkerNotifyJob>(x => x.Execute(null, model));
                }
                // Non-success results are converted too, so the caller receives the domain's
                // failure code and message.
                response = result.Convert<object>();
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(actionName, ex);
                // Returns code 500 with the exception message and null data.
                meta = new Meta { Code = 500, Message = ex.Message };
                response = new BaseResponse<object> { Data = data, Meta = meta };
            }
            return response;
        }
    }
}
