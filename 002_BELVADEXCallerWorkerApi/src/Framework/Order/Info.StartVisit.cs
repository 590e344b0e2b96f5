/*
 * Starts an on-site visit for a service order on behalf of the worker identified by the request
 * token. StartTheDoor reads Token, OrderId and RewardId from the dynamic model and checks them in
 * turn: the token, the order's ownership, its scheduled start, its refunds and the worker record.
 * Each failed check writes an error code and message into the shared meta and returns early. When
 * every check passes, ServiceOrderProcessor applies the change inside a transaction, and
 * background notification jobs are queued after the commit.
 */
using Newtonsoft.Json;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using BELVADEX.Caller.Data;
using DomainModel.Aggregate.OrderAggregate;
using System.Web.Http;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using WebApiCommon;
using DomainModel.Service;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.DI;
using Ninject;
using Ninject.Parameters;
using DomainModel.Aggregate;
using WebApiCommon.Jobs;
using BELVADEX.Caller.Framework.Jobs;
using DomainModel.Repository;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Common;
using BELVADEX.Caller.Framework.BasicEnum;

namespace BELVADEX.Caller.WorkerApi.Framework.Order
{
    public partial class Info
    {

        public  void StartTheDoor(dynamic model, ref Meta meta)
        {
            //验证Token

            string Token = model.Token?.ToString();
            string OrderId = model.OrderId?.ToString();
            string RewardId = model.RewardId?.ToString();
            //参数有效性验证
            if (string.IsNullOrEmpty(Token))
            {
                meta.ErrorCode = ((int)ErrorCode.Token不存在).ToString();
                meta.ErrorMsg = ErrorCode.Token不存在.GetDescriptionFromEnumValue();
                return; ;
            }

            // VerifyToken also receives meta by reference and may fill it. A null result then sets
            // the Token不存在 code and message here.
            IToken token = new Helper().VerifyToken(Token, ref meta);
            if (token == null)
            {
                meta.ErrorCode = ((int)ErrorCode.Token不存在).ToString();
                meta.ErrorMsg = ErrorCode.Token不存在.GetDescriptionFromEnumValue();
                return;
            }

            if (string.IsNullOrEmpty(OrderId))
            {
                meta.ErrorCode = ((int)ErrorCode.参数错误).ToString();
                meta.ErrorMsg = ErrorCode.参数错误.GetDescriptionFromEnumValue();
                return;
            }

            // The Guid constructor throws FormatException for an OrderId that is not in GUID form,
            // so that case leaves the method as an exception instead of setting meta.
            Guid id = new Guid(OrderId);

            //数据正确性验证
            var order = Ioc.Kernel.Get<IServiceOrderRepository>().All.Include(a => a.Client).Include(a => a.ServiceType).FirstOrDefault(a => a.Id == id && (a.ServiceProviderType == UserTypeEnum.员工 && a.ServiceProviderId == token.UserId || a.ServiceProviderType == UserTypeEnum.服务商  && a.AssignedToWorker==token.UserId));
            // Because && binds tighter than ||, an order matches only in two cases: it is a 员工
            // order whose ServiceProviderId is the caller, or it is a 服务商 order whose
            // AssignedToWorker is the caller.
            if (order == null)
            {
                meta.ErrorCode = ((int)ErrorCode.无此订单).ToString();
                meta.ErrorMsg = ErrorCode.无此订单.GetDescriptionFromEnumValue();
                return;
            }

            //上门服务订单
            if (!order.ServiceStartAt.HasValue)
            {
                meta.ErrorCode = ((int)ErrorCode.参数错误).ToString();
                meta.ErrorMsg = "客户的服务时间待定，您暂时不能开始上门";
                return;
            }

            // Refunds are loaded in a separate query and assigned to the order. Only non-deleted
            // forms in the 退款涉及异常 status block the visit.
            order.Refunds = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>()
                .Find(x => x.Order.Id == order.Id).ToList();

            if (order.Refunds.Exists(x => x.IsDelete == false && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.退款涉及异常))
            {
                meta.ErrorCode = ((int)ErrorCode.无此订单).ToString();
                meta.ErrorMsg = $"订单有退款，不能上门服务。";
                return;
            }

            //工人验证

            DomainModel.Aggregate.Worker worker = Ioc.Kernel.Get<IWorkerRepository>().All.Include(x => x.User)
                                        .FirstOrDefault(x => x.IsDelete == false && x.UserId == token.UserId);
            // The worker must be non-deleted, match the token's user, and have its User loaded
            // through Include.
            if (worker == null || worker.User == null)
            {
                meta.ErrorCode = ((int)ErrorCode.无此姓名).ToString();
                meta.ErrorMsg = ErrorCode.无此姓名.GetDescriptionFromEnumValue();
                return;
            }

            var unitOfWork = Ioc.Kernel.Get<IUnitOfWork>();
            //启动事务
            using (var transaction = unitOfWork.BeginTransaction())
            {
                // The processor is given the same unitOfWork instance, so its writes belong to the
                // transaction opened above.
                var processOrder = Ioc.Kernel.Get<ServiceOrderProcessor>(new ConstructorArgument("unitOfWork", unitOfWork, true));

                var actionResultWorker = processOrder.StartTheDoor(order, worker, RewardId);
                if (!actionResultWorker.IsSuccess)
                {
                    // The processor's error code is converted to a string through GetHashCode
                    // rather than an explicit cast.
                    meta.ErrorCode = actionResultWorker.ErrorCode.GetHashCode().ToString();
                    meta.ErrorMsg = actionResultWorker.Message;
                    // Returning here skips Commit, so the processor's changes are not committed by
                    // this method.
                    return;
                }


                transaction.Commit();

                // Jobs are queued only after a successful commit, so a failed start queues no
                // notification.
                var manager = new StartTheDoorNotifyJobArgs { OrderId = order.Id };
                HangfireBackgroundJobManager.Instance.Enqueue<StartTheDoorNotifyJob, StartTheDoorNotifyJobArgs>(manager);
                //第三方平台通知开始上门
                if (
                    order.Source == OrderSourceEnum.UC推送 ||
                    order.Source == OrderSourceEnum.天猫精灵 ||
                    order.Source == OrderSourceEnum.UC仅维修 ||
                     order.Source == OrderSourceEnum.UC贴膜) //UC
                {
                    // The third-party start-visit job runs only for the four listed order sources.
                    // It receives the order id as an uppercase string.
                    HangfireBackgroundJobManager.Instance.Enqueue<ThirdPaUpdateOrderStartVisitJob, ThirdPaUpdateOrderStartVisitJob.ThirdPaUpdateOrderStartVisitJobArgs>(
                       new ThirdPaUpdateOrderStartVisitJob.ThirdPaUpdateOrderStartVisitJobArgs
                       {
                           orderId = order.Id.ToString().ToUpper()
                       });
                }
            }
        }
    }
}
