using System;
using System.Collections.Generic;
using System.Linq;
using DomainModel.Enum;
using DomainModel.ValueObjects;

namespace DomainModel.Aggregate.PaymentsAggregate
{
    /// <summary>
    /// 订单支付记录（一单一条，含多笔支付）
    /// </summary>
    public class PaymentRecord
    {
        public int Id { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>应付总额</summary>
        public decimal TotalAmount { get; set; }

        public bool IsSuccess { get; set; }

        public PaymentStatusEnum Status { get; set; }

        /// <summary>支付方式名称</summary>
        public string PayCode { get; set; }

        public DateTime? PaidTime { get; set; }

        public List<Payment> Payments { get; set; } = new List<Payment>();

        /// <summary>有效的支付（未作废、未退）</summary>
        public IEnumerable<Payment> LivePayments => Payments.Where(x => x.Startus == PaymentStatusEnum.Payment || x.Startus == PaymentStatusEnum.Payed);
    }

    /// <summary>
    /// 一笔支付
    /// </summary>
    public partial class Payment
    {
        protected Payment()
        {
        }

        public Payment(PaymentModeEnum paymentMode, decimal amount, string paymentNumber, PaymentTargetEnum paymentTarget, bool isDeposit = false)
        {
            PaymentMode = paymentMode;
            AmountToBePaid = new Money(amount);
            PaymentNumber = paymentNumber;
            PaymentTarget = paymentTarget;
            IsDeposit = isDeposit;
            Startus = PaymentStatusEnum.Payment;
            CreateTime = DateTime.Now;
        }

        public int Id { get; set; }

        public int PaymentRecordId { get; set; }

        public PaymentModeEnum PaymentMode { get; set; }

        public PaymentTargetEnum PaymentTarget { get; set; }

        /// <summary>应付</summary>
        public Money AmountToBePaid { get; set; }

        /// <summary>实付</summary>
        public decimal AmountPaid { get; set; }

        public PaymentStatusEnum Startus { get; set; }

        /// <summary>第三方交易号</summary>
        public string PaymentNumber { get; set; }

        /// <summary>是否订金</summary>
        public bool IsDeposit { get; set; }

        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 扫码收款记录
    /// </summary>
    public class ScanCodePay
    {
        public int Id { get; set; }

        public DateTime CreateTime { get; set; }

        /// <summary>客户的付款码</summary>
        public string ScanCode { get; set; }

        public ScanModelEnum ScanModel { get; set; }

        public int PaymentRecordId { get; set; }
    }
}
