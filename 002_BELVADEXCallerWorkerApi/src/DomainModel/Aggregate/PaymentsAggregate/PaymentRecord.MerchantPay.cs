/*
 * Adds an order code, order id and refund list to PaymentRecord, channel, fee and rate fields to
 * Payment, and the PaymentRefund type, which points to a payment record by PaymentRecordId.
 */
using System;
using System.Collections.Generic;
using DomainModel.Enum;

namespace DomainModel.Aggregate.PaymentsAggregate
{
    public partial class PaymentRecord
    {
        /// <summary>订单编号</summary>
        public string OrderCode { get; set; }

        public Guid? OrderId { get; set; }

        /// <summary>退款</summary>
        public List<PaymentRefund> Refunds { get; set; } = new List<PaymentRefund>();
    }

    public partial class Payment
    {
        public ChannelTypeEnum ChannelType { get; set; }

        /// <summary>手续费</summary>
        public decimal? Fee { get; set; }

        /// <summary>结算费率（%）</summary>
        public decimal? ChargeRate { get; set; }
    }

    /// <summary>
    /// 支付的退款
    /// </summary>
    public class PaymentRefund
    {
        public int Id { get; set; }

        /// <summary>
        /// The refund points to the whole payment record by id, not to an individual Payment.
        /// </summary>
        public int PaymentRecordId { get; set; }

        /// <summary>退款单号</summary>
        public string RefundCode { get; set; }

        public decimal RefundPrice { get; set; }

        public RefundCheckStatusEnum RefundCheckStatus { get; set; }

        public DateTime CreateDateTime { get; set; }

        /// <summary>处理时间</summary>
        public DateTime? HandleDateTime { get; set; }
    }
}
