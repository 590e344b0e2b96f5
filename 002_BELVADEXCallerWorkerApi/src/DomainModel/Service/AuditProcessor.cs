/*
 * Lets a merchant settle a pending order refund application by rejecting or agreeing to it. Both
 * public methods first require IsPending and then hand over to Audited. Audited stamps the
 * provider confirmation, copies the form's new status onto the order's RefundStatus, adds a Refund
 * operating record, and saves the form and then the order. Agreeing also needs refund rows: if the
 * form has no live rows, the requested amount is spread over the order's RefundableWxPayments.
 * This happens only when their remaining refundable money covers the amount.
 */
using System;
using System.Linq;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 退款申请的审核：微信读单的商户同意或拒绝
    /// </summary>
    public class AuditProcessor
    {
        private readonly IOrderRefundApplilcationFormsRepository formRepository;
        private readonly IServiceOrderRepository orderRepository;

        public AuditProcessor(IOrderRefundApplilcationFormsRepository formRepository, IServiceOrderRepository orderRepository)
        {
            this.formRepository = formRepository;
            this.orderRepository = orderRepository;
        }

        /// <summary>
        /// 商户拒绝退款：申请审核未通过
        /// </summary>
        public ActionResult NoPassForMerchantWx(User user, OrderRefundApplilcationForms form, string advice)
        {
            if (!IsPending(form))
            {
                return ServiceOrderProcessor.Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "退款单不存在或已处理");
            }
            // Review is the status given to a rejected form; Audited then copies it onto the
            // order.
            form.ApplicationFormsStatus = ApplicationFormsStatusEnum.Review;
            return Audited(user, form, advice);
        }

        /// <summary>
        /// 商户同意退款：没有退款明细时把退款金额摊到订单还可退的微信支付上，由退款任务退回
        /// </summary>
        public ActionResult PassForMerchantWx(User user, OrderRefundApplilcationForms form, string advice)
        {
            if (!IsPending(form))
            {
                return ServiceOrderProcessor.Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "退款单不存在或已处理");
            }
            if (!form.RefundDataCollections.Any(x => !x.IsDelete))
            {
                var payments = form.Order.RefundableWxPayments();
                // With 30 and 20 left on two payments, a request for 60 fails here and nothing is
                // saved, while a request for 50 passes.
                if (payments.Sum(x => x.CanRefundMoneyLeft.Value) < form.RefundAmount)
                {
                    return ServiceOrderProcessor.Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "微信支付的可退金额不足");
                }
                form.SpreadOverPayments(payments, form.RefundAmount);
            }
            form.ApplicationFormsStatus = ApplicationFormsStatusEnum.Agree;
            // RealRefundAmount counts every live row, whether it came with the form or was just
            // spread. It can therefore differ from RefundAmount when the form arrived with its own
            // rows.
            form.RealRefundAmount = form.RefundDataCollections.Where(x => !x.IsDelete).Sum(x => x.RefundAmount);
            return Audited(user, form, advice);
        }

        private static bool IsPending(OrderRefundApplilcationForms form)
        {
            // A null form, a form without an order, a deleted form, or one whose status is no
            // longer Untreated all count as not pending.
            return form?.Order != null && !form.IsDelete && form.ApplicationFormsStatus == ApplicationFormsStatusEnum.Untreated;
        }

        private ActionResult Audited(User user, OrderRefundApplilcationForms form, string advice)
        {
            form.ServiceProviderConfirm = true;
            form.ServiceProviderConfirmTime = DateTime.Now;
            form.Order.RefundStatus = form.ApplicationFormsStatus;
            form.Order.AddOperatingRecord(user, user?.Name, advice, OrderOperatingEnum.Refund);
            formRepository.Save(form);
            orderRepository.Save(form.Order);
            return ActionResult.Succeed(new ActionResult());
        }
    }
}
