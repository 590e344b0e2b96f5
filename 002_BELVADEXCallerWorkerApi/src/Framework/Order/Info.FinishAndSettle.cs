/*
 * Finishes an order on a worker's request and settles it inside one transaction, then schedules
 * follow-up background jobs. Two ten-second cache entries guard the call: one keyed by worker and
 * order, and one by worker alone. A repeat within that window returns ACTION_TOO_FAST before any
 * database work. Inside the transaction the order is loaded, checked against its start time,
 * passed to FinishEx and then SettleOrder, and checked against the 淘生活平台 platform status when it
 * comes from that source. Jobs are enqueued only after the commit.
 */
using System;
using System.Linq;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.Framework;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using Ninject;
using Ninject.Parameters;
using DomainModel.Service;
using DomainModel.Repository;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using BELVADEX.Caller.Framework.Jobs;
using WebApiCommon.Jobs;
using WebApiCommon;
using System.Data.Entity;
using ProcessorTaolifeSync;
using BELVADEX.Caller.DI;
using DomainModel.Common;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        /// <summary>
        /// version is passed unchanged to FinishEx. A missing or non-GUID OrderId throws in the
        /// Guid constructor, and nothing here catches it.
        /// </summary>
        public void FinishOrderEx(dynamic obj, int version, ref Meta meta)
        {
            var key = obj.Token?.ToString();
            IToken token = new Helper().VerifyToken(key, ref meta);
            if (token == null)
            {
                meta.ErrorCode = ((int)ErrorCode.OP_INPUT1).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.OP_INPUT1);
                return;
            }
            Guid orderId = new Guid(obj.OrderId.ToString());
            // The CACHE_KEY_ORDER_FINISH format is filled with both the user id and the order id,
            // so each worker-and-order pair gets its own entry.
            string key2 = string.Format(CACHE_KEY_ORDER_FINISH, token.UserId, orderId);

            // This check comes before the per-worker one, so a repeat for the same order is
            // refused here and never reaches the second check.
            var recentFinish = CacheHelper.GetCache(key2);
            if (recentFinish == null)
            {
                var expired = new TimeSpan(0, 0, 10);
                CacheHelper.SetCache(key2, obj, expired);
            }
            else
            {
                meta.ErrorCode = ((int)ErrorCode.ACTION_TOO_FAST).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ACTION_TOO_FAST);
                return;
            }

            // CACHE_KEY_FINISHUSER is the same key CompleteOrder uses, so a call to either method
            // blocks the other for this worker for ten seconds. The per-order entry set above
            // stays in place even if this check refuses the request.
            string key3 = string.Format(CACHE_KEY_FINISHUSER, token.UserId);

            var recentFinishByUser = CacheHelper.GetCache(key3);
            if (recentFinishByUser == null)
            {
                var expired = new TimeSpan(0, 0, 10);
                CacheHelper.SetCache(key3, obj, expired);
            }
            else
            {
                meta.ErrorCode = ((int)ErrorCode.ACTION_TOO_FAST).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ACTION_TOO_FAST);
                return;
            }

            IUnitOfWork unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            // Commit is called only on the full success path; every early return leaves the using
            // block without committing.
            using (ITransaction tran = unitOfWork.BeginTransaction())
            {
                // The same unitOfWork is passed as a constructor argument to each service resolved
                // below, so the processors and repositories all work inside this transaction.
                var args = new ConstructorArgument("unitOfWork", unitOfWork);
                //获取服务对象
                var processor = Ioc.Kernel.Get<ServiceOrderProcessor>(args);

                var userrepo = Ioc.Kernel.Get<IUserRepository>(args);
                var user = userrepo.First(t => t.UserId == token.UserId);

                //获取预约单
                var orderRepository = Ioc.Kernel.Get<IServiceOrderRepository>(args);
                // Queryable.First throws InvalidOperationException when no order has this id. The
                // includes load everything the finish and settlement steps are handed.
                var order = orderRepository.All.Include(t => t.Client)
                                               .Include(t => t.Client.Logon)
                                               .Include(t => t.ServiceType)
                                               .Include(t => t.PaymentRecord)
                                               .Include(t => t.PaymentRecord.Payments)
                                               .Include(t => t.Agent)  //加盟商加载
                                               .Include(t => t.Coupon)
                                               .Include(t => t.Refunds)
                                                .First(t => t.Id == orderId);
                //调整完成服务验证到开始时间后
                if (DateTime.Now < order.ServiceStartAt)
                {
                    // Reached when the current local time is before ServiceStartAt. A null
                    // ServiceStartAt makes the lifted comparison false, so such an order goes on.
                    LoggerHelper.Monitor(string.Format("{0}还没有到服务时间，不允许点击完成服务", order.OrderCode));
                    meta.ErrorCode = ((int)ErrorCode.FORMAL_STATUS_FORBIDDEN).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.FORMAL_STATUS_FORBIDDEN);
                    return;
                }
                //处理完成业务
                var result = processor.FinishEx(order, user, version);
                // SettleOrder runs only after FinishEx succeeds and replaces result, so the check
                // below reflects whichever step failed first.
                if (result.IsSuccess)
                {
                    //处理结算
                    var settlementProcessor = Ioc.Kernel.Get<OrderSettlementProcessor>(args);
                    result = settlementProcessor.SettleOrder(order);
                }
                if (result.IsSuccess)
                {
                    LoggerHelper.Monitor(string.Format("ThirdPaUpdateOrderServiceFinishJob {0} ！", orderId.ToString().ToUpper()));
                    var repository = Ioc.Kernel.Get<ITaolifeOrderRepository>(args);
                    // The linked record is matched by comparing taobao_order_id, as a string, with
                    // OrderCode.
                    TaolifeOrder taoliferesult = repository.First(r => r.taobao_order_id.ToString() == order.OrderCode);
                    if (taoliferesult != null)
                    {
                        if (order.Source == OrderFromEnum.淘生活平台)
                        {
                            // The platform status is checked only when a linked record exists and
                            // Source is 淘生活平台. Convert.ToInt64 needs a numeric OrderCode. A true
                            // result returns before Commit, so the finish and settlement are not
                            // committed.
                            if (timer.IsChangeTaolifeStatusError(5, Convert.ToInt64(order.OrderCode), null))
                            {
                                meta.ErrorCode = ((int)ErrorCode.FORMAL_TAOLIFE_STATUS_FORBIDDEN).ToString();
                                meta.ErrorMsg = "淘生活订单与系统订单状态不一致";
                                return;
                            }
                        }
                    }
                    meta.ErrorCode = ((int)ErrorCode.SUCCESS).ToString();
                    meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.SUCCESS);
                    // Jobs are enqueued only after Commit, so a failed finish or settlement never
                    // schedules them.
                    tran.Commit();
                    // When WxOrderMerchantId is 0, only the confirm job is scheduled, delayed one
                    // day. Any other value delays it one minute and also schedules
                    // NewEvaluationJob after fifteen minutes.
                    if (order.WxOrderMerchantId == 0)//判断服务商
                    {
                        var arg1 = new ClientOrderConfirmJobArgs { OrderId = order.Id };
                        HangfireBackgroundJobManager.Instance.Enqueue<ClientOrderConfirmJob, ClientOrderConfirmJobArgs>(arg1, TimeSpan.FromDays(1));
                    }
                    else
                    {
                        var arg1 = new ClientOrderConfirmJobArgs { OrderId = order.Id };
                        HangfireBackgroundJobManager.Instance.Enqueue<ClientOrderConfirmJob, ClientOrderConfirmJobArgs>(arg1, TimeSpan.FromMinutes(1));

                        var arg2 = new NewEvaluationJobArgs { OrderId = order.Id };
                        HangfireBackgroundJobManager.Instance.Enqueue<NewEvaluationJob, NewEvaluationJobArgs>(arg2, TimeSpan.FromMinutes(15));
                    }
                    //推送完成服务订单
                    var arg3 = new FinishOrderNotifyJobArgs { OrderId = order.Id };
                    // The finish notification job is enqueued without a delay for every finished
                    // order.
                    HangfireBackgroundJobManager.Instance.Enqueue<FinishOrderNotifyJob, FinishOrderNotifyJobArgs>(arg3);

                    LoggerHelper.Monitor(string.Format("ThirdPaUpdateOrderServiceFinishJob order.Source == OrderFromEnum.saas平台 {0} ！", order.Source == OrderFromEnum.saas平台));
                    if ((order.Source == OrderFromEnum.saas平台) ||
                        (order.Source == OrderFromEnum.蚂蚁保险平台) ||
                        (order.Source == OrderFromEnum.晓鸟保险平台) ||
                        (order.Source == OrderFromEnum.地产开发商网销平台))//推小鸟&蚂蚁&saas&房交会
                    {
                        // Orders from the four listed sources also get the third-party finish job.
                        // It receives the order id as an upper-case string, the same form logged
                        // at the start of this branch.
                        var arg4 = new ThirdPaUpdateOrderServiceFinishJob.ThirdPaUpdateOrderServiceFinishJobArgs { orderId = order.Id.ToString().ToUpper() };
                        HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaUpdateOrderServiceFinishJob, ThirdPaUpdateOrderServiceFinishJob.ThirdPaUpdateOrderServiceFinishJobArgs>(arg4);
                    }
                }
                else
                {
                    // On failure, meta takes the processor's code and message, and the transaction
                    // is left without a commit.
                    meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = result.Message;
                }
            }
        }
    }
}
