/*
 * Defines merchant money records. MerchantSettlement is one income or expense row that may refer
 * to an order, a worker and a trade number. OrderSettlement records what a finished order owes the
 * provider and the platform. RewardAndPunishMoney is a manual reward or penalty whose Code is
 * reused as a settlement TradeNo. Links made by TradeNo are plain strings, not keys, so matching
 * rows must be found by value.
 */
using System;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;

namespace DomainModel.Aggregate
{
    /// <summary>
    /// 商户结算记录（结款、扣款、奖励、提现、充值等）
    /// </summary>
    public partial class MerchantSettlement
    {
        public int Id { get; set; }

        /// <summary>商户的 UserId</summary>
        public int UserId { get; set; }

        public bool IsDelete { get; set; }

        /// <summary>是否已结算</summary>
        public bool IsSettled { get; set; }

        /// <summary>结算的订单</summary>
        public Guid? OrderId { get; set; }

        /// <summary>
        /// OrderId and WorkerId are nullable, so rows that are not tied to an order or a worker can
        /// leave them empty.
        /// </summary>
        public ServiceOrder Order { get; set; }

        /// <summary>服务的工人</summary>
        public int? WorkerId { get; set; }

        public Worker Worker { get; set; }

        /// <summary>结算完成时间</summary>
        public DateTime? SettlementTime { get; set; }

        /// <summary>是否为减项</summary>
        public bool IsMinus { get; set; }

        /// <summary>结款/扣款金额</summary>
        public decimal? SettlementAmount { get; set; }

        /// <summary>
        /// SettlementType and TradeType are two separate classifications of the same row.
        /// </summary>
        public SettlementTypeEnum SettlementType { get; set; }

        public TradeTypeEnum TradeType { get; set; }

        /// <summary>交易单号（提现单号、退款单号、奖惩单号）</summary>
        public string TradeNo { get; set; }

        /// <summary>是否冻结中</summary>
        public bool IsLockedBalance { get; set; }

        /// <summary>收款渠道</summary>
        public ChannelTypeEnum ReceivablesChannelType { get; set; }

        /// <summary>收款账户（显示用）</summary>
        public string ReceivablesChannelTypeStr { get; set; }

        /// <summary>扣款/奖励原因</summary>
        public string SettlementMemo { get; set; }

        /// <summary>操作人</summary>
        public string ManageName { get; set; }

        /// <summary>账单号</summary>
        public string BillNumber { get; set; }
    }

    /// <summary>
    /// 订单结算依据（服务者应收、平台抽成）
    /// </summary>
    public class OrderSettlement
    {
        public int Id { get; set; }

        public Guid? OrderId { get; set; }

        public ServiceOrder Order { get; set; }

        /// <summary>
        /// Non-nullable, so every OrderSettlement carries a finish time, while both of its amounts
        /// may be null.
        /// </summary>
        public DateTime OrderFinishTime { get; set; }

        /// <summary>服务者应收</summary>
        public decimal? ProviderReceivable { get; set; }

        /// <summary>平台抽成</summary>
        public decimal? PercentageAmount { get; set; }
    }

    /// <summary>
    /// 手动奖惩单
    /// </summary>
    public class RewardAndPunishMoney
    {
        public int Id { get; set; }

        /// <summary>奖惩单号（即结算记录的交易单号）</summary>
        public string Code { get; set; }

        /// <summary>奖惩原因</summary>
        public string Remark { get; set; }
    }
}
