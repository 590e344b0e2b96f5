/*
 * Extends a refund application with the amount actually returned, the order type and per-payment
 * refund rows. SetRefundAmount writes the agreed amount into both RefundAmount and
 * RealRefundAmount. SpreadOverPayments turns an amount into RefundDataCollection rows, one for
 * each payment that still has money to give back, each with status RefundWaitk. RefundCollection
 * separately holds the trade and refund numbers of one WeChat payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Enum;

namespace DomainModel.Aggregate.OrderAggregate
{
    public partial class OrderRefundApplilcationForms
    {
        /// <summary>实际退给客户的金额</summary>
        public decimal RealRefundAmount { get; set; }

        /// <summary>退款所属订单的类型（话费充值等非服务订单另计）</summary>
        public OrderTypeEnum OrderType { get; set; }

        /// <summary>退款明细：每笔支付退多少</summary>
        public List<RefundDataCollection> RefundDataCollections { get; set; } = new List<RefundDataCollection>();

        /// <summary>
        /// 改为商户同意的退款金额
        /// </summary>
        public void SetRefundAmount(decimal amount)
        {
            // Both fields get the same value, so they stay equal until one is changed on its own.
            RefundAmount = amount;
            RealRefundAmount = amount;
        }

        /// <summary>
        /// 把退款金额依次摊到各笔支付上，每笔至多退它还可退的金额
        /// </summary>
        public void SpreadOverPayments(IEnumerable<Payment> payments, decimal amount)
        {
            foreach (var payment in payments)
            {
                // Each payment gives at most what is still left to refund and at most its own
                // remaining refundable money, and a null CanRefundMoneyLeft counts as 0. For
                // example, spreading 100 over payments with 60, null and 70 left gives 60, skips
                // the null one, then gives 40.
                decimal part = Math.Min(amount, payment.CanRefundMoneyLeft ?? 0);
                // Skips payments with nothing left, and every payment after amount reaches 0.
                if (part <= 0)
                {
                    continue;
                }
                // The row's OrderID comes from Order, then from OrderId, then falls back to
                // Guid.Empty.
                RefundDataCollections.Add(new RefundDataCollection
                {
                    CreateTime = DateTime.Now,
                    OrderID = Order?.Id ?? OrderId ?? Guid.Empty,
                    OrderRefundApplilcationForms = this,
                    OrderRefundID = ApplicationFormsId,
                    RefundAmount = part,
                    Status = OrderReundStatus.RefundWaitk,
                    Target = payment.PaymentTarget,
                    PaymentID = payment.Id,
                    PaymentMode = payment.PaymentMode,
                    PaymentNumber = payment.PaymentNumber
                });
                amount -= part;
            }
        }
    }

    /// <summary>
    /// 退款明细：一笔支付的退款
    /// </summary>
    public class RefundDataCollection
    {
        public int Id { get; set; }

        public Guid OrderID { get; set; }

        public OrderRefundApplilcationForms OrderRefundApplilcationForms { get; set; }

        /// <summary>退款申请（ApplicationFormsId）</summary>
        public int OrderRefundID { get; set; }

        public decimal RefundAmount { get; set; }

        public OrderReundStatus Status { get; set; }

        public PaymentTargetEnum Target { get; set; }

        public int PaymentID { get; set; }

        public PaymentModeEnum PaymentMode { get; set; }

        /// <summary>支付平台的交易号</summary>
        public string PaymentNumber { get; set; }

        /// <summary>退款单号（给支付平台的 out_refund_no）</summary>
        public string OutRefundNo { get; set; }

        public DateTime CreateTime { get; set; }

        public bool IsDelete { get; set; }
    }

    /// <summary>
    /// 要退的一笔微信支付
    /// </summary>
    public class RefundCollection
    {
        /// <summary>支付时的商户订单号</summary>
        public string OutTradeNO { get; set; }

        /// <summary>退款单号</summary>
        public string OutRefundNo { get; set; }

        public string WPayModel { get; set; }
    }
}
