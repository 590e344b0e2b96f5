/*
 * Extends Payment with refund bookkeeping and the identifiers a WeChat refund needs.
 */
using DomainModel.Enum;

namespace DomainModel.Aggregate.PaymentsAggregate
{
    public partial class Payment
    {
        private decimal? canRefundMoneyLeft;

        /// <summary>还可退的金额：没有退过款时为已付的实付金额</summary>
        public decimal? CanRefundMoneyLeft
        {
            // An explicitly stored value wins. Otherwise a Payed payment reports its whole
            // AmountPaid and any other status reports null. For example, paid 80 with nothing
            // stored gives 80.
            get { return canRefundMoneyLeft ?? (Startus == PaymentStatusEnum.Payed ? AmountPaid : (decimal?)null); }
            set { canRefundMoneyLeft = value; }
        }

        /// <summary>实付金额</summary>
        public decimal FactPrice => AmountPaid;

        /// <summary>支付时交给支付平台的商户订单号（微信的 out_trade_no）</summary>
        public string CashNumber { get; set; }

        /// <summary>微信支付的方式（APP、JSAPI 等），退款时按它选公众号或应用</summary>
        public string WPayModel { get; set; }
    }
}
