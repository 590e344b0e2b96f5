/*
 * Carries out an agreed refund application. It refunds each pending line through the WeChat Pay
 * refund API against the matching order payment, then saves the form with the new line and payment
 * states. Lines already Refunded are skipped, so a rerun retries only the failed lines.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Jobs;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Hangfire.Server;
using Ninject;

namespace WebApiCommon.Jobs
{
    public class PaymentRefundJobArgs
    {
        /// <summary>退款申请（ApplicationFormsId）</summary>
        public string OrderRefundId { get; set; }
    }

    /// <summary>
    /// 退款任务：商户同意的退款按明细逐笔调用微信支付的退款接口，退完记下退款时间
    /// </summary>
    public class PaymentRefundJob : IBackgroundJob<PaymentRefundJobArgs>
    {
        public void Execute(PerformContext context, PaymentRefundJobArgs args)
        {
            var repository = Ioc.Kernel.Get<IOrderRefundApplilcationFormsRepository>();
            // int.Parse throws on a non-numeric id, so the run fails.
            int id = int.Parse(args.OrderRefundId);
            var form = repository.First(x => x.ApplicationFormsId == id);
            // A form that is missing, not in Agree status, or already stamped with RefundedTime is
            // left untouched.
            if (form?.Order == null || form.ApplicationFormsStatus != ApplicationFormsStatusEnum.Agree || form.RefundedTime != null) return;
            var payments = form.Order.OrderPayDetails.ToList();
            foreach (var item in form.RefundDataCollections.Where(x => !x.IsDelete && x.Status != OrderReundStatus.Refunded))
            {
                var payment = payments.FirstOrDefault(x => x.Id == item.PaymentID);
                // The refund number is created once and kept on the line, so a retried line sends
                // the same out_refund_no.
                item.OutRefundNo = item.OutRefundNo ?? Guid.NewGuid().ToString("N");
                // A line whose PaymentID matches none of the order's payments is marked RefundFail
                // without calling the API.
                if (payment == null || !WxRefund(payment, item.OutRefundNo, item.RefundAmount))
                {
                    item.Status = OrderReundStatus.RefundFail;
                    continue;
                }
                item.Status = OrderReundStatus.Refunded;
                // Example: 100.00 left, refund 30.00 gives 70.00; a later 70.00 refund brings it
                // to 0 and marks the payment Refunded.
                payment.CanRefundMoneyLeft = payment.CanRefundMoneyLeft - item.RefundAmount;
                if (payment.CanRefundMoneyLeft <= 0) payment.Startus = PaymentStatusEnum.Refunded;
            }
            // RefundedTime is set only when every non-deleted line is Refunded. Any RefundFail
            // line keeps it null, so the form stays eligible for another run.
            if (form.RefundDataCollections.All(x => x.IsDelete || x.Status == OrderReundStatus.Refunded))
            {
                form.RefundedTime = DateTime.Now;
            }
            repository.Save(form);
        }

        /// <summary>
        /// 微信支付退款（secapi/pay/refund），金额以分计
        /// </summary>
        private static bool WxRefund(Payment payment, string outRefundNo, decimal amount)
        {
            var data = new WxPayData();
            data.SetValue("appid", WxPayConfig.APPID);
            data.SetValue("mch_id", WxPayConfig.MCHID);
            data.SetValue("nonce_str", WxPayApi.GenerateNonceStr());
            data.SetValue("out_trade_no", payment.CashNumber);
            data.SetValue("out_refund_no", outRefundNo);
            // Amounts become cents by multiplying by 100 and truncating, so 12.345 becomes 1234.
            data.SetValue("total_fee", (int)(payment.AmountPaid * 100));
            data.SetValue("refund_fee", (int)(amount * 100));
            data.SetValue("sign", data.MakeSign());
            try
            {
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    var reply = new WxPayData();
                    reply.FromXml(client.UploadString(ConfigurationManager.AppSettings["WxPay_RefundUrl"], data.ToXml()));
                    // Success needs both return_code and result_code to be SUCCESS.
                    return reply.GetValue("return_code")?.ToString() == "SUCCESS" && reply.GetValue("result_code")?.ToString() == "SUCCESS";
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Error("微信退款失败：" + outRefundNo, ex);
                // Transport or parse errors are logged and treated as a failed refund, so the loop
                // moves on to the next line.
                return false;
            }
        }
    }
}
