/*
 * Validates and stores a new order refund application. Submit checks, in order, that the form has
 * an order, that the order allows a refund for the requesting side, and that the amount lies
 * within what is still refundable. Only then is the form added, the order marked BeingProcessed,
 * an operating record added and the order saved.
 */
using System.Linq;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service.AuditService
{
    /// <summary>
    /// 订单退款申请
    /// </summary>
    public class OrderRefundApplilcationFormsProcessor
    {
        private readonly IOrderRefundApplilcationFormsRepository formRepository;
        private readonly IServiceOrderRepository orderRepository;

        public OrderRefundApplilcationFormsProcessor(IOrderRefundApplilcationFormsRepository formRepository, IServiceOrderRepository orderRepository)
        {
            this.formRepository = formRepository;
            this.orderRepository = orderRepository;
        }

        /// <summary>
        /// 提交退款申请：订单可退款，金额大于0且不超过实付减去已退（含审核中）
        /// </summary>
        public ActionResult Submit(OrderRefundApplilcationForms form)
        {
            var order = form?.Order;
            if (order == null)
            {
                return ServiceOrderProcessor.Fail(ErrorCode.NoEntity, "订单不存在");
            }
            // A form already confirmed by the provider is checked with the Worker rights, any
            // other with the Client rights. A failed check is returned as it is.
            var can = order.CanRefund(form.ServiceProviderConfirm ? UserTypeEnum.Worker : UserTypeEnum.Client);
            if (!can.IsSuccess)
            {
                return can;
            }
            decimal refunded = order.Refunds.Where(x => !x.IsDelete && (x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Agree || x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Refund)).Sum(x => x.RefundAmount);
            decimal paid = order.PaidAmount();
            // Only Agree and Refund forms count as refunded. With 100 paid and 30 refunded, a
            // request of 0 or 70.01 is rejected and 70 is accepted.
            if (form.RefundAmount <= 0 || form.RefundAmount > paid - refunded)
            {
                return ServiceOrderProcessor.Fail(ErrorCode.InvalidPram, $"退款金额须大于0且不超过可退金额{paid - refunded:0.00}元");
            }
            formRepository.Add(form);
            order.RefundStatus = ApplicationFormsStatusEnum.BeingProcessed;
            order.AddOperatingRecord(null, null, $"申请退款{form.RefundAmount:0.00}元：{form.Reason.GetHashCode()}", OrderOperatingEnum.Refund);
            orderRepository.Save(order);
            return ActionResult.Succeed(new ActionResult());
        }
    }
}
