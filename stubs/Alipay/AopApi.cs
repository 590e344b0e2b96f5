// Stand-in for the Alipay OpenAPI SDK (Aop.Api, AopSdk): DefaultAopClient answers alipay.trade.pay/query/cancel
// from the request without a network call. A barcode trade stays unpaid (10003 WAIT_BUYER_PAY) unless the buyer's
// payment code was confirmed through Stubs.PayStandIn.
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Aop.Api
{
    public abstract class AopResponse
    {
        public string Code { get; set; }
        public string Msg { get; set; }
        public string SubCode { get; set; }
        public string SubMsg { get; set; }
        public string Body { get; set; }
        public bool IsError => Code != "10000";
    }

    public interface IAopRequest<T> where T : AopResponse
    {
        string GetApiName();
    }

    public interface IAopClient
    {
        T Execute<T>(IAopRequest<T> request) where T : AopResponse;
    }

    public class DefaultAopClient : IAopClient
    {
        private class Trade
        {
            public string AuthCode, TotalAmount, Status;
        }

        private static readonly ConcurrentDictionary<string, Trade> trades = new ConcurrentDictionary<string, Trade>();

        public DefaultAopClient(string serverUrl, string appId, string privateKeyPem, string format, string version, string signType, string alipayPublicKey, string charset, string encyptKey = null)
        {
        }

        public T Execute<T>(IAopRequest<T> request) where T : AopResponse
        {
            var biz = JObject.Parse((request as Request.AopRequest<T>)?.BizContent ?? "{}");
            string outTradeNo = (string)biz["out_trade_no"];
            object response;
            switch (request.GetApiName())
            {
                case "alipay.trade.pay":
                    var trade = trades.AddOrUpdate(outTradeNo, _ => new Trade { AuthCode = (string)biz["auth_code"], TotalAmount = (string)biz["total_amount"], Status = "WAIT_BUYER_PAY" },
                        (_, t) => t);
                    bool paid = Settle(trade);
                    response = new Response.AlipayTradePayResponse
                    {
                        Code = paid ? "10000" : "10003",
                        Msg = paid ? "Success" : "等待用户付款",
                        OutTradeNo = outTradeNo,
                        TradeNo = paid ? PayStandIn.TradeNo("2019", outTradeNo) : null,
                        TotalAmount = trade.TotalAmount
                    };
                    break;
                case "alipay.trade.query":
                    if (!trades.TryGetValue(outTradeNo ?? "", out var known))
                    {
                        response = new Response.AlipayTradeQueryResponse { Code = "40004", Msg = "Business Failed", SubCode = "ACQ.TRADE_NOT_EXIST", SubMsg = "交易不存在" };
                        break;
                    }
                    Settle(known);
                    response = new Response.AlipayTradeQueryResponse { Code = "10000", Msg = "Success", OutTradeNo = outTradeNo, TradeStatus = known.Status, TotalAmount = known.TotalAmount, TradeNo = known.Status == "TRADE_SUCCESS" ? PayStandIn.TradeNo("2019", outTradeNo) : null };
                    break;
                case "alipay.trade.cancel":
                    if (trades.TryGetValue(outTradeNo ?? "", out var cancelled) && cancelled.Status == "WAIT_BUYER_PAY")
                        cancelled.Status = "TRADE_CLOSED";
                    response = new Response.AlipayTradeCancelResponse { Code = "10000", Msg = "Success", OutTradeNo = outTradeNo, Action = "close" };
                    break;
                default:
                    response = System.Activator.CreateInstance<T>();
                    ((T)response).Code = "40004";
                    ((T)response).SubMsg = "接口不可用";
                    break;
            }
            return (T)response;
        }

        private static bool Settle(Trade trade)
        {
            if (trade.Status == "WAIT_BUYER_PAY" && PayStandIn.IsConfirmed(trade.AuthCode))
                trade.Status = "TRADE_SUCCESS";
            return trade.Status == "TRADE_SUCCESS";
        }
    }
}

namespace Aop.Api.Request
{
    public abstract class AopRequest<T> : IAopRequest<T> where T : AopResponse
    {
        public string BizContent { get; set; }
        public abstract string GetApiName();
    }

    public class AlipayTradePayRequest : AopRequest<Response.AlipayTradePayResponse>
    {
        public override string GetApiName() => "alipay.trade.pay";
    }

    public class AlipayTradeQueryRequest : AopRequest<Response.AlipayTradeQueryResponse>
    {
        public override string GetApiName() => "alipay.trade.query";
    }

    public class AlipayTradeCancelRequest : AopRequest<Response.AlipayTradeCancelResponse>
    {
        public override string GetApiName() => "alipay.trade.cancel";
    }
}

namespace Aop.Api.Response
{
    public class AlipayTradePayResponse : AopResponse
    {
        public string TradeNo { get; set; }
        public string OutTradeNo { get; set; }
        public string TotalAmount { get; set; }
    }

    public class AlipayTradeQueryResponse : AopResponse
    {
        public string TradeNo { get; set; }
        public string OutTradeNo { get; set; }
        public string TradeStatus { get; set; }
        public string TotalAmount { get; set; }
    }

    public class AlipayTradeCancelResponse : AopResponse
    {
        public string OutTradeNo { get; set; }
        public string Action { get; set; }
    }

    public class AlipayTradePrecreateResponse : AopResponse
    {
        public string OutTradeNo { get; set; }
        public string QrCode { get; set; }
    }

    public class AlipayTradeRefundResponse : AopResponse
    {
        public string OutTradeNo { get; set; }
        public string RefundFee { get; set; }
    }
}
