/*
 * Handles a merchant's request to assign one of its own workers to one of its own service orders.
 * The dynamic body supplies Token, OrderId and WorkerId. Each is checked in turn, and the first
 * failure returns a response whose Meta holds an error code and message. The token resolves the
 * merchant, the merchant limits which worker and order can be found, and ServiceOrderProcessor
 * performs the assignment. Only after it succeeds are background notification jobs queued.
 */
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using WebApiCommon;
using WebApiCommon.Jobs;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;


namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantOrderController : ApiController
    {

        /// <summary>
        /// 商家分配请求
        /// </summary>
        /// <param name="post"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<BaseResponse<object>> MerchantAssignWorker(dynamic post)
        {
            // The response always carries its outcome in Meta, and no data payload is set on any
            // path.
            var response = new BaseResponse<object>();
            // A null body is rejected before any field is read, so the dynamic member accesses
            // below never run on null.
            if (post == null)
            {
                response.Meta = new Meta() { ErrorCode = ErrorCode.MissingParameters.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MissingParameters) };
                return response;
            }
            // Meta starts as Success and stays that way unless a later check overwrites it, so the
            // success path needs no extra assignment.
            var meta = new Meta()
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {
                // The null-conditional ToString turns absent members into null strings, and the
                // whitespace checks below reject those strings.
                string tokenString = post.Token?.ToString();
                string orderIdString = post.OrderId?.ToString();
                string workIdString = post.WorkerId?.ToString();
                WebApiCommon.LoggerHelper.Monitor(string.Format("MerchantAssignWorker  OrderId:{0} WorkerId:{1} ！", orderIdString, workIdString));
                if (string.IsNullOrWhiteSpace(tokenString))
                {
                    meta.ErrorCode = ErrorCode.Unauthorized.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Unauthorized);
                    response.Meta = meta;
                    return response;
                }
                // meta is passed by ref. When the token is rejected and null comes back, meta is
                // returned unchanged, so any error VerifyToken wrote into it reaches the caller.
                var token = new Helper().VerifyToken(tokenString, ref meta);
                if (token == null)
                {
                    response.Meta = meta;
                    return response;
                }

                if (string.IsNullOrWhiteSpace(orderIdString))
                {
                    meta.ErrorCode = ErrorCode.RequiredMissing.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "OrderId");
                    response.Meta = meta;
                    return response;
                }

                if (string.IsNullOrWhiteSpace(workIdString))
                {
                    meta.ErrorCode = ErrorCode.RequiredMissing.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "WorkerId");
                    response.Meta = meta;
                    return response;
                }
                int workerId;
                // A WorkerId such as "12a" fails here, and its message echoes the raw text. This
                // check reuses the RequiredMissing code rather than adding a separate code.
                if (!int.TryParse(workIdString, out workerId))
                {
                    meta.ErrorCode = ErrorCode.RequiredMissing.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0}:{1}必须位数字", "WorkerId", workIdString);
                    response.Meta = meta;
                    return response;
                }
                // OrderId is never pre-validated. A malformed value makes the Guid constructor
                // throw FormatException, and the catch below turns that into UnhandledException.
                var orderId = new Guid(orderIdString);

                // The token's UserId is matched against non-deleted merchants. User is loaded
                // eagerly because merchant.User is passed to the processor later.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.User).FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);
                if (merchant == null) {
                    meta.ErrorCode = ErrorCode.NoMerchant.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NoMerchant);
                    response.Meta = meta;
                    return response;
                }



                // The filter on MerchantId == merchant.Id means a worker id belonging to another
                // merchant gives NoWorker, just as an unknown id does.
                var worker = await Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.User).FirstOrDefaultAsync(x => !x.IsDelete && x.MerchantId == merchant.Id && x.Id == workerId);

                if (worker == null)
                {
                    meta.ErrorCode = ErrorCode.NoWorker.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.NoWorker);
                    response.Meta = meta;
                    return response;
                }

                // Orders are matched by the merchant's UserId, not its Id, and must have Merchant
                // as their provider type. Navigation collections are loaded eagerly so the
                // processor can use them.
                var query = Ioc.Kernel.Get<IServiceOrderRepository>().All
                                    .Include(x => x.Agent)
                                    .Include(x => x.Client)
                                    .Include(x => x.Coupon)
                                    .Include(x => x.Evaluation)
                                    .Include(x => x.PaymentRecord)
                                    .Include(x => x.Refunds)
                                    .Include(x => x.Notes)
                                    .Include(x => x.ServiceType)
                                    .Include(x => x.Pictures)
                                    .Include(x => x.OperatingRecords)
                                    .Where(x => x.ServiceProviderId == merchant.UserId &&
                                           x.ServiceProviderType == UserTypeEnum.Merchant);

                // An order that exists but belongs to another provider is indistinguishable from a
                // missing one and returns EntityNotFound.
                var order = await query.FirstOrDefaultAsync(x => x.Id == orderId);

                if (order == null)
                {
                    meta.ErrorCode = ErrorCode.EntityNotFound.GetHashCode().ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.EntityNotFound);
                    response.Meta = meta;
                    return response;
                }
                // An order that already has a worker is refused, so a second request for the same
                // order stops here even if it names a different worker.
                if (order.AssignedToWorker.HasValue)
                {
                    meta.ErrorCode = ErrorCode.ModelNotValid.GetHashCode().ToString();
                    meta.ErrorMsg = "订单已经被指派";
                    response.Meta = meta;
                    return response;
                }
                var serviceOrderProcessor = Ioc.Kernel.Get<ServiceOrderProcessor>();
                // The processor's result decides the outcome. Its own error code and message are
                // copied into Meta when it fails.
                var result = serviceOrderProcessor.MerchantAssignWorker(order, worker, merchant.User);
                if (result.IsSuccess)
                {

                    // The notification job gets only the order id and a two-second TimeSpan, and
                    // it is queued only after a successful assignment.
                    HangfireBackgroundJobManager.Instance.Enqueue<MerchantAssignWorkerNotifyJob, MerchantAssignWorkerNotifyJobArgs>(new MerchantAssignWorkerNotifyJobArgs()
                    {
                        OrderId = order.Id
                    }, TimeSpan.FromSeconds(2));

                    //商家指派工人 并且工人接单给第三方平台发消息 
                    if (order.Source == OrderSource.CGB
                        || order.Source == OrderSource.HANGTIAN
                        || order.Source == OrderSource.CGBQJ
                        || order.Source == OrderSource.CGBWB)//第三方平台抓单
                    {
                        // For orders from the four listed external sources, a second job receives
                        // the order id upper-cased, the worker id as a string, and the worker's
                        // name and phone.
                        HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaWorkerReceiptOrderJob, ThirdPaWorkerReceiptOrderJob.ThirdPaWorkerReceiptOrderJobArgs>(new ThirdPaWorkerReceiptOrderJob.ThirdPaWorkerReceiptOrderJobArgs()
                        {
                            orderId = order.Id.ToString().ToUpper(),
                            workerId = workerId + "",
                            workerName = worker.Name,
                            workerPhone = worker.PhoneNumber
                        });
                    }
                }
                else
                {
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                    response.Meta = meta;
                    return response;
                }

            }
            catch (Exception exception)
            {
                // Any exception raised inside the try block, including one thrown after the
                // assignment call, replaces Meta with UnhandledException after being logged.
                WebApiCommon.LoggerHelper.Error(exception.Message, exception);
                meta.ErrorCode = ErrorCode.UnhandledException.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.UnhandledException);
            }
            // Both the success path and the exception path leave through here with whatever meta
            // then holds.
            response.Meta = meta;
            return response;
        }


    }
}
