using System;
using System.Linq;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 服务订单的状态流转：接单、改价、上门、开始服务、完工、取消、转抢单、删除、商户派单
    /// </summary>
    public partial class ServiceOrderProcessor
    {
        private readonly IServiceOrderRepository orderRepository;
        private readonly IWorkerRepository workerRepository;
        private readonly IRewardConfigurationRepository rewardRepository;
        private readonly IMerchantRepository merchantRepository;

        public ServiceOrderProcessor(IServiceOrderRepository orderRepository, IWorkerRepository workerRepository, IRewardConfigurationRepository rewardRepository, IMerchantRepository merchantRepository)
        {
            this.orderRepository = orderRepository;
            this.workerRepository = workerRepository;
            this.rewardRepository = rewardRepository;
            this.merchantRepository = merchantRepository;
        }

        /// <summary>
        /// 师傅接受指派给他的订单
        /// </summary>
        public ActionResult Accept(ServiceOrder order, User user)
        {
            if (order.Status != OrderStatusEnum.WaitingWorkerAccept)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能接单");
            }
            var worker = workerRepository.First(x => x.UserId == user.UserId && !x.IsDelete);
            if (worker != null)
            {
                worker.OrderCount++;
                workerRepository.Save(worker);
            }
            order.Status = OrderStatusEnum.ServicerAccepted;
            order.AcceptTime = DateTime.Now;
            return Done(order, user, user.Name, "师傅接单", OrderOperatingEnum.Accept);
        }

        /// <summary>
        /// 师傅接单
        /// </summary>
        public ActionResult AcceptEx(ServiceOrder order, Aggregate.Worker worker)
        {
            return Accept(order, worker.User ?? new User { UserId = worker.UserId, Name = worker.Name });
        }

        /// <summary>
        /// 完工（旧版）
        /// </summary>
        public ActionResult Finish(ServiceOrder order, User user)
        {
            return FinishEx(order, user, 0);
        }

        /// <summary>
        /// 完工：服务中（旧版 App 没有开始服务，已接单、已上门也可完工），须已定价
        /// </summary>
        public ActionResult FinishEx(ServiceOrder order, User user, int version)
        {
            if (order == null)
            {
                return Fail(ErrorCode.OrderNotExist, "订单不存在");
            }
            if (!IsProvider(order, user.UserId))
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是您的订单");
            }
            bool canFinish = version >= 270
                ? order.Status == OrderStatusEnum.InService
                : order.Status == OrderStatusEnum.ServicerAccepted || order.Status == OrderStatusEnum.Arrived || order.Status == OrderStatusEnum.InService;
            if (!canFinish)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能完工");
            }
            if (!order.TotalPrice.HasValue)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单还没有定价，不能完工");
            }
            order.Status = OrderStatusEnum.WaitConfirm;
            order.FinishTime = DateTime.Now;
            order.FinalPrice = order.FinalPrice ?? order.TotalPrice;
            return Done(order, user, user.Name, "师傅完工", OrderOperatingEnum.Finish);
        }

        /// <summary>
        /// 改价：服务开始前为报价，服务中为最终价格；未付的支付作废
        /// </summary>
        public ActionResult EditTotalPrice(ServiceOrder order, decimal price, User user)
        {
            if (!IsProvider(order, user.UserId))
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是您的订单");
            }
            if (price <= 0)
            {
                return Fail(ErrorCode.InvalidPram, "价格必须大于0");
            }
            var can = order.CanWorkerChangePrice();
            if (!can.IsSuccess)
            {
                return can;
            }
            order.TotalPrice = price;
            if (order.Status == OrderStatusEnum.InService)
            {
                order.FinalPrice = price;
            }
            order.ResetPaymentRecord();
            return Done(order, user, user.Name, $"师傅改价为{price}元", OrderOperatingEnum.EditPrice);
        }

        /// <summary>
        /// 师傅取消已接的订单（上门前）
        /// </summary>
        public ActionResult CancelEx(ServiceOrder order, User user)
        {
            if (!IsProvider(order, user.UserId))
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是您的订单");
            }
            if (order.Status != OrderStatusEnum.ServicerAccepted && order.Status != OrderStatusEnum.WaitingWorkerAccept)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能取消");
            }
            order.Status = OrderStatusEnum.Canceled;
            order.CancelTime = DateTime.Now;
            return Done(order, user, user.Name, "师傅取消订单", OrderOperatingEnum.Cancel);
        }

        /// <summary>
        /// 订单回到抢单池
        /// </summary>
        public ActionResult TurnIntoScrambleOrder(ServiceOrder order)
        {
            if (order.IsPayOff || order.Status >= OrderStatusEnum.Arrived && order.Status != OrderStatusEnum.Canceled)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单已开始服务，不能转为抢单");
            }
            order.Status = OrderStatusEnum.ClosePayment;
            order.ServiceProviderType = null;
            order.ServiceProviderId = null;
            order.AssignedToWorker = null;
            order.AcceptTime = null;
            orderRepository.Save(order);
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 上门：已接单且已定价；可带上开门奖励
        /// </summary>
        public ActionResult StartTheDoor(ServiceOrder order, Aggregate.Worker worker, string rewardId)
        {
            if (order.Status != OrderStatusEnum.ServicerAccepted)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能上门");
            }
            if (!order.TotalPrice.HasValue)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "请先报价再上门");
            }
            if (int.TryParse(rewardId, out int id) && rewardRepository.First(x => x.ID == id && !x.IsDelete && x.Status == OnOffLineEnum.Online && x.RewardTrigger == RewardTriggerEnum.StartDoor) != null)
            {
                order.StartDoorRewardId = id;
            }
            order.Status = OrderStatusEnum.Arrived;
            order.DepartureTime = DateTime.Now;
            order.ArrivalTime = DateTime.Now;
            return Done(order, worker.User, worker.Name, "师傅上门", OrderOperatingEnum.StartTheDoor);
        }

        /// <summary>
        /// 开始服务：已上门
        /// </summary>
        public ActionResult StartService(ServiceOrder order, Aggregate.Worker worker)
        {
            if (order.Status != OrderStatusEnum.Arrived)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能开始服务");
            }
            order.Status = OrderStatusEnum.InService;
            order.ServiceBeginTime = DateTime.Now;
            return Done(order, worker.User, worker.Name, "师傅开始服务", OrderOperatingEnum.StartService);
        }

        /// <summary>
        /// 师傅无法服务：上门前把订单放回抢单池
        /// </summary>
        public ActionResult ConnotService(ServiceOrder order, Aggregate.Worker worker)
        {
            if (order.Status != OrderStatusEnum.ServicerAccepted)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能退回抢单中心");
            }
            order.AddOperatingRecord(worker.User, worker.Name, "师傅无法服务，订单退回抢单中心", OrderOperatingEnum.InitiateTurnIntoScrambleOrder);
            return TurnIntoScrambleOrder(order);
        }

        /// <summary>
        /// 师傅删除已取消或已超时的订单（只从自己的列表中删除）
        /// </summary>
        public ActionResult WorkerDelete(ServiceOrder order, Aggregate.Worker worker)
        {
            bool own = order.ServiceProviderType == UserTypeEnum.Worker && order.ServiceProviderId == worker.UserId;
            bool assigned = order.AssignedToWorker == worker.UserId;
            if (!own && !assigned)
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是您的订单");
            }
            if (order.Status != OrderStatusEnum.Canceled && order.Status != OrderStatusEnum.TimeOut)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "只能删除已取消或已超时的订单");
            }
            if (own)
            {
                order.WorkerDeleted = true;
            }
            else
            {
                order.MerchantWorkerDeleted = true;
            }
            return Done(order, worker.User, worker.Name, "师傅删除订单", OrderOperatingEnum.Delete);
        }

        /// <summary>
        /// 商户把本商户的订单派给自己的骑士（骑士抢单也走这里）
        /// </summary>
        public ActionResult MerchantAssignWorker(ServiceOrder order, Aggregate.Worker worker, User user)
        {
            if (order.ServiceProviderType != UserTypeEnum.Merchant || order.Status > OrderStatusEnum.Confirmed)
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能派单");
            }
            if (order.AssignedToWorker.HasValue)
            {
                return Fail(ErrorCode.ORDER_HAS_SCRAMBLED, "订单已经被抢");
            }
            var merchant = merchantRepository.First(x => x.UserId == order.ServiceProviderId);
            if (merchant == null || worker.MerchantId != merchant.Id)
            {
                return Fail(ErrorCode.NO_ORDER_ACCESS, "不是本商户的订单");
            }
            order.AssignedToWorker = worker.UserId;
            order.Status = OrderStatusEnum.ServicerAccepted;
            order.AcceptTime = DateTime.Now;
            worker.OrderCount++;
            workerRepository.Save(worker);
            return Done(order, user, worker.Name, $"订单派给骑士{worker.Name}", OrderOperatingEnum.MerchantAssignWorker);
        }

        /// <summary>
        /// 重新计算服务者收入（未扣分成）：固定价格按服务者单价，面议按订单总价；减去已同意的退款
        /// </summary>
        public IncomeResult ReCalculateServiceProviderIncome(ServiceOrder order, decimal spPrice, ServicePriceTypeEnum? priceType)
        {
            if (order?.TotalPrice == null)
            {
                return null;
            }
            decimal total = order.Total ?? 1;
            decimal refunded = order.Refunds.Where(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Agree).Sum(x => x.RefundAmount);
            decimal income = priceType == ServicePriceTypeEnum.One
                ? spPrice * total - (order.TotalPrice.Value == 0 ? 0 : refunded / (order.TotalPrice.Value / total) * spPrice)
                : order.TotalPrice.Value - refunded;
            return new IncomeResult { ServiceProviderIncome = Math.Max(income, 0) };
        }

        /// <summary>
        /// 师傅订单的实际收入：固定价格且按单价计算的为单价收入，其余按分成比例（订单、服务、师傅依次取）
        /// </summary>
        public decimal? ServiceProviderIncome(ServiceOrder order, Aggregate.Worker worker)
        {
            var service = worker.Services.FirstOrDefault(x => x.ServiceTypeId == order.ServiceType?.Id);
            var income = ReCalculateServiceProviderIncome(order, service?.Price ?? 0, service?.PriceType);
            if (income == null)
            {
                return null;
            }
            if (service?.PriceType != ServicePriceTypeEnum.One || service.PriceCalcuType == PriceCalcuTypeEnum.Rake)
            {
                decimal percentage = order.OrderPercentage?.ServiceProviderPercentage != null
                    ? Convert.ToDecimal(order.OrderPercentage.ServiceProviderPercentage.Value)
                    : decimal.Round(service?.ServiceTypeSettleRatio ?? worker.Rake, 2);
                return decimal.Round(percentage * income.ServiceProviderIncome, 2);
            }
            return income.ServiceProviderIncome;
        }

        private static bool IsProvider(ServiceOrder order, int userId)
        {
            return order.ServiceProviderType == UserTypeEnum.Worker && order.ServiceProviderId == userId || order.AssignedToWorker == userId;
        }

        private ActionResult Done(ServiceOrder order, User user, string name, string content, OrderOperatingEnum type)
        {
            order.AddOperatingRecord(user, name, content, type);
            orderRepository.Save(order);
            return ActionResult.Succeed(new ActionResult());
        }

        internal static ActionResult Fail(ErrorCode code, string message)
        {
            return ActionResult.Fail(new ActionResult(), code, message);
        }
    }

    /// <summary>
    /// 服务者收入
    /// </summary>
    public class IncomeResult
    {
        public decimal ServiceProviderIncome { get; set; }
    }
}
