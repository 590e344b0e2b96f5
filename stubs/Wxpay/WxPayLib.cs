// Stand-in for the WeChat Pay v2 SDK (Common.Wxpay.lib: WxPayData, WxPayApi, WxPayConfig, Log): the signing and
// XML helpers are the SDK's (MD5 sign), the gateway calls (unifiedorder, micropay, orderquery, reverse) are answered
// from the request without a network call. A micropay stays unpaid (USERPAYING) unless the buyer's payment code was
// confirmed through Stubs.PayStandIn. Settings: WxPay_AppId, WxPay_MchId, WxPay_Key, WxPay_NotifyUrl.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using Stubs;

namespace BELVADEX.Caller.WorkerApi.Common.Wxpay.lib
{
    public static class WxPayConfig
    {
        public static string APPID => ConfigurationManager.AppSettings["WxPay_AppId"];
        public static string MCHID => ConfigurationManager.AppSettings["WxPay_MchId"];
        public static string KEY => ConfigurationManager.AppSettings["WxPay_Key"];
        public static string NOTIFY_URL => ConfigurationManager.AppSettings["WxPay_NotifyUrl"];
    }

    public class WxPayException : Exception
    {
        public WxPayException(string message) : base(message) { }
    }

    public class WxPayData
    {
        private readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>(StringComparer.Ordinal);

        public void SetValue(string key, object value) => values[key] = value;

        public object GetValue(string key) => values.TryGetValue(key, out var v) ? v : null;

        public bool IsSet(string key) => values.TryGetValue(key, out var v) && v != null;

        public SortedDictionary<string, object> GetValues() => values;

        public string ToXml()
        {
            if (values.Count == 0) throw new WxPayException("WxPayData数据为空!");
            return "<xml>" + string.Concat(values.Where(x => x.Value != null).Select(x => x.Value is int
                ? $"<{x.Key}>{x.Value}</{x.Key}>" : $"<{x.Key}><![CDATA[{x.Value}]]></{x.Key}>")) + "</xml>";
        }

        /// <summary>Reads a reply or notice; a signed one must carry a valid sign.</summary>
        public SortedDictionary<string, object> FromXml(string xml)
        {
            if (string.IsNullOrEmpty(xml)) throw new WxPayException("将空的xml串转换为WxPayData不合法!");
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            foreach (XmlNode node in doc.FirstChild.ChildNodes)
                values[node.Name] = node.InnerText;
            if (values.ContainsKey("sign")) CheckSign();
            return values;
        }

        public string ToUrl() => string.Join("&", values.Where(x => x.Key != "sign" && x.Value != null && x.Value.ToString() != "").Select(x => x.Key + "=" + x.Value));

        public string MakeSign() => PayStandIn.WxpaySign(values.ToDictionary(x => x.Key, x => x.Value?.ToString()), WxPayConfig.KEY);

        public bool CheckSign()
        {
            if (!IsSet("sign") || GetValue("sign").ToString() != MakeSign()) throw new WxPayException("WxPayData签名验证错误!");
            return true;
        }
    }

    public static class WxPayApi
    {
        private class Trade
        {
            public string AuthCode, State;
            public int TotalFee;
        }

        private static readonly ConcurrentDictionary<string, Trade> trades = new ConcurrentDictionary<string, Trade>();

        /// <summary>统一下单：生成预支付单号</summary>
        public static WxPayData UnifiedOrder(WxPayData inputObj, int timeOut = 6)
        {
            // Unlike the SDK, which also requires body and sends the order to WeChat with timeOut
            // as its HTTP timeout, this stub checks only these three fields, ignores timeOut and
            // answers locally.
            if (!inputObj.IsSet("out_trade_no") || !inputObj.IsSet("total_fee") || !inputObj.IsSet("trade_type"))
                throw new WxPayException("统一支付接口中，缺少必填参数!");
            var reply = Reply();
            reply.SetValue("result_code", "SUCCESS");
            reply.SetValue("trade_type", inputObj.GetValue("trade_type"));
            string prepayId = "wx" + PayStandIn.TradeNo("", inputObj.GetValue("out_trade_no").ToString());
            PayStandIn.RecordPrepay(prepayId, inputObj.GetValue("out_trade_no").ToString(), inputObj.GetValue("total_fee").ToString());
            reply.SetValue("prepay_id", prepayId);
            return Signed(reply);
        }

        /// <summary>付款码支付</summary>
        public static WxPayData Micropay(WxPayData inputObj, int timeOut = 10)
        {
            if (!inputObj.IsSet("body") || !inputObj.IsSet("out_trade_no") || !inputObj.IsSet("total_fee") || !inputObj.IsSet("auth_code"))
                throw new WxPayException("提交被扫支付API接口中，缺少必填参数!");
            string outTradeNo = inputObj.GetValue("out_trade_no").ToString();
            var trade = trades.AddOrUpdate(outTradeNo, _ => new Trade { AuthCode = inputObj.GetValue("auth_code").ToString(), TotalFee = Convert.ToInt32(inputObj.GetValue("total_fee")), State = "USERPAYING" }, (_, t) => t);
            return TradeReply(outTradeNo, trade, false);
        }

        /// <summary>查询订单</summary>
        public static WxPayData OrderQuery(WxPayData inputObj, int timeOut = 6)
        {
            string outTradeNo = inputObj.GetValue("out_trade_no")?.ToString() ?? "";
            // The SDK throws when neither out_trade_no nor transaction_id is set; this stub
            // instead answers ORDERNOTEXIST for a missing number.
            if (!trades.TryGetValue(outTradeNo, out var trade))
            {
                var reply = Reply();
                reply.SetValue("result_code", "FAIL");
                reply.SetValue("err_code", "ORDERNOTEXIST");
                return Signed(reply);
            }
            return TradeReply(outTradeNo, trade, true);
        }

        /// <summary>撤销订单</summary>
        public static WxPayData Reverse(WxPayData inputObj, int timeOut = 6)
        {
            // The SDK throws when neither out_trade_no nor transaction_id is set; this stub
            // answers SUCCESS with recall N whatever it gets, and only moves a trade that is still
            // USERPAYING to REVOKED.
            if (trades.TryGetValue(inputObj.GetValue("out_trade_no")?.ToString() ?? "", out var trade) && trade.State == "USERPAYING")
                trade.State = "REVOKED";
            var reply = Reply();
            reply.SetValue("result_code", "SUCCESS");
            reply.SetValue("recall", "N");
            return Signed(reply);
        }

        public static string GenerateNonceStr() => Guid.NewGuid().ToString("N");

        public static string GenerateTimeStamp() => Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();

        private static WxPayData TradeReply(string outTradeNo, Trade trade, bool query)
        {
            if (trade.State == "USERPAYING" && PayStandIn.IsConfirmed(trade.AuthCode))
                trade.State = "SUCCESS";
            var reply = Reply();
            reply.SetValue("out_trade_no", outTradeNo);
            if (query)
            {
                reply.SetValue("result_code", "SUCCESS");
                reply.SetValue("trade_state", trade.State);
            }
            else if (trade.State == "SUCCESS")
            {
                reply.SetValue("result_code", "SUCCESS");
            }
            else
            {
                reply.SetValue("result_code", "FAIL");
                reply.SetValue("err_code", "USERPAYING");
                reply.SetValue("err_code_des", "需要用户输入支付密码");
            }
            if (trade.State == "SUCCESS")
            {
                reply.SetValue("transaction_id", PayStandIn.TradeNo("4200", outTradeNo));
                reply.SetValue("total_fee", trade.TotalFee.ToString());
            }
            return Signed(reply);
        }

        private static WxPayData Reply()
        {
            var reply = new WxPayData();
            reply.SetValue("return_code", "SUCCESS");
            reply.SetValue("return_msg", "OK");
            reply.SetValue("appid", WxPayConfig.APPID);
            reply.SetValue("mch_id", WxPayConfig.MCHID);
            reply.SetValue("nonce_str", GenerateNonceStr());
            return reply;
        }

        private static WxPayData Signed(WxPayData reply)
        {
            reply.SetValue("sign", reply.MakeSign());
            return reply;
        }
    }

    /// <summary>SDK 日志：写入站点 App_Data/Logs/wxpay.log</summary>
    public static class Log
    {
        public static void Error(string className, string content) => Write("ERROR", className, content);

        public static void Info(string className, string content) => Write("INFO", className, content);

        public static void Debug(string className, string content) => Write("DEBUG", className, content);

        private static void Write(string level, string className, string content)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Logs");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "wxpay.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {className} {content}{Environment.NewLine}");
        }
    }
}
