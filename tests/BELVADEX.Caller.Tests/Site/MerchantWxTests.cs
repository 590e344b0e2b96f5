/*
 * Exercises the merchant app's WeChat shop endpoints through the shared site fixture: order lists
 * for the shop and its staff, settlement statistics, refund commands by order number and by order
 * id, and account checks. Each test logs in through the merchant or worker login route to get a
 * token, then posts anonymous-object bodies under the MerchantWx route. It checks the Meta error
 * code or message and fields of the Body. GetOrderListV3 is read with GET through ListV3, and each
 * call there passes a page size of its own.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// WeChat shop orders of the merchant app (seed.merchantwx.json: shop merchant 微读门店 13600000800 = user/merchant 800,
    /// its staff 赵骑士 13700000801 = user/worker 801, orders a8000000-...-000000000801..808, settlements in May 2024;
    /// each test uses its own orders).
    /// </summary>
    [Collection("site")]
    public class MerchantWxTests
    {
        /// <summary>
        /// Meta.ErrorCode value that marks a successful reply; every other code or message checked
        /// below is a refusal.
        /// </summary>
        private const string Success = "0";
        private const string Wx = "api/merchant/v1/MerchantWx/";
        /// <summary>
        /// Bounds of the month whose seeded settlements the statistics tests sum up.
        /// </summary>
        private const string May = "2024-05-01", MayEnd = "2024-05-31";
        private readonly SiteFixture site;

        public MerchantWxTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Pads the number to twelve digits, so Order(806) gives
        /// "a8000000-0000-0000-0000-000000000806", the seeded order id form.
        /// </summary>
        private static string Order(int n) => "a8000000-0000-0000-0000-" + n.ToString("D12");

        /// <summary>
        /// Keeps only the parsed reply of site.Post; the repeated AgreeRefund call uses site.Post
        /// directly because it also needs the HTTP status.
        /// </summary>
        private JObject Post(string action, object body) => site.Post(Wx + action, body).Reply;

        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        private static string Message(JObject reply) => (string)reply["Meta"]["ErrorMsg"];

        /// <summary>
        /// Logs the shop merchant in anew on each call, so every test holds its own token.
        /// </summary>
        private string MerchantToken() => (string)site.Post("api/merchant/v1/MerchantInfo/Login", new { LoginName = "13600000800", Password = "123456", DeviceId = "d800" }).Reply["Body"]["Token"];

        /// <summary>
        /// The worker login uses another route and other field names (UserName, PassWord) than the
        /// merchant login.
        /// </summary>
        private string WorkerToken(string phone) => (string)site.Post("api/v2/WorkerInfo/Login", new { UserName = phone, PassWord = "123456" }).Reply["Body"]["Token"];

        /// <summary>GET GetOrderListV3 (cached 10 s per page size, so each call site uses its own size).</summary>
        private JArray ListV3(string token, int status, int pageSize)
        {
            // Blocks on Result for the GET and always asks for the first page with paging on.
            var reply = JObject.Parse(site.Http.GetAsync($"{Wx}GetOrderListV3?Token={token}&OrderStatus={status}&IsEnablePaging=1&PageIndex=1&PageSize={pageSize}").Result.Content.ReadAsStringAsync().Result);
            // A failed list fails the test here, so the invalid-status check parses its own reply
            // instead of using this helper.
            Assert.Equal(Success, Code(reply));
            return (JArray)reply["Body"]["OrderList"];
        }

        /// <summary>
        /// Returns null when the order is not in the list, which the tests use to assert that an
        /// order is absent.
        /// </summary>
        private static JToken Row(JArray list, int order) => list.FirstOrDefault(x => (string)x["OrderId"] == Order(order));

        [Fact]
        public void ShopOrderListsForMerchantAndStaff()
        {
            string token = MerchantToken();
            var list = Post("GetWxOrderListEx", new { token, ServiceTypeId = 3 })["Body"];
            // Order 806 appears twice: once as the order and once as the refund row added for it.
            Assert.Equal(new[] { Order(808), Order(806), Order(806) }, list["list"].Select(x => (string)x["id"]));
            // the pending phone top-up refund of order 806 is counted and added as a refund row
            Assert.Equal(1, (int)list["refund"]["partnumber"]);
            Assert.Equal(5m, (decimal)list["refund"]["partamount"]);
            // Skip(1) drops order 808 and compares the two 806 rows: the order row has status 10
            // and a service type name, the refund row status 70 and no name.
            Assert.Equal(new[] { "10", "70" }, list["list"].Skip(1).Select(x => (string)x["status"]));
            Assert.Equal(new[] { "家电维修", null }, list["list"].Skip(1).Select(x => (string)x["service_type_name"]));
            // staff see only the orders assigned to them
            var staff = Post("GetWxOrderListEx", new { token = WorkerToken("13700000801") })["Body"];
            Assert.Equal(new[] { Order(806), Order(806) }, staff["list"].Select(x => (string)x["id"]));
            // V3: 20 待确定 and 10 退款 (orders with an approved refund)
            var pending = ListV3(token, 20, 31);
            Assert.NotNull(Row(pending, 806));
            Assert.Null(Row(pending, 808));
            Assert.Equal("10.00", (string)Row(ListV3(token, 10, 32), 808)["RefundInfo"][0]["Money"]);
            // A non-numeric OrderStatus must be refused with code 1046.
            var bad = JObject.Parse(site.Http.GetAsync($"{Wx}GetOrderListV3?Token={token}&OrderStatus=x").Result.Content.ReadAsStringAsync().Result);
            Assert.Equal("1046", Code(bad));
        }

        [Fact]
        public void SettlementStatisticsOfTheShop()
        {
            string token = MerchantToken();
            var statistics = Post("MerchantOrderStatistics", new { token, start_date = May, end_date = MayEnd })["Body"];
            // Joins count and income of both order kinds into one string so one assertion shows
            // all four: one order at 60.00 under ZjOrder and one at 80.00 under WxOrder.
            Assert.Equal("1 60.00 1 80.00", $"{statistics["ZjOrder"]["OrderCount"]} {statistics["ZjOrder"]["OrderIncome"]} {statistics["WxOrder"]["OrderCount"]} {statistics["WxOrder"]["OrderIncome"]}");
            var wxList = Post("MerchantOrderStatisticsList", new { token, start_date = May, end_date = MayEnd, order_type = 1, s = 1 })["Body"];
            // The order count (1) and the list row count (2) are reported apart and differ here.
            Assert.Equal("1 80.00 2", $"{wxList["OrderCount"]} {wxList["OrderIncome"]} {wxList["ListCount"]}");
            Assert.Equal("1", (string)wxList["Orders"].Single()["IsMinus"]);
            // MerchantOrderType 0 with paging returns the single 60.00 order, 807.
            var byDate = Post("OrderStatisticsListByDate", new { Token = token, MerchantOrderType = 0, StartDate = May, EndDate = MayEnd, IsEnablePaging = "1", PageSize = 5 })["Body"];
            Assert.Equal("1 60.00 1", $"{byDate["OrderCount"]} {byDate["OrderIncome"]} {byDate["ListCount"]}");
            Assert.Equal(Order(807), (string)byDate["Orders"].Single()["OrderId"]);
            // the seven-day views: the seeded settlements are older
            Assert.Equal("0", (string)Post("OrderStatistics", new { Token = token })["Body"]["WxOrder"]["OrderCount"]);
            var week = Post("OrderStatisticsList", new { Token = token })["Body"];
            Assert.Equal(7, week["ZjOrder"]["List"].Count());
            // The first day of the seven-day list is today, formatted as month and day; this
            // relies on the server clock matching the test machine's.
            Assert.Equal(DateTime.Now.ToString("MM月dd日"), (string)week["WxOrder"]["List"][0]["DateTimeOrder"]);
        }

        [Fact]
        public void RefundCommandsByOrderNumber()
        {
            string token = MerchantToken();
            // The first rejection of this order number succeeds; the repeat finds no pending
            // refund left to reject.
            Assert.Equal(Success, Code(Post("RejectRefund", new { token, order_no = "WX2024050804", reason = "已上门服务" })));
            Assert.Equal("退款单不存在", Message(Post("RejectRefund", new { token, order_no = "WX2024050804" })));
            // An unknown order number is refused before any refund lookup.
            Assert.Equal("订单不存在", Message(Post("RejectRefund", new { token, order_no = "WX-none" })));
            Assert.Equal(Success, Code(Post("AgreeRefund", new { token, order_no = "WX2024050805" })));
            // one agreement per order and day: the second one is refused by the exception filter with the message
            var again = site.Post(Wx + "AgreeRefund", new { token, order_no = "WX2024050805" });
            // The exception filter answers the repeat with HTTP 500 while still carrying the
            // message in the reply envelope.
            Assert.Equal(500, again.Status);
            Assert.Equal("退款接口1天对1个单1个人只能访问1次", Message(again.Reply));
            // the refund job pays the WeChat payment back through the WeChat stand-in
            string paid = null;
            // Polls up to 50 times, 200 ms apart (about ten seconds), until WxPayAmount of order
            // 805 reads "0"; each pass uses page size 100+i so it never gets an earlier cached
            // list.
            for (int i = 0; i < 50 && paid != "0"; i++, Thread.Sleep(200))
            {
                paid = (string)Row(ListV3(token, 10, 100 + i), 805)["WxPayAmount"];
            }
            Assert.Equal("0", paid);
        }

        [Fact]
        public void RefundsByOrderIdRejectAgreeAndMerchantStarted()
        {
            string token = MerchantToken();
            // The first call for order 803 succeeds; the repeat is refused with 1124.
            Assert.Equal(Success, Code(Post("Post", new { Token = token, OrderId = Order(803) })));
            Assert.Equal("1124", Code(Post("Post", new { Token = token, OrderId = Order(803) })));
            // a paid order waiting for service: at most the requested amount, a part of it is allowed
            Assert.Equal("RefundAmount参数不正确", Message(Post("AgreeRefundByOrderId", new { Token = token, OrderId = Order(801), RefundAmount = -20 })));
            Assert.Equal("退款金额不能大于可退款金额", Message(Post("AgreeRefundByOrderId", new { Token = token, OrderId = Order(801), RefundAmount = 40 })));
            // 40 is refused and 20 accepted, so a part refund below the refundable amount goes
            // through.
            Assert.Equal(Success, Code(Post("AgreeRefundByOrderId", new { Token = token, OrderId = Order(801), RefundAmount = 20 })));
            // The status-10 list then shows the part refund of 20.00 for order 801.
            Assert.Equal("20.00", (string)Row(ListV3(token, 10, 33), 801)["RefundInfo"][0]["Money"]);
            // an order in service: the merchant refunds at most the WeChat payment and the order is cancelled
            Assert.Equal("退款金额不正确", Message(Post("AgreeRefundByOrderId", new { Token = token, OrderId = Order(802), RefundAmount = 500 })));
            Assert.Equal(Success, Code(Post("AgreeRefundByOrderId", new { Token = token, OrderId = Order(802), RefundAmount = 50 })));
            // A second refund on the same order is refused with 1133.
            Assert.Equal("1133", Code(Post("AgreeRefundByOrderId", new { Token = token, OrderId = Order(802), RefundAmount = 50 })));
            // Once refunded, order 802 is gone from the status-0 list.
            Assert.Null(Row(ListV3(token, 0, 34), 802));
            // Order 808 is past finished service, so even a small refund is refused with this
            // message.
            Assert.Equal("完成服务之前的订单才能退款", Message(Post("AgreeRefundByOrderId", new { Token = token, OrderId = Order(808), RefundAmount = 5 })));
        }

        [Fact]
        public void ShopActionsCheckTheAccount()
        {
            // This worker token is used for the accounts that belong to no merchant.
            string worker = WorkerToken("13700000001");
            // An empty body has no token at all and is refused before any lookup.
            Assert.Equal("Token为空", Message(Post("GetWxOrderListEx", new { })));
            Assert.Equal("非法token", Message(Post("MerchantOrderStatistics", new { token = "nope" })));
            // a worker who belongs to no merchant
            Assert.Equal("商户不存在", Message(Post("GetWxOrderListEx", new { token = worker })));
            Assert.Equal("商户不存在", Message(Post("RejectRefund", new { token = worker, order_no = "WX2024050801" })));
            // The statistics route reports the same missing merchant with another message than the
            // list and refund routes.
            Assert.Equal("微信商户信息已删除", Message(Post("OrderStatistics", new { Token = worker })));
            // A non-date StartDate is named in the message, which ends with a full-width
            // semicolon.
            Assert.Equal("StartDate参数不正确；", Message(Post("OrderStatisticsListByDate", new { Token = MerchantToken(), MerchantOrderType = 0, StartDate = "x", EndDate = MayEnd })));
        }
    }
}
