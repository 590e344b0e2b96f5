// Stand-in for the UU errand (UU跑腿) open API: price quote, order, cancel, detail and user binding.
// Answers are computed from the form posted: price from the trip distance, ids derived from the request.
// Each answer is signed as UU signs: its non-empty fields sorted by name, with the app secret (setting UUAppSecret).
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Configuration;
using System.Linq;
using System.Globalization;
using System.Web;
using Newtonsoft.Json;

namespace Stubs
{
    public class UUStandIn
    {
        private class Order
        {
            public Dictionary<string, string> Quote;
            public string Code, Receiver, ReceiverPhone, State = "1", AddTime;
        }

        private readonly ConcurrentDictionary<string, Dictionary<string, string>> quotes = new ConcurrentDictionary<string, Dictionary<string, string>>();
        private readonly ConcurrentDictionary<string, Order> orders = new ConcurrentDictionary<string, Order>();

        public string Handle(string action, string body)
        {
            var form = HttpUtility.ParseQueryString(body);
            var reply = new Dictionary<string, string> { { "appid", form["appid"] }, { "nonce_str", form["nonce_str"] }, { "return_code", "ok" }, { "return_msg", "成功" } };
            // Only the presence of appid and sign is checked, and the posted sign is never
            // compared with the fields, so any non-empty sign is accepted here, unlike the UU open
            // API, which rejects a request whose sign does not match its parameters.
            if (string.IsNullOrEmpty(form["appid"]) || string.IsNullOrEmpty(form["sign"]))
                return Fail(reply, "appid和sign不能为空");
            switch (action)
            {
                case "getorderprice":
                    double km = StandInServer.Distance(Num(form["from_lat"]), Num(form["from_lng"]), Num(form["to_lat"]), Num(form["to_lng"]));
                    decimal total = 10 + 2 * (decimal)Math.Ceiling(Math.Max(0, km - 3));
                    string token = StandInServer.Hash(form["origin_id"] + total + DateTime.Now.Ticks).Substring(0, 20);
                    var quote = new Dictionary<string, string>
                    {
                        { "origin_id", form["origin_id"] }, { "price_token", token }, { "total_money", total.ToString("0.00") },
                        { "need_paymoney", total.ToString("0.00") }, { "total_priceoff", "0.00" }, { "freight_money", total.ToString("0.00") },
                        { "distance", km.ToString("0.00", CultureInfo.InvariantCulture) }, { "expires_in", "1200" },
                        { "from_address", form["from_address"] }, { "from_lat", form["from_lat"] }, { "from_lng", form["from_lng"] },
                        { "to_address", form["to_address"] }, { "to_lat", form["to_lat"] }, { "to_lng", form["to_lng"] },
                    };
                    quotes[token] = quote;
                    return Ok(reply, quote.Where(kv => !kv.Key.StartsWith("from_") && !kv.Key.StartsWith("to_")).ToDictionary(kv => kv.Key, kv => kv.Value));
                case "addorder":
                    if (!quotes.TryGetValue(form["price_token"] ?? "", out var q))
                        return Fail(reply, "价格token无效");
                    var order = new Order { Quote = q, Code = "U" + StandInServer.Hash(q["price_token"]).Substring(0, 17), Receiver = form["receiver"], ReceiverPhone = form["receiver_phone"], AddTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                    orders[order.Code] = order;
                    reply["ordercode"] = order.Code;
                    reply["origin_id"] = q["origin_id"];
                    return Ok(reply, null);
                case "cancelorder":
                case "getorderdetail":
                    if (!orders.TryGetValue(form["order_code"] ?? "", out var o))
                        return Fail(reply, "订单不存在");
                    reply["order_code"] = o.Code;
                    reply["origin_id"] = o.Quote["origin_id"];
                    if (action == "cancelorder")
                    {
                        o.State = "-1";
                        return Ok(reply, null);
                    }
                    foreach (var k in new[] { "from_address", "from_lat", "from_lng", "to_address", "to_lat", "to_lng", "distance" })
                        reply[k] = o.Quote[k];
                    reply["order_price"] = o.Quote["total_money"];
                    reply["price_off"] = o.Quote["total_priceoff"];
                    reply["receiver"] = o.Receiver;
                    reply["receiver_phone"] = o.ReceiverPhone;
                    reply["state"] = o.State;
                    reply["add_time"] = o.AddTime;
                    return Ok(reply, null);
                case "binduserapply":
                    Outbox.Write("UU", form["user_mobile"], "UU跑腿绑定验证码：" + BindCode(form["user_mobile"]));
                    reply["return_msg"] = "验证码已发送";
                    return Ok(reply, null);
                case "bindusersubmit":
                    if (form["validate_code"] != BindCode(form["user_mobile"]))
                        return Fail(reply, "验证码错误");
                    reply["openid"] = "UU" + StandInServer.Hash(form["user_mobile"]).Substring(0, 16);
                    return Ok(reply, null);
                case "cancelbind":
                    return string.IsNullOrEmpty(form["openid"]) ? Fail(reply, "openid不能为空") : Ok(reply, null);
            }
            return null;
        }

        /// <summary>The code "sent" to a mobile for binding: six digits derived from the number.</summary>
        public static string BindCode(string mobile)
        {
            return (Convert.ToInt64(StandInServer.Hash(mobile ?? "").Substring(0, 8), 16) % 1000000).ToString("000000");
        }

        private static double Num(string s)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        private static string Ok(Dictionary<string, string> reply, Dictionary<string, string> extra)
        {
            if (extra != null)
                foreach (var kv in extra)
                    reply[kv.Key] = kv.Value;
            return Signed(reply);
        }

        private static string Fail(Dictionary<string, string> reply, string msg)
        {
            reply["return_code"] = "fail";
            reply["return_msg"] = msg;
            return Signed(reply);
        }

        private static string Signed(Dictionary<string, string> reply)
        {
            string text = string.Concat(reply.Where(kv => !string.IsNullOrEmpty(kv.Value)).OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value + "&"));
            reply["sign"] = StandInServer.Hash((text + "key=" + ConfigurationManager.AppSettings["UUAppSecret"]).ToUpper());
            return JsonConvert.SerializeObject(reply);
        }
    }
}
