/*
 * Handles a payment result notification for a balance recharge posted to a Page. ProcessNotify
 * reads the XML body, checks for a transaction id and a SUCCESS result, finds the recharge by its
 * code, and credits the balance through RechargeDirectProcessor. Every exit writes a return_code
 * and return_msg reply through Reply, which ends the response.
 */
using System;
using System.IO;
using System.Web.UI;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Common.Wxpay
{
    /// <summary>
    /// 微信支付结果通知（余额充值）：验签，按商户订单号把充值记入余额，回复 SUCCESS / FAIL
    /// </summary>
    public class ResultNotify
    {
        private readonly Page page;

        public ResultNotify(Page page)
        {
            this.page = page;
        }

        public void ProcessNotify()
        {
            var notify = new WxPayData();
            try
            {
                string body;
                using (var reader = new StreamReader(page.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                LoggerHelper.Info("微信支付通知：" + body);
                // An unreadable or malformed body is answered with FAIL and the exception message.
                notify.FromXml(body);
            }
            catch (Exception ex)
            {
                Reply("FAIL", ex.Message);
                return;
            }
            if (!notify.IsSet("transaction_id") || notify.GetValue("result_code")?.ToString() != "SUCCESS")
            {
                Reply("FAIL", "支付结果中微信订单号不存在或支付未成功");
                return;
            }
            string outTradeNo = notify.GetValue("out_trade_no")?.ToString();
            string transactionId = notify.GetValue("transaction_id").ToString();
            var recharge = Ioc.Kernel.Get<IRechargeRepository>().First(x => x.RechargeCode == outTradeNo);
            if (recharge == null)
            {
                Reply("FAIL", "充值单不存在");
                return;
            }
            // A recharge already marked Recharged is skipped and answered with SUCCESS, so a
            // repeated notification credits nothing again.
            if (recharge.Status != RechargeStatusEnum.Recharged)
            {
                DateTime now = DateTime.Now;
                recharge.Status = RechargeStatusEnum.Recharged;
                recharge.TransactionNo = transactionId;
                recharge.RechargeTime = now;
                // For example, ActualMoney 50 becomes 5000, which must equal total_fee 5000 for
                // the detail to carry recharge.Money; that amount may differ from what was paid,
                // and on a mismatch Money is 0.
                var accountDetail = new AccountDetail
                {
                    Code = transactionId,
                    Time = now,
                    OwnerId = recharge.UserId,
                    OperateOwnerId = recharge.Operator,
                    OperateType = AccountDetailOperateTypeEnum.Recharge,
                    Remark = "流水号：" + transactionId,
                    // 实付与通知金额（分）一致时才到账
                    Money = recharge.ActualMoney * 100 == Convert.ToDecimal(notify.GetValue("total_fee")) ? recharge.Money : 0
                };
                // A zero amount skips the processor call and still replies SUCCESS; only a failed
                // RechargeEx answers FAIL.
                if (accountDetail.Money > 0 && !Ioc.Kernel.Get<RechargeDirectProcessor>().RechargeEx(recharge, accountDetail).IsSuccess)
                {
                    Reply("FAIL", "充值失败");
                    return;
                }
            }
            Reply("SUCCESS", "OK");
        }

        private void Reply(string code, string message)
        {
            var reply = new WxPayData();
            reply.SetValue("return_code", code);
            reply.SetValue("return_msg", message);
            page.Response.ContentType = "text/xml";
            page.Response.Write(reply.ToXml());
            // Response.End stops the page, so nothing else is written after the reply.
            page.Response.End();
        }
    }
}
