/*
 * Order, payment, activity and recharge repositories, plus the grab-order pool.
 * ScrambleOrderRepository picks the candidate orders for a worker or merchant and measures each
 * one's distance from that party's coordinates. It returns up to max order Ids mapped to distance,
 * nearest first. AddOrder saves an order into the pool only when the order is already in the
 * ClosePayment state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Framework;
using DomainModel.Aggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.DirectPayAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Repository.NewService;

namespace BELVADEX.Caller.Data
{
    public class ServiceOrderRepository : Repository<ServiceOrder>, IServiceOrderRepository { }

    public class OrderRefundApplilcationFormsRepository : Repository<OrderRefundApplilcationForms>, IOrderRefundApplilcationFormsRepository { }

    public class ComplaintRecordRepository : Repository<ComplaintRecord>, IComplaintRecordRepository { }

    public class TaolifeOrderRepository : Repository<TaolifeOrder>, ITaolifeOrderRepository { }

    public class PaymentRecordRepository : Repository<PaymentRecord>, IPaymentRecordRepository { }

    public class ScanCodePayRepository : Repository<ScanCodePay>, IScanCodePayRepository { }

    public class ActivityNgRepository : Repository<ActivityNg>, IActivityNgRepository { }

    public class OrderActivityNgRepository : Repository<OrderActivityNg>, IOrderActivityNgRepository { }

    public class RewardConfigurationRepository : Repository<RewardConfiguration>, IRewardConfigurationRepository { }

    public class DirectPayRefoundsRepository : Repository<DirectPayRefounds>, IDirectPayRefoundsRepository { }

    public class RechargeRepository : Repository<Recharge>, IRechargeRepository { }

    /// <summary>
    /// 抢单池：抢单中（个人师傅、商户）或服务商已接单待骑士抢（本商户骑士）的订单，按与服务地址的距离排序
    /// </summary>
    public class ScrambleOrderRepository : IScrambleOrderRepository
    {
        /// <summary>
        /// Created directly rather than through Ioc; reads and saves still go to the same shared
        /// in-memory database.
        /// </summary>
        private readonly IServiceOrderRepository orders = new ServiceOrderRepository();

        public IDictionary<Guid, double> GetOrders(Worker worker, int max)
        {
            IEnumerable<ServiceOrder> pool;
            // A worker that belongs to a merchant only sees orders its merchant has taken (Status
            // Server) that no worker has been assigned yet.
            if (worker.MerchantId.HasValue)
            {
                var merchant = new MerchantRepository().First(x => x.Id == worker.MerchantId.Value);
                // An unknown merchant gives 0, which matches only orders with ServiceProviderId 0.
                int merchantUserId = merchant?.UserId ?? 0;
                pool = orders.All.Where(x => x.Status == OrderStatusEnum.Server && x.AssignedToWorker == null
                    && x.ServiceProviderType == BELVADEX.Caller.Framework.BasicEnum.UserTypeEnum.Merchant && x.ServiceProviderId == merchantUserId).ToList();
            }
            else
            {
                // An independent worker sees ClosePayment orders of its own service types. An
                // empty list matches every type, and an order with no ServiceTypeId counts as type
                // 0.
                var serviceTypeIds = worker.Services.Select(x => x.ServiceTypeId).ToList();
                pool = orders.All.Where(x => x.Status == OrderStatusEnum.ClosePayment
                    && (serviceTypeIds.Count == 0 || serviceTypeIds.Contains(x.ServiceTypeId ?? 0))).ToList();
            }
            return Nearest(pool, worker.Latitude, worker.Longitude, max);
        }

        public IDictionary<Guid, double> GetOrders(Merchant merchant, int max)
        {
            var serviceTypeIds = merchant.Services.Select(x => x.ServiceTypeId).ToList();
            var pool = orders.All.Where(x => x.Status == OrderStatusEnum.ClosePayment
                && (serviceTypeIds.Count == 0 || serviceTypeIds.Contains(x.ServiceTypeId ?? 0))).ToList();
            // A merchant without an address or coordinates passes nulls, which makes every
            // distance 0.
            return Nearest(pool, merchant.Address?.Coordinates?.Latitude, merchant.Address?.Coordinates?.Longitude, max);
        }

        public ActionResult AddOrder(ServiceOrder order)
        {
            // Null orders and orders not in ClosePayment are refused with FORMAL_STATUS_FORBIDDEN.
            if (order == null || order.Status != OrderStatusEnum.ClosePayment)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单不是抢单状态，不能放入抢单池");
            }
            // Save updates the existing order rather than adding a new one.
            orders.Save(order);
            return ActionResult.Succeed(new ActionResult());
        }

        private static IDictionary<Guid, double> Nearest(IEnumerable<ServiceOrder> pool, string lat, string lng, int max)
        {
            // Sorts by ascending distance and cuts to max: with max 2 and distances 5, 1 and 3,
            // the orders at 1 and 3 are kept. A max of 0 yields an empty dictionary.
            return pool.Select(x => new { x.Id, Distance = Distance(lat, lng, x.ServiceAddressLat_OneTime, x.ServiceAddressLng_OneTime) })
                .OrderBy(x => x.Distance).Take(max).ToDictionary(x => x.Id, x => x.Distance);
        }

        private static double Distance(string lat1, string lng1, string lat2, string lng2)
        {
            // Any missing coordinate yields 0, so orders without a service address sort ahead of
            // real distances.
            if (string.IsNullOrEmpty(lat1) || string.IsNullOrEmpty(lng1) || string.IsNullOrEmpty(lat2) || string.IsNullOrEmpty(lng2))
            {
                return 0;
            }
            return GPSHelper.GetDistance(lat1, lng1, lat2, lng2);
        }
    }
}
