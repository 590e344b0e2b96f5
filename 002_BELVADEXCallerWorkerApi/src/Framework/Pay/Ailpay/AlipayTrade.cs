/*
 * Alipay barcode payment with a follow-up loop for payments the user has not yet completed.
 * TradePay checks the builder and sends the pay request through the DefaultAopClient built in the
 * constructor. It returns at once unless the reply code is 10003. In that case it queries the
 * trade by out_trade_no up to QueryTimes times, QueryInterval milliseconds apart. It returns a
 * built success response when the trade is paid, and otherwise sends a cancel and marks the
 * original response.
 */
using System;
using System.Configuration;
using System.Threading;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using BELVADEX.Caller.WorkerApi.Models.Pay.Alipay;
using BELVADEX.Caller.WorkerApi.Models.Pay.Alipay.Builder;

namespace BELVADEX.Caller.WorkerApi.Framework.Pay.Ailpay
{
    /// <summary>
    /// 支付宝当面付
    /// </summary>
    public interface IAlipayTradeService
    {
        /// <summary>条码支付</summary>
        AlipayPayResult TradePay(AlipayTradePayContentBuilder builder);
    }

    /// <summary>
    /// 支付宝当面付：条码支付，用户需要输密码时轮询查询，超时未付则撤销
    /// </summary>
    public class AlipayTrade : IAlipayTradeService
    {
        private readonly IAopClient client;

        /// <summary>轮询次数与间隔（毫秒），设置 Pay_QueryTimes、Pay_QueryInterval</summary>
        private static int QueryTimes => Convert.ToInt32(ConfigurationManager.AppSettings["Pay_QueryTimes"] ?? "10");
        private static int QueryInterval => Convert.ToInt32(ConfigurationManager.AppSettings["Pay_QueryInterval"] ?? "3000");

        public AlipayTrade(string serverUrl, string appId, string merchantPrivateKey, string format, string version, string signType, string alipayPublicKey, string charset, string encryptKey)
        {
            client = new DefaultAopClient(serverUrl, appId, merchantPrivateKey, format, version, signType, alipayPublicKey, charset, encryptKey);
        }

        public AlipayPayResult TradePay(AlipayTradePayContentBuilder builder)
        {
            var result = new AlipayPayResult();
            // Invalid input never reaches Alipay. The response is built locally with code 40002
            // and a missing-parameter message.
            if (!builder.Validate())
            {
                result.response = new AlipayTradePayResponse { Code = "40002", SubMsg = "缺少必填参数" };
                return result;
            }
            result.response = client.Execute(new AlipayTradePayRequest { BizContent = builder.BuildJson() });
            if (result.response?.Code != "10003")
            {
                return result;
            }
            // 用户正在输密码：轮询到支付成功或交易关闭，超时则撤销
            string biz = "{\"out_trade_no\":\"" + builder.out_trade_no + "\"}";
            // With the defaults of 10 queries 3000 ms apart, the calling thread blocks for up to
            // about 30 seconds. Both settings are read again from configuration on each access,
            // including each loop test.
            for (int i = 0; i < QueryTimes; i++)
            {
                Thread.Sleep(QueryInterval);
                var query = client.Execute(new AlipayTradeQueryRequest { BizContent = biz });
                // TRADE_SUCCESS and TRADE_FINISHED both count as paid. The caller then gets a pay
                // response with code 10000 that carries the query's message, trade numbers and
                // amount.
                if (query?.Code == "10000" && (query.TradeStatus == "TRADE_SUCCESS" || query.TradeStatus == "TRADE_FINISHED"))
                {
                    result.response = new AlipayTradePayResponse { Code = "10000", Msg = query.Msg, OutTradeNo = query.OutTradeNo, TradeNo = query.TradeNo, TotalAmount = query.TotalAmount };
                    return result;
                }
                // A closed trade ends polling early but still goes on to the cancel below. A
                // failed query or any other status keeps polling.
                if (query?.Code == "10000" && query.TradeStatus == "TRADE_CLOSED")
                {
                    break;
                }
            }
            // The cancel's own reply is not inspected. The caller sees the original 10003 response
            // with its SubMsg overwritten.
            client.Execute(new AlipayTradeCancelRequest { BizContent = biz });
            result.response.SubMsg = "用户未在规定时间内完成支付，交易已撤销";
            return result;
        }
    }
}
