// Stand-in for the buyer's side of Alipay and WeChat Pay: a payment code (付款码) counts as paid only after a
// test confirmed it here; the gateway stand-ins (Aop.Api, Common.Alipay, Common.Wxpay.lib) read it. Confirmations
// are lines in App_Data/paycodes.log of the site. Also builds the signed payment notices a test posts to the site
// (a WeChat notice for a prepay id recorded by the unifiedorder stand-in in App_Data/wxprepay.log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Stubs
{
    public static class PayStandIn
    {
        private static readonly object locker = new object();

        /// <summary>App_Data/paycodes.log under the application base (the site root when hosted).</summary>
        public static string FilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "paycodes.log");

        /// <summary>The buyer confirms the payment of this code (appDataFolder: the site's App_Data, when called from another process).</summary>
        public static void ConfirmByBuyer(string authCode, string appDataFolder = null)
        {
            string path = appDataFolder == null ? FilePath : Path.Combine(appDataFolder, "paycodes.log");
            lock (locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, authCode + Environment.NewLine);
            }
        }

        /// <summary>Whether the buyer confirmed the payment of this code.</summary>
        public static bool IsConfirmed(string authCode)
        {
            lock (locker)
                return !string.IsNullOrEmpty(authCode) && File.Exists(FilePath) && File.ReadAllLines(FilePath).Contains(authCode);
        }

        /// <summary>Trade number the gateway gives a paid trade (derived from the request).</summary>
        public static string TradeNo(string prefix, string outTradeNo) => prefix + Md5(outTradeNo).Substring(0, 20);

        /// <summary>An Alipay (legacy mobile pay) payment notice form, signed with the merchant's MD5 key.</summary>
        public static Dictionary<string, string> AlipayNotifyForm(string outTradeNo, string totalFee, string tradeStatus, string md5Key)
        {
            var form = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "notify_id", Md5("notify" + outTradeNo) }, { "notify_time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }, { "notify_type", "trade_status_sync" },
                { "out_trade_no", outTradeNo }, { "trade_no", TradeNo("2019", outTradeNo) }, { "total_fee", totalFee }, { "trade_status", tradeStatus },
            };
            var signed = new Dictionary<string, string>(form) { { "sign", AlipaySign(form, md5Key) }, { "sign_type", "MD5" } };
            return signed;
        }

        /// <summary>WeChat remembers which trade a prepay id (统一下单) belongs to: lines "prepay_id out_trade_no total_fee" in App_Data/wxprepay.log.</summary>
        public static void RecordPrepay(string prepayId, string outTradeNo, string totalFee)
        {
            lock (locker)
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "wxprepay.log");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, string.Join("\t", prepayId, outTradeNo, totalFee) + Environment.NewLine);
            }
        }

        /// <summary>The buyer pays a prepay id in WeChat: the payment notice (XML) WeChat then sends, signed with the merchant key.</summary>
        public static string WxpayNotifyXml(string prepayId, string appDataFolder, string appId, string mchId, string key)
        {
            string[] trade;
            lock (locker)
                trade = File.ReadAllLines(Path.Combine(appDataFolder, "wxprepay.log")).Select(x => x.Split('\t')).Last(x => x[0] == prepayId);
            var data = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appid", appId }, { "mch_id", mchId }, { "nonce_str", Md5(prepayId).Substring(0, 16) }, { "result_code", "SUCCESS" },
                { "return_code", "SUCCESS" }, { "out_trade_no", trade[1] }, { "total_fee", trade[2] }, { "trade_type", "APP" },
                { "transaction_id", TradeNo("4200", trade[1]) }, { "time_end", DateTime.Now.ToString("yyyyMMddHHmmss") },
            };
            data["sign"] = WxpaySign(data, key);
            return "<xml>" + string.Concat(data.Select(x => $"<{x.Key}><![CDATA[{x.Value}]]></{x.Key}>")) + "</xml>";
        }

        /// <summary>Legacy Alipay MD5 sign: parameters except sign/sign_type and empty ones, sorted, "k=v" joined by "&amp;", key appended.</summary>
        public static string AlipaySign(IDictionary<string, string> form, string md5Key)
        {
            var text = string.Join("&", form.Where(x => x.Key != "sign" && x.Key != "sign_type" && !string.IsNullOrEmpty(x.Value))
                .OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
            return Md5(text + md5Key).ToLowerInvariant();
        }

        /// <summary>WeChat Pay v2 sign: non-empty fields except sign, sorted, "k=v" joined by "&amp;", then "&amp;key=", MD5 upper-case.</summary>
        public static string WxpaySign(IDictionary<string, string> data, string key)
        {
            var text = string.Join("&", data.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value))
                .OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
            return Md5(text + "&key=" + key).ToUpperInvariant();
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))).Replace("-", "");
        }
    }
}
