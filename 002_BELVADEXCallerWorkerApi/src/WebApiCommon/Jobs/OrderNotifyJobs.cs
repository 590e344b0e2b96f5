/*
 * Background jobs, each given a small args object, load a ServiceOrder by id and push a message to
 * the client, to workers or to a merchant. OrderNotifyJob supplies the shared pieces. GetOrder
 * resolves the order repository from the Ninject kernel. PushToClient sends to the client's logon
 * device with an app link, and PushToWorkers sends to worker devices with the order id attached.
 * Each job returns early when the order is missing, and some also check its status or evaluation
 * first. ClientOrderConfirmJob is the only job that changes data: it confirms, saves, settles and
 * then notifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.BasicEnum;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.Framework.Push;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;
using Hangfire.Server;
using Ninject;

namespace WebApiCommon.Jobs
{
    /// <summary>
    /// 订单通知任务：给客户、师傅或商户推送订单消息
    /// </summary>
    public abstract class OrderNotifyJob
    {
        protected static ServiceOrder GetOrder(Guid orderId)
        {
            return Ioc.Kernel.Get<IServiceOrderRepository>().First(x => x.Id == orderId);
        }

        /// <summary>推送给下单的客户</summary>
        protected static void PushToClient(ServiceOrder order, string title, string text, ClientAppLinkEnum link)
        {
            // A client without a logon device is skipped silently, and nothing is logged.
            var device = order.Client?.Logon?.MobileDevice;
            if (device == null)
            {
                return;
            }
            var push = new Push(UserTypeEnum.Client);
            // The link entries for the chosen app page come from Push, and OrderId is added next
            // to them.
            var dic = push.GetLinkToAppDic((int)link);
            dic.Add("OrderId", order.Id.ToString());
            push.PushSingle(new List<PushDevice> { new PushDevice { PushDeviceId = device.PushDeviceId, PushType = device.DeviceType } }, title, text, dic);
        }

        /// <summary>推送给师傅（或商户）</summary>
        protected static void PushToWorkers(IEnumerable<DomainModel.Aggregate.Worker> workers, ServiceOrder order, string title, string text)
        {
            var push = new Push(UserTypeEnum.Worker);
            var dic = new Dictionary<string, string> { { "OrderId", order.Id.ToString() } };
            // Each worker's stored PushDeviceType is cast to DeviceTypeEnum. All devices go out in
            // one PushSingle call, and an empty list is passed on as is.
            push.PushSingle(workers.Select(x => new PushDevice { PushDeviceId = x.PushDeviceId, PushType = (DeviceTypeEnum)x.PushDeviceType }).ToList(), title, text, dic);
        }

        /// <summary>
        /// Null when the order has no service type, which leaves a gap in the message text.
        /// </summary>
        protected static string ServiceName(ServiceOrder order) => order.ServiceType?.Name;
    }

    public class AcceptOrderNotifyJobArgs
    {
        public Guid OrderId { get; set; }
    }

    /// <summary>
    /// 接单通知：告诉客户师傅已接单
    /// </summary>
    public class AcceptOrderNotifyJob : OrderNotifyJob, IBackgroundJob<AcceptOrderNotifyJobArgs>
    {
        public void Execute(PerformContext context, AcceptOrderNotifyJobArgs args)
        {
            var order = GetOrder(args.OrderId);
            if (order == null) return;
            PushToClient(order, "师傅已接单", $"您预约的{ServiceName(order)}服务已有师傅接单，师傅会准时上门。", ClientAppLinkEnum.ClientOrderDetailLink);
        }
    }

    public class StartTheDoorNotifyJobArgs
    {
        public Guid OrderId { get; set; }
    }

    /// <summary>
    /// 上门通知：告诉客户师傅已上门
    /// </summary>
    public class StartTheDoorNotifyJob : OrderNotifyJob, IBackgroundJob<StartTheDoorNotifyJobArgs>
    {
        public void Execute(PerformContext context, StartTheDoorNotifyJobArgs args)
        {
            var order = GetOrder(args.OrderId);
            if (order == null) return;
            PushToClient(order, "师傅已上门", $"您的{ServiceName(order)}订单，师傅已经上门。", ClientAppLinkEnum.ClientOrderDetailLink);
        }
    }

    public class FinishOrderNotifyJobArgs
    {
        public Guid OrderId { get; set; }
    }

    /// <summary>
    /// 完工通知：请客户确认
    /// </summary>
    public class FinishOrderNotifyJob : OrderNotifyJob, IBackgroundJob<FinishOrderNotifyJobArgs>
    {
        public void Execute(PerformContext context, FinishOrderNotifyJobArgs args)
        {
            var order = GetOrder(args.OrderId);
            if (order == null) return;
            PushToClient(order, "服务已完成", $"您的{ServiceName(order)}服务已完成，请确认。", ClientAppLinkEnum.ClientOrderDetailLink);
        }
    }

    public class ClientOrderConfirmJobArgs
    {
        public Guid OrderId { get; set; }
    }

    /// <summary>
    /// 客户未确认的完工订单到期自动确认，并结算
    /// </summary>
    public class ClientOrderConfirmJob : OrderNotifyJob, IBackgroundJob<ClientOrderConfirmJobArgs>
    {
        public void Execute(PerformContext context, ClientOrderConfirmJobArgs args)
        {
            var repository = Ioc.Kernel.Get<IServiceOrderRepository>();
            var order = repository.First(x => x.Id == args.OrderId);
            // Only WaitConfirm orders are confirmed. A second run finds Comfirmed and returns
            // before settling again.
            if (order == null || order.Status != OrderStatusEnum.WaitConfirm) return;
            order.Status = OrderStatusEnum.Comfirmed;
            order.AddOperatingRecord(null, "系统", "客户未确认，系统自动确认完成", OrderOperatingEnum.ClientConfirm);
            // The confirmed order is saved before SettleOrder runs, and the push comes only after
            // settlement returns. If settlement throws, the confirmation is already stored and no
            // push is sent.
            repository.Save(order);
            Ioc.Kernel.Get<IOrderSettlementProcessor>().SettleOrder(order);
            PushToClient(order, "订单已确认", $"您的{ServiceName(order)}订单已自动确认完成。", ClientAppLinkEnum.ClientOrderDetailLink);
        }
    }

    public class NewEvaluationJobArgs
    {
        public Guid OrderId { get; set; }
    }

    /// <summary>
    /// 邀请客户评价还没有评价的订单
    /// </summary>
    public class NewEvaluationJob : OrderNotifyJob, IBackgroundJob<NewEvaluationJobArgs>
    {
        public void Execute(PerformContext context, NewEvaluationJobArgs args)
        {
            var order = GetOrder(args.OrderId);
            // An existing Evaluation means the client has already rated the order, so no
            // invitation is sent.
            if (order == null || order.Evaluation != null) return;
            PushToClient(order, "评价师傅", $"您的{ServiceName(order)}服务已完成，请为师傅评价。", ClientAppLinkEnum.ClientEvaluationLink);
        }
    }

    public class PushToWorkersJobArgs
    {
        public Guid? OrderId { get; set; }
    }

    /// <summary>
    /// 新的抢单：推送给开通该工种、可以接单的个人师傅
    /// </summary>
    public class PushToWorkersJob : OrderNotifyJob, IBackgroundJob<PushToWorkersJobArgs>
    {
        public void Execute(PerformContext context, PushToWorkersJobArgs args)
        {
            // OrderId is nullable here; a missing id ends the job just like a missing order.
            var order = args.OrderId.HasValue ? GetOrder(args.OrderId.Value) : null;
            if (order == null || order.Status != OrderStatusEnum.ClosePayment) return;
            // Candidates must be non-deleted, enabled, accepting orders, not tied to a merchant,
            // and have a non-zero UserId. A worker with an empty service list counts as covering
            // every type; otherwise one entry must match. Example: an order of type 5 reaches
            // workers with services {3,5} or none, but not one with only {3}.
            var workers = Ioc.Kernel.Get<IWorkerRepository>().All
                .Where(x => !x.IsDelete && x.IsEnable && x.AllowAcceptOrder && x.MerchantId == null && x.UserId != 0
                    && (x.Services.Count == 0 || x.Services.Any(s => s.ServiceTypeId == order.ServiceTypeId))).ToList();
            PushToWorkers(workers, order, "新的抢单", $"{ServiceName(order)}：{order.ServiceAddress1_OneTime}，快去抢单吧。");
        }
    }

    public class CannotServiceNotifyJobArgs
    {
        public Guid OrderId { get; set; }

        public string WorkerName { get; set; }
    }

    /// <summary>
    /// 师傅无法服务：告诉客户订单已重新派发
    /// </summary>
    public class CannotServiceNotifyJob : OrderNotifyJob, IBackgroundJob<CannotServiceNotifyJobArgs>
    {
        public void Execute(PerformContext context, CannotServiceNotifyJobArgs args)
        {
            var order = GetOrder(args.OrderId);
            if (order == null) return;
            PushToClient(order, "订单重新派发", $"师傅{args.WorkerName}无法为您服务，您的{ServiceName(order)}订单已重新派发。", ClientAppLinkEnum.ClientOrderDetailLink);
        }
    }

    public partial class MerchantAssignWorkerNotifyJobArgs
    {
        public Guid OrderId { get; set; }

        /// <summary>是否骑士自己抢的单</summary>
        public bool IsMerchantWorkerWantYou { get; set; }
    }

    /// <summary>
    /// 商户订单指派了骑士：骑士抢单时告诉商户，商户派单时告诉骑士
    /// </summary>
    public class MerchantAssignWorkerNotifyJob : OrderNotifyJob, IBackgroundJob<MerchantAssignWorkerNotifyJobArgs>
    {
        public void Execute(PerformContext context, MerchantAssignWorkerNotifyJobArgs args)
        {
            var order = GetOrder(args.OrderId);
            // Without AssignedToWorker there is no worker to name or notify.
            if (order == null || !order.AssignedToWorker.HasValue) return;
            // AssignedToWorker is compared with the worker's UserId, not with the worker's Id.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(x => x.UserId == order.AssignedToWorker.Value);
            if (worker == null) return;
            // The flag picks the recipient. When set, the message goes to the merchant user in
            // ServiceProviderId through the merchant app; otherwise it goes to the assigned
            // worker.
            if (args.IsMerchantWorkerWantYou)
            {
                var device = Ioc.Kernel.Get<IUserRepository>().First(x => x.UserId == order.ServiceProviderId)?.MobileDevice;
                // A merchant user with no device gets nothing.
                if (device == null) return;
                var push = new Push(UserTypeEnum.Merchant);
                push.PushSingle(new List<PushDevice> { new PushDevice { PushDeviceId = device.PushDeviceId, PushType = device.DeviceType } },
                    "骑士已抢单", $"骑士{worker.Name}抢了{ServiceName(order)}订单。", new Dictionary<string, string> { { "OrderId", order.Id.ToString() } });
            }
            else
            {
                PushToWorkers(new[] { worker }, order, "新的派单", $"商户给您派了{ServiceName(order)}订单，请及时处理。");
            }
        }
    }
}
