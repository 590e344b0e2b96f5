using System.Collections.Generic;
using DomainModel.Aggregate;
using DomainModel.Aggregate.ActivityAggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;

namespace DomainModel.Contract
{
    /// <summary>
    /// 订单结算
    /// </summary>
    public interface IOrderSettlementProcessor
    {
        /// <summary>已完工且已支付的订单给服务者结算（已结算的不再结算）</summary>
        ActionResult SettleOrder(ServiceOrder order);
    }

    /// <summary>
    /// 客户优惠活动
    /// </summary>
    public interface IActivityNgProcessor
    {
        /// <summary>客户在该服务类型上可享受的活动</summary>
        List<ActivityNg> GetAvailableActivityNgForClients(Client client, int serviceTypeId, ServiceOrder order);

        /// <summary>重新计算订单享受的活动</summary>
        void ResetActivityNg(ServiceOrder order, List<ActivityNg> items);
    }
}
