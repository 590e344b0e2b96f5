using System;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户结算记录（收支记录）
    /// </summary>
    public class MerchantSettlement
    {
        public int Id { get; set; }

        /// <summary>商户的 UserId</summary>
        public int UserId { get; set; }

        public Guid? OrderId { get; set; }

        public ServiceOrder Order { get; set; }

        public TradeTypeEnum TradeType { get; set; }

        /// <summary>交易金额（正数，方向看 IsMinus）</summary>
        public decimal TradeAmount { get; set; }

        /// <summary>结算金额</summary>
        public decimal? SettlementAmount { get; set; }

        /// <summary>是否支出</summary>
        public bool IsMinus { get; set; }

        public DateTime TradeTime { get; set; }

        /// <summary>是否已结算</summary>
        public bool IsSettled { get; set; }

        /// <summary>结算是否成功</summary>
        public bool IsSuccess { get; set; }

        public bool IsDelete { get; set; }
    }
}
