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
            return OrderPayDetails.Where(x => x.Startus == PaymentStatusEnum.Finish && x.PaymentMode == PaymentModeEnum.WeChat && x.CanRefundMoneyLeft > 0)
                .OrderBy(x => x.CreateTime).ToList();
        }

        /// <summary>
        /// 商户能否改价：面议的服务，服务商接单后到服务中、尚未支付、没有进行中的退款
        /// </summary>
        public ActionResult CanMerchantChangePrice(ServicePriceTypeEnum? priceType)
        {
            if (priceType == ServicePriceTypeEnum.FixedPrice)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "固定价格的服务不能改价");
            }
            if (IsPayOff || PaymentRecord?.IsSuccess == true)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单已支付，不能改价");
            }
            if (Status < OrderStatusEnum.Server || Status > OrderStatusEnum.InService || RefundStatus == ApplicationFormsStatusEnum.BeingProcessed)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单当前状态不能改价");
            }
            return ActionResult.Succeed(new ActionResult());
        }
    }
}
