/*
 * Lets the worker or site administrator serving an order hand it back so it can be offered to
 * workers again. ConnotService checks the token and order id and loads the order only if the
 * caller currently serves it. It rejects orders with a refund under review, then runs the
 * processor step and adds the order to the scramble-order repository inside one unit-of-work
 * transaction. It then queues a notification job and a push-to-workers job. Validation and
 * processing failures are reported by writing an error code and message into the ref Meta and
 * returning early.
 */
using System;
using System.Linq;
using System.Data.Entity;
using Ninject;
using Ninject.Parameters;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.DI;
using WebApiCommon;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Jobs;
using WebApiCommon.Jobs;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Common;
using DomainModel.Repository;
using DomainModel.Enum;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {
        //将api接口暴露的方法转移到实体上

        #region 程序自动对接单进行重新分单

        /// <summary>
        /// 重新指派订单
        /// </summary>
        /// <param name="acceptform"></param>
        /// <param name="meta"></param>
        internal void ConnotService(dynamic acceptform, ref Meta meta)
        {
            // The null-conditional turns a null member into a null string, which the empty checks
            // below treat the same as an empty one.
            string token = acceptform.Token?.ToString();
            string orderId = acceptform.OrderId?.ToString();
            if (string.IsNullOrEmpty(token))
            {
                meta.ErrorCode = ((int)(DomainModel.Enum.ErrorCode.无效的Token)).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(DomainModel.Enum.ErrorCode.无效的Token);
                return;
            }

            // VerifyToken also gets meta by ref, but a null result overwrites meta with the
            // invalid-token error below.
            IToken validToken = new Common.Helper().VerifyToken(token, ref meta);

            if (validToken == null)
            {
                meta.ErrorCode = ((int)(DomainModel.Enum.ErrorCode.无效的Token)).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(DomainModel.Enum.ErrorCode.无效的Token);
                return;
            }

            if (string.IsNullOrEmpty(orderId))
            {
                meta.ErrorCode = ((int)(DomainModel.Enum.ErrorCode.缺少必要参数)).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(DomainModel.Enum.ErrorCode.缺少必要参数);
                return;
            }

            // The id must be in a format the Guid constructor accepts, otherwise it throws
            // FormatException instead of filling meta.
            Guid id = new Guid(orderId);

            // The caller must currently serve the order. For a SiteAdministrator-type order their
            // user id must equal ServiceProviderId, and for a Worker-type order it must equal
            // AssignedToWorker. A Worker-type order assigned to another user yields null and the
            // error below.
            var order = Ioc.Kernel.Get<IServiceOrderRepository>().All
                .Include(a => a.Client)
                .Include(a => a.ServiceType)
                .FirstOrDefault(a => a.Id == id
                    && ((a.ServiceProviderType == BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.SiteAdministrator
                        && a.ServiceProviderId == validToken.UserId)
                    || (a.ServiceProviderType == BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Worker
                        && a.AssignedToWorker == validToken.UserId)));

            if (order == null)
            {
                meta.ErrorCode = ((int)(DomainModel.Enum.ErrorCode.无效并致订单)).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(DomainModel.Enum.ErrorCode.无效并致订单);
                return;
            }

            // Refunds are loaded separately. Only non-deleted forms still UnderReview block the
            // hand-back, so deleted or settled refunds let it continue.
            order.Refunds = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>()
                .Find(x => x.Order.Id == order.Id)
                .ToList();
            if (order.Refunds.Exists(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.UnderReview))
            {
                meta.ErrorCode = ((int)(DomainModel.Enum.ErrorCode.无效并致订单)).ToString();
                meta.ErrorMsg = "订单有退款，订单不能回到抢单中心。";
                return;
            }

            // The worker is found from the token's user id and must be non-deleted with a loaded
            // User. A caller with no such worker row stops here.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.User).FirstOrDefault(x => !x.IsDelete && x.UserId == validToken.UserId);
            if (worker == null || worker.User == null)
            {
                meta.ErrorCode = ((int)(DomainModel.Enum.ErrorCode.无效的订单或无操作订单权限)).ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(DomainModel.Enum.ErrorCode.无效的订单或无操作订单权限);
                return;
            }

            var unit = Ioc.Kernel.Get<IUnitOfWork>();

            using (var trans = unit.BeginTransaction())
            {
                // The third argument makes the unit-of-work argument inherit into nested
                // resolutions. This gives the processor and the repository the same unit and
                // transaction.
                var args = new ConstructorArgument("unitOfWork", unit, true);
                var processor = Ioc.Kernel.Get<DomainModel.Service.ServiceOrderProcessor>(args);
                var scrambleOrderRepository = Ioc.Kernel.Get<IScrambleOrderRepository>(args);

                // The processor step runs before AddOrder. Commit is reached only when both report
                // success.
                ActionResult actionResult = processor.ConnotService(order, worker);
                if (!actionResult.IsSuccess)
                {
                    meta.ErrorCode = actionResult.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = actionResult.Message;
                    return;
                }

                actionResult = scrambleOrderRepository.AddOrder(order);
                if (!actionResult.IsSuccess)
                {
                    meta.ErrorCode = actionResult.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = actionResult.Message;
                    return;
                }
                #region 添加消息队列处理
                // Both jobs are queued inside the using block, before Commit.
                var notifyJobArgs = new CannotServiceNotifyJobArgs()
                {
                    OrderId = order.Id,
                    WorkerName = worker.Name
                };
                HangfireBackgroundJobManager.Instance.Enqueue<CannotServiceNotifyJob, CannotServiceNotifyJobArgs>(notifyJobArgs);

                //加入推单队列。
                PushToWorkersJobArgs distributionArgs = new PushToWorkersJobArgs()
                {
                    OrderId = order?.Id
                };
                HangfireBackgroundJobManager.Instance.Enqueue<PushToWorkersJob, PushToWorkersJobArgs>(distributionArgs);
                #endregion

                trans.Commit();
            }
        }
        #endregion

        static ProcessorTaolifeSync.Timer timer = new ProcessorTaolifeSync.Timer();

        /// <summary>
        /// TimeSpan(hours, minutes, seconds), so five seconds.
        /// </summary>
        private readonly TimeSpan expired = new TimeSpan(0, 0, 5);
    }
}
