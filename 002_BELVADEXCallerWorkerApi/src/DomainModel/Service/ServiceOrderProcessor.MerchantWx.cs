/*
 * Builds a merchant-initiated WeChat refund request on an order. It picks the refundable WeChat
 * payments whose cash numbers appear in the given refund collections and checks the real refund
 * amount against what those payments have left. It spreads that amount over them in a new
 * untreated application form and copies each matching collection's refund number onto the form's
 * lines. The order is then saved through Done, and keepOrder false also cancels it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;

namespace DomainModel.Service
{
    public partial class ServiceOrderProcessor
    {
        /// <summary>
        /// 商户发起微信退款：按要退的微信支付生成退款申请（待审核）；keepOrder 为 false 时订单同时取消
        /// </summary>
        public ActionResult MerchantWxRefund(ServiceOrder order, User user, decimal refundAmount, decimal realRefundAmount, List<RefundCollection> refundCollections,
            decimal lostIncome, CancelOrderEnum cancelType, string remark, bool keepOrder)
        {
            // Only one untreated refund may be open at a time; deleted forms are ignored.
            if (order.Refunds.Any(x => !x.IsDelete && x.ApplicationFormsStatus == ApplicationFormsStatusEnum.Untreated))
            {
                return Fail(ErrorCode.FORMAL_STATUS_FORBIDDEN, "订单有退款在审核中");
            }
            var tradeNos = refundCollections.Select(x => x.OutTradeNO).ToList();
            // Only payments named by the refund collections count toward the refundable total.
            var payments = order.RefundableWxPayments().Where(x => tradeNos.Contains(x.CashNumber ?? "")).ToList();
            // For example, two chosen payments with 30 and 20 left allow a realRefundAmount up to
            // 50, while 0, a negative value or 50.01 fail. refundAmount itself is not checked
            // here.
            if (realRefundAmount <= 0 || payments.Sum(x => x.CanRefundMoneyLeft.Value) < realRefundAmount)
            {
                return Fail(ErrorCode.InvalidPram, "退款金额不正确");
            }
            var form = new OrderRefundApplilcationForms
            {
                Order = order,
                OrderId = order.Id,
                ApplicantId = user.UserId,
                ApplicationFormsStatus = ApplicationFormsStatusEnum.Untreated,
                ApplicationFormsCreateDate = DateTime.Now,
                Reason = RefundReasonEnum.Other,
                Remark = remark,
                RefundAmount = refundAmount,
                RealRefundAmount = realRefundAmount,
                LostIncome = lostIncome
            };
            form.SpreadOverPayments(payments, realRefundAmount);
            foreach (var item in form.RefundDataCollections)
            {
                // Each line is mapped to its payment by id, then to the collection with that trade
                // number for its OutRefundNo. First throws if either lookup finds nothing.
                string tradeNo = payments.First(x => x.Id == item.PaymentID).CashNumber ?? "";
                item.OutRefundNo = refundCollections.First(x => x.OutTradeNO == tradeNo).OutRefundNo;
            }
            if (!keepOrder)
            {
                order.Status = OrderStatusEnum.Canceled;
                order.CancelTime = DateTime.Now;
            }
            // The order's RefundStatus becomes BeingProcessed while the form itself stays
            // Untreated.
            order.RefundStatus = ApplicationFormsStatusEnum.BeingProcessed;
            order.Refunds.Add(form);
            var result = Done(order, user, user.Name, $"{cancelType.GetDescriptionFromEnumValue()}：{remark}，退款{refundAmount:0.00}元", OrderOperatingEnum.Refund);
            // Runs after Done has saved the order, so the lines take whatever id the form holds
            // after saving.
            form.RefundDataCollections.ForEach(x => x.OrderRefundID = form.ApplicationFormsId);
            return result;
        }
    }
}
