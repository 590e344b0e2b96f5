/*
 * Declares the order-side repository contracts, each an empty narrowing of the generic
 * IRepository, plus a separate contract for the scramble-order pool. Unlike the others, the pool
 * does not extend IRepository. It answers which order ids a worker or a merchant may grab, as an
 * id-to-distance map, and takes orders back into the pool.
 */
using System;
using System.Collections.Generic;
using DomainModel.Aggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.DirectPayAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Common;

namespace DomainModel.Repository
{
    public interface IServiceOrderRepository : IRepository<ServiceOrder> { }

    public interface IOrderRefundApplilcationFormsRepository : IRepository<OrderRefundApplilcationForms> { }

    public interface IComplaintRecordRepository : IRepository<ComplaintRecord> { }

    public interface ITaolifeOrderRepository : IRepository<TaolifeOrder> { }

    public interface IPaymentRecordRepository : IRepository<PaymentRecord> { }

    public interface IScanCodePayRepository : IRepository<ScanCodePay> { }

    public interface IActivityNgRepository : IRepository<ActivityNg> { }

    /// <summary>
    /// Link rows between orders and activities; ActivityNgProcessor.ResetActivityNg deletes an
    /// order's rows and adds new ones through this.
    /// </summary>
    public interface IOrderActivityNgRepository : IRepository<OrderActivityNg> { }

    public interface IRewardConfigurationRepository : IRepository<RewardConfiguration> { }

    public interface IDirectPayRefoundsRepository : IRepository<DirectPayRefounds> { }

    /// <summary>
    /// RechargeDirectProcessor adds unpaid recharges through this and looks them up by
    /// RechargeCode.
    /// </summary>
    public interface IRechargeRepository : IRepository<Recharge> { }

    /// <summary>
    /// 抢单池
    /// </summary>
    public interface IScrambleOrderRepository
    {
        /// <summary>师傅可抢的订单（按距离由近到远，最多 max 个）：订单 Id → 距离（公里）</summary>
        IDictionary<Guid, double> GetOrders(Aggregate.Worker worker, int max);

        /// <summary>商户可抢的订单（按距离由近到远，最多 max 个）：订单 Id → 距离（公里）</summary>
        IDictionary<Guid, double> GetOrders(Merchant merchant, int max);

        /// <summary>把订单放回抢单池</summary>
        ActionResult AddOrder(ServiceOrder order);
    }
}

namespace DomainModel.Repository.NewService
{
}
