/*
 * Keeps a payment record in step with its payments. Create and Edit persist a record as given.
 * IsSuccessEx marks the record paid once every live payment is paid. ThirdPartyPaymentCallBack
 * marks the matching pending payments paid, runs IsSuccessEx, and on success flags the linked
 * service order as paid off. Failures are built with ServiceOrderProcessor.Fail, so both
 * processors return ActionResult in the same shape.
 */
using System;
using System.Linq;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service.PaymentService
{
    /// <summary>
    /// 订单支付记录
    /// </summary>
    public class PaymentRecordProcessor
    {
        private readonly IPaymentRecordRepository recordRepository;
        private readonly IServiceOrderRepository orderRepository;

        public PaymentRecordProcessor(IPaymentRecordRepository recordRepository, IServiceOrderRepository orderRepository)
        {
            this.recordRepository = recordRepository;
            this.orderRepository = orderRepository;
        }

        public ActionResult Create(PaymentRecord record)
        {
            recordRepository.Add(record);
            return ActionResult.Succeed(new ActionResult());
        }

        public ActionResult Edit(PaymentRecord record)
        {
            recordRepository.Save(record);
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 有效的支付都已付时，支付记录成功
        /// </summary>
        public ActionResult IsSuccessEx(PaymentRecord record)
        {
            var live = record.LivePayments.ToList();
            // An empty live list fails as well, so a record with no live payments can never be
            // marked successful.
            if (live.Count == 0 || live.Any(x => x.Startus != PaymentStatusEnum.Payed))
            {
                return ServiceOrderProcessor.Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单还有未支付的款项");
            }
            record.IsSuccess = true;
            record.Status = PaymentStatusEnum.Payed;
            // An existing PaidTime is kept, so a second call on an already paid record does not
            // move its paid time.
            record.PaidTime = record.PaidTime ?? DateTime.Now;
            recordRepository.Save(record);
            return ActionResult.Succeed(new ActionResult());
        }

        /// <summary>
        /// 第三方支付成功：该方式的待付款项与优惠卡款项记为已付，订单标记线上已支付
        /// </summary>
        public ActionResult ThirdPartyPaymentCallBack(PaymentRecord record, PaymentModeEnum mode, decimal amount)
        {
            // Only pending payments of the callback mode or of DiscountCard are changed here.
            // Payments already paid or of other modes stay as they are, and a pending one among
            // them makes IsSuccessEx fail below.
            foreach (var payment in record.Payments.Where(x => x.Startus == PaymentStatusEnum.Payment && (x.PaymentMode == mode || x.PaymentMode == PaymentModeEnum.DiscountCard)))
            {
                payment.Startus = PaymentStatusEnum.Payed;
                // The callback amount goes to the payments of that mode, and discount card
                // payments take their full AmountToBePaid. If two pending payments share the mode,
                // each is given the whole amount.
                payment.AmountPaid = payment.PaymentMode == mode ? amount : payment.AmountToBePaid.Amount;
            }
            record.PayCode = mode.ToString();
            var result = IsSuccessEx(record);
            if (!result.IsSuccess)
            {
                return result;
            }
            // The order is found by payment record id. If there is none, the record has still been
            // saved as successful and the success result is returned.
            var order = orderRepository.First(x => x.PaymentRecordId == record.Id);
            if (order != null)
            {
                order.ProcessIsPayOff(1);
                order.AddOperatingRecord(null, order.Client?.NickName, $"客户支付{amount}元", OrderOperatingEnum.Pay);
                orderRepository.Save(order);
            }
            return result;
        }
    }
}
