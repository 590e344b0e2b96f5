/*
 * Adds payment views to the order: its payments, or an empty list when no payment record is
 * attached, the amount to charge, and the WeChat payments that still have money to refund, oldest
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Common;
using DomainModel.Enum;

namespace DomainModel.Aggregate.OrderAggregate
{
    public partial class ServiceOrder
    {
        /// <summary>订单的各笔支付</summary>
        public IEnumerable<Payment> OrderPayDetails => PaymentRecord?.Payments ?? new List<Payment>();

        /// <summary>订单金额：有最终价格取最终价格，否则取总价</summary>
        public decimal OrderAmount => FinalPrice ?? TotalPrice ?? 0;

        /// <summary>
        /// 还能退款的微信支付（已支付、还有可退金额），先付的在前
        /// </summary>
        public List<Payment> RefundableWxPayments()
        {
            // A payment qualifies only when it is Finish, WeChat and has a positive
            // CanRefundMoneyLeft. A null amount compares false and is skipped. The getter falls
            // back to AmountPaid only for Payed payments, so a Finish payment counts only if its
            // amount was set explicitly.
            return OrderPayDetails.Where(x => x.Startus == PaymentStatusEnum.Finish && x.PaymentMode == PaymentModeEnum.WeChat && x.CanRefundMoneyLeft > 0)
                .OrderBy(x => x.CreateTime).ToList();
        }
    }
}
