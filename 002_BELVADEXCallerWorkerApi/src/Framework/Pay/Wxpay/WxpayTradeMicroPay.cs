/*
 * WeChat Pay payment-code flow. It builds and signs the request from the builder and the
 * configured app and merchant ids, then submits it. It either returns the reply directly or, for a
 * pending payment, polls the order query and reverses the order if payment never succeeds. A
 * failed submit throws WxPayException. The polling path returns the query reply on success, and
 * otherwise the original reply marked as reversed.
 */
using System;
using System.Configuration;
using System.Threading;
using BELVADEX.Caller.WorkerApi.Common.Wxpay.lib;
using BELVADEX.Caller.WorkerApi.Models.Pay.Wxpay.Builder;

namespace BELVADEX.Caller.WorkerApi.Framework.Pay.Wxpay
{
    /// <summary>
    /// 微信付款码支付：用户需要输密码时轮询查询，超时未付则撤销
    /// </summary>
    public static class WxpayTradeMicroPay
    {
        /// <summary>轮询次数与间隔（毫秒），设置 Pay_QueryTimes、Pay_QueryInterval</summary>
        private static int QueryTimes => Convert.ToInt32(ConfigurationManager.AppSettings["Pay_QueryTimes"] ?? "10");
        private static int QueryInterval => Convert.ToInt32(ConfigurationManager.AppSettings["Pay_QueryInterval"] ?? "3000");

        /// <summary>
        /// 付款码支付，返回支付结果（支付成功时含 transaction_id、total_fee）；通信失败时抛出异常
        /// </summary>
        public static WxPayData Run(WxpayTradePayContentBuilder builder)
        {
            var data = new WxPayData();
            data.SetValue("auth_code", builder.auth_code);
            data.SetValue("body", builder.body);
            data.SetValue("total_fee", builder.total_fee);
            data.SetValue("out_trade_no", builder.out_trade_no);
            if (!string.IsNullOrEmpty(builder.device_info))
            {
                data.SetValue("device_info", builder.device_info);
            }
            data.SetValue("appid", WxPayConfig.APPID);
            data.SetValue("mch_id", WxPayConfig.MCHID);
            data.SetValue("nonce_str", WxPayApi.GenerateNonceStr());
            // The sign is computed last, over every field set so far; any field set after this
            // line would not be covered by it.
            data.SetValue("sign", data.MakeSign());

            var result = WxPayApi.Micropay(data, 10);
            if (result.GetValue("return_code")?.ToString() != "SUCCESS")
            {
                throw new WxPayException("提交付款码支付失败：" + result.GetValue("return_msg"));
            }
            string errCode = result.GetValue("err_code")?.ToString();
            // The reply is returned at once on success, and on any error code other than
            // USERPAYING, SYSTEMERROR or BANKERROR. Only those three lead to polling.
            if (result.GetValue("result_code")?.ToString() == "SUCCESS" || (errCode != "USERPAYING" && errCode != "SYSTEMERROR" && errCode != "BANKERROR"))
            {
                return result;
            }
            var query = new WxPayData();
            query.SetValue("out_trade_no", builder.out_trade_no);
            // The query and the reverse share one request that holds only out_trade_no. As in the
            // Alipay flow, the loop defaults to 10 tries 3000 ms apart and blocks the thread
            // meanwhile.
            for (int i = 0; i < QueryTimes; i++)
            {
                Thread.Sleep(QueryInterval);
                var state = WxPayApi.OrderQuery(query);
                string tradeState = state.GetValue("trade_state")?.ToString();
                if (tradeState == "SUCCESS")
                {
                    return state;
                }
                // Any state other than USERPAYING, including a missing trade_state, stops polling
                // and leads to the reverse.
                if (tradeState != "USERPAYING")
                {
                    break;
                }
            }
            // The reverse reply is not checked. The caller gets the first reply with err_code_des
            // replaced, so its result_code and err_code stay as submitted.
            WxPayApi.Reverse(query);
            result.SetValue("err_code_des", "用户未在规定时间内完成支付，交易已撤销");
            return result;
        }
    }
}
