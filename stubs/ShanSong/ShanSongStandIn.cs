// Stand-in for the ShanSong (闪送) open API v3: calc, save, cancel and info under /openapi/order/v3/.
// The quote follows the sender-receiver distance and the weight; the ISS order number is derived from the order.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ShanSongStandIn
    {
        private class Order
        {
            public string IssOrderNo, Status = "20", StatusTxt = "待抢单";
        }

        private readonly ConcurrentDictionary<string, Order> orders = new ConcurrentDictionary<string, Order>();

        public string Handle(string path, NameValueCollection query, string body)
        {
            switch (path)
            {
                case "/openapi/order/v3/calc":
                case "/openapi/order/v3/save":
                    var request = JObject.Parse(body);
                    var order = (JObject)request["order"];
                    // Only checks that signature and partnerNo are present; the signature value is
                    // never verified here, as the ShanSong service would do.
                    if (string.IsNullOrEmpty((string)request["signature"]) || string.IsNullOrEmpty((string)request["partnerNo"]))
                        return Reply("ER", 1001, "签名错误", null);
                    var sender = order["sender"];
                    var receiver = order["receiverList"]?[0];
                    if (sender == null || receiver == null)
                        return Reply("ER", 1002, "寄件人和收件人不能为空", null);
                    string orderNo = (string)order["orderNo"];
                    if (path.EndsWith("save"))
                    {
                        var saved = orders.GetOrAdd(orderNo, no => new Order { IssOrderNo = "TDH" + DateTime.Now.ToString("yyyyMMdd") + (Convert.ToInt64(StandInServer.Hash(no).Substring(0, 8), 16) % 100000000).ToString("00000000") });
                        return Reply("OK", 0, "", saved.IssOrderNo);
                    }
                    double km = StandInServer.Distance(Num(sender["lat"]), Num(sender["lng"]), Num(receiver["lat"]), Num(receiver["lng"]));
                    int weight = (int?)order["weight"] ?? 0;
                    // The quote is a fixed formula here: 15, plus 2 for each started km beyond 3,
                    // plus 1 for each kg above 5. For example, 4.2 km and 7 kg give 15 + 4 + 2 =
                    // 21.
                    decimal amount = 15 + 2 * (decimal)Math.Ceiling(Math.Max(0, km - 3)) + Math.Max(0, weight - 5);
                    return Reply("OK", 0, "", new { amount, distance = Math.Round(km * 1000), weight, cutAmount = 0, appointTime = (string)order["appointTime"] });
                case "/openapi/order/v3/cancel":
                case "/openapi/order/v3/info":
                    if (!orders.TryGetValue(query["orderno"] ?? "", out Order o) || o.IssOrderNo != query["issorderno"])
                        return Reply("ER", 1003, "订单不存在", null);
                    if (path.EndsWith("info"))
                        return Reply("OK", 0, "", new { orderStatusTxt = o.StatusTxt, courier = "", courierName = "", pickupPassword = o.IssOrderNo.Substring(o.IssOrderNo.Length - 4), orderStatus = o.Status });
                    o.Status = "60";
                    o.StatusTxt = "已取消";
                    return Reply("OK", 0, "", new { isCharge = 0, amount = 0 });
            }
            return null;
        }

        private static double Num(JToken token)
        {
            return double.TryParse((string)token, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
        }

        private static string Reply(string status, int errCode, string errMsg, object data)
        {
            return JsonConvert.SerializeObject(new { status, errCode, errMsg, data });
        }
    }
}
