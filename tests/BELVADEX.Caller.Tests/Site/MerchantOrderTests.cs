/*
 * Tests the merchant app's order endpoints through the site fixture, logged in with a seeded
 * merchant. It covers listing, detail, accepting, pricing, rider assignment, notes, closing,
 * placing orders, rider lists, and token and ownership checks. Tests change the state of their own
 * seeded orders, so a step's expected status depends on the steps before it within the same test.
 * Some endpoints answer in other shapes (Result, Data, List, Status) and are read as they come.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Merchant app, orders (seed.merchantorder.json: merchant 1 = 便民家政 13600000001 with riders 马师傅 700 and 冯师傅 701;
    /// orders f0000000-...-000000000700 to 707, 705 belongs to merchant 401; each test uses its own orders).
    /// </summary>
    [Collection("site")]
    public class MerchantOrderTests
    {
        private const string Success = "0";
        private const string Api = "api/merchant/v1/MerchantOrder/";
        private readonly SiteFixture site;

        public MerchantOrderTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// The prefix ends in nine zeros, so n needs three digits to fill the last group: 700 gives
        /// "f0000000-0000-0000-0000-000000000700".
        /// </summary>
        private static string Order(int n) => "f0000000-0000-0000-0000-000000000" + n;

        private JObject Post(string url, object body) => site.Post(url, body).Reply;

        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        private static string Message(JObject reply) => (string)reply["Meta"]["ErrorMsg"];

        /// <summary>
        /// Defaults to merchant 1's phone.
        /// </summary>
        private string Login(string phone = "13600000001")
        {
            var reply = Post("api/merchant/v1/MerchantInfo/Login", new { LoginName = phone, Password = "123456" });
            Assert.Equal(Success, Code(reply));
            return (string)reply["Body"]["Token"];
        }

        /// <summary>
        /// Detail is GetOrderListAsync narrowed to one OrderId; orderId overrides the number, so a
        /// caller holding a created id passes 0 for order.
        /// </summary>
        private JObject Detail(string token, int order, string orderId = null) => Post(Api + "GetOrderListAsync", new { Token = token, OrderId = orderId ?? Order(order) });

        [Fact]
        public void OrderListsAndDetailShowTheMerchantsOwnOrders()
        {
            string token = Login();
            // OrderStatus 0 lists the merchant's orders: 705 belongs to another merchant and 706
            // is also expected to be absent, though its detail is reachable below.
            var all = Post(Api + "Post", new { Token = token, OrderStatus = 0 })["Body"]["OrderList"];
            Assert.Contains(all, o => (string)o["OrderId"] == Order(704) && (string)o["OrderStatus"] == "50");
            Assert.DoesNotContain(all, o => (string)o["OrderId"] == Order(705) || (string)o["OrderId"] == Order(706));
            // The filter value 10 is expected to give orders whose status reads "1", each showing
            // the accept button.
            var toAccept = Post(Api + "Post", new { Token = token, OrderStatus = 10, IsEnablePaging = "1", PageIndex = 1, PageSize = 50 })["Body"]["OrderList"];
            Assert.All(toAccept, o => Assert.Equal("1", (string)o["OrderStatus"]));
            Assert.Equal("1", (string)toAccept.First()["OrderBtnInfo"]["IsDisplayAcceptOrderBtn"]);
            // a WeChat order with an untreated refund: answer buttons, the ratified refund counted
            var wx = Detail(token, 706)["Body"];
            Assert.Equal("1", (string)wx["IsMerchantWxOrder"]);
            Assert.Equal("1", (string)wx["OrderBtnInfo"]["IsDisplayAgreeRefundBtn"]);
            // RefundMoney is expected at "20.00".
            Assert.Equal("20.00", (string)wx["RefundMoney"]);
            Assert.Equal("冯师傅", (string)wx["Worker"]["Name"]);
            // a paid order shows the merchant's settlement as its income
            Assert.Equal("88.00", (string)Detail(token, 707)["Body"]["OrderProviderIncome"]);
            // legacy list: cancelled orders carry the canceller's code
            var cancelled = Post(Api + "GetOrderListEx", new { token, order_status = "2" })["Result"]["OrderList"];
            Assert.Equal("4", (string)cancelled.Single()["OrderStatus"]);
            Assert.Equal("MO2024060704", (string)cancelled.Single()["OrderCode"]);
        }

        [Fact]
        public void MerchantAcceptsAnOrderSentToHimOnce()
        {
            string token = Login();
            Assert.Equal(Success, Code(Post(Api + "AcceptOrder", new { Token = token, OrderId = Order(700) })));
            var order = Detail(token, 700)["Body"];
            Assert.Equal("3", (string)order["OrderStatus"]);
            Assert.Equal("1", (string)order["OrderBtnInfo"]["IsDisplayAddPriceBtn"]);
            // A second accept fails because the order has left the state in which it can be
            // accepted.
            Assert.Equal("订单当前状态不能接单", Message(Post(Api + "AcceptOrder", new { Token = token, OrderId = Order(700) })));
        }

        [Fact]
        public void MerchantPricesAnOrderAndAssignsHisRider()
        {
            string token = Login();
            const string editPrice = "merchant/workerapi/v1/order/order/edit/price";
            // A non-numeric price is refused with a message before anything else happens.
            Assert.Equal("NewPrice必须为数字", Message(Post(editPrice, new { Token = token, OrderId = Order(701), NewPrice = "abc" })));
            Assert.Equal(Success, Code(Post(editPrice, new { Token = token, OrderId = Order(701), NewPrice = "260" })));
            // The price change sends an SMS to 13500000001 mentioning 260元; it is looked for among
            // the last five lines of the worker API's outbox.log.
            Assert.Contains(File.ReadAllLines(Path.Combine(SiteFixture.Root, "002_BELVADEXCallerWorkerApi/src/App_Data/outbox.log")).Reverse().Take(5),
                line => line.Contains("SMS\t13500000001") && line.Contains("260元"));
            Assert.Equal("1", (string)Detail(token, 701)["Body"]["OrderBtnInfo"]["IsDisplayAssignWorkerBtn"]);
            var riders = Post(Api + "PostServiceTypeWorkers", new { Token = token, ServiceTypeId = 3, IsEnablePaging = "1", PageIndex = 1, PageSize = 20 })["Body"]["Workers"];
            Assert.Contains(riders, w => (string)w["WorkerId"] == "700");
            Assert.Contains(riders, w => (string)w["WorkerId"] == "701");
            // a rider of another merchant is not found; then the own rider takes the order, once
            Assert.Equal("师傅不存在", Message(Post(Api + "MerchantAssignWorker", new { Token = token, OrderId = Order(701), WorkerId = 401 })));
            Assert.Equal(Success, Code(Post(Api + "MerchantAssignWorker", new { Token = token, OrderId = Order(701), WorkerId = 700 })));
            var order = Detail(token, 701)["Body"];
            // After assignment the status is 18 and the total is the 260 set above.
            Assert.Equal("18", (string)order["OrderStatus"]);
            Assert.Equal("260", (string)order["TotalPrice"]);
            Assert.Equal("马师傅", (string)order["Worker"]["Name"]);
            Assert.Equal("订单已经被指派", Message(Post(Api + "MerchantAssignWorker", new { Token = token, OrderId = Order(701), WorkerId = 701 })));
        }

        [Fact]
        public void MerchantReassignsAnOrderAndMakesNotes()
        {
            string token = Login();
            // Only rider 701 is offered as a candidate for order 702.
            var candidates = Post(Api + "PostAsync", new { Token = token, OrderId = Order(702), ServiceTypeId = 3, IsEnablePaging = "0" })["Body"]["Workers"];
            Assert.Equal("701", (string)candidates.Single()["WorkerId"]);
            Assert.Equal(Success, Code(Post(Api + "ReAssignWorker", new { Token = token, OrderId = Order(702), WorkerId = 701 })));
            // Reassigning to the rider already on the order is refused.
            Assert.Equal("订单已经指派给该骑士", Message(Post(Api + "ReAssignWorker", new { Token = token, OrderId = Order(702), WorkerId = 701 })));
            // Notes are made with PUT, which the Post helper cannot send, so the request is built
            // by hand.
            var request = new HttpRequestMessage(HttpMethod.Put, "merchant/workerapi/v1/order/notes/make")
            {
                Content = new StringContent(JObject.FromObject(new { Token = token, OrderId = Order(702), NoteContent = "带上梯子" }).ToString(), Encoding.UTF8, "application/json")
            };
            Assert.Equal(Success, Code(JObject.Parse(site.Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result)));
            var order = Detail(token, 702)["Body"];
            Assert.Equal("冯师傅", (string)order["Worker"]["Name"]);
            // The new note is listed before the note the order already had.
            Assert.Equal(new[] { "带上梯子", "客户下午在家" }, order["Notes"].Select(x => (string)x).ToArray());
        }

        [Fact]
        public void MerchantClosesOnlyFinishedOrdersAndCannotCancel()
        {
            string token = Login();
            // A paid order that has not ended cannot be closed; a closed order then drops out of
            // the full list.
            Assert.Equal("只能删除已超时或已结束的订单", Message(Post(Api + "PostCloseOrder", new { Token = token, OrderId = Order(707) })));
            Assert.Equal(Success, Code(Post(Api + "PostCloseOrder", new { Token = token, OrderId = Order(703) })));
            Assert.DoesNotContain(Post(Api + "Post", new { Token = token, OrderStatus = 0 })["Body"]["OrderList"], o => (string)o["OrderId"] == Order(703));
            // The merchant may not cancel; 1102 is expected.
            Assert.Equal("1102", Code(Post(Api + "MerchantCancelOrder", new { Token = token, OrderId = Order(707) })));
        }

        [Fact]
        public void MerchantPlacesAnOrderForHisOwnService()
        {
            string token = Login();
            var created = Post(Api + "PostCreateOrder", new
            {
                Token = token, MerchantId = "1", CityId = "3301", Contact = "吴先生", PhoneNumber = "13500000777", ServiceAddress1_OneTime = "文一路",
                ServiceOrderDetails = new[] { new { MerchantWorkerServiceItemId = "2" } }
            });
            // PostCreateOrder answers with Status, Data and Meta.ErrorMessages; a low-balance
            // warning comes along even on success (200).
            Assert.Equal(200, (int)created["Status"]);
            Assert.Contains("您的账户余额已低于50元，请及时充值", created["Meta"]["ErrorMessages"].Select(x => (string)x));
            var order = Detail(token, 0, (string)created["Data"]["OrderId"])["Body"];
            Assert.Equal((string)created["Data"]["OrderNO"], (string)order["OrderCode"]);
            // The order placed by the merchant is expected to be at status 3 already.
            Assert.Equal("3", (string)order["OrderStatus"]);
            // another merchant's id in the body places no order; the balance checked is the token's merchant's
            var foreign = Post(Api + "PostCreateOrder", new { Token = token, MerchantId = "401", CityId = "3301", ServiceOrderDetails = new[] { new { MerchantWorkerServiceItemId = "2" } } });
            Assert.Equal(500, (int)foreign["Status"]);
            Assert.Contains("您的账户余额已低于50元，请及时充值", foreign["Meta"]["ErrorMessages"].Select(x => (string)x));
        }

        [Fact]
        public void RiderListsForDispatchAndTheOtherAssignments()
        {
            string token = Login();
            var workers = Post(Api + "MerchantGetWorkerList", new { Token = token, serviceTypeId = 3 })["Data"]["Workers"];
            // Sorted before comparing, so the reply's order does not matter.
            Assert.Equal(new[] { "700", "701" }, workers.Select(w => (string)w["WorkerId"]).OrderBy(x => x).ToArray());
            Assert.Equal("非法token", Message(Post(Api + "MerchantGetWorkerList", new { Token = "nope", serviceTypeId = 3 })));
            // GetDispatchWorkerList is a GET with the token in a header and the order id in the
            // query, and answers with a top-level List.
            var request = new HttpRequestMessage(HttpMethod.Get, Api + "GetDispatchWorkerList?orderId=" + Order(709));
            request.Headers.Add("Token", token);
            var dispatch = JObject.Parse(site.Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
            Assert.Equal(new[] { "马师傅", "冯师傅" }, dispatch["List"].Select(w => (string)w["WorkerName"]).OrderByDescending(x => x).ToArray());
            // the rider is assigned through the token's merchant, once
            Assert.Equal(Success, Code(Post(Api + "AssignWorkerToServiceOrder", new { Token = token, WorkerId = 701, ServiceOrderId = Order(709) })));
            Assert.Equal("冯师傅", (string)Detail(token, 709)["Body"]["Worker"]["Name"]);
            // Once assigned, the order's status no longer allows another dispatch.
            Assert.Equal("订单当前状态不能派单", Message(Post(Api + "AssignWorkerToServiceOrder", new { Token = token, WorkerId = 700, ServiceOrderId = Order(709) })));
            // the merchant found by its head-office number gets its rider on its order, through its own token only
            Assert.Equal("对不起没有找到有关商户。", Message(Post(Api + "PostAssignOrderToMerchant", new { Token = token, id = 123, workerId = 710, orderId = Order(708) })));
            Assert.Equal("对不起没有找到有关商户。", Message(Post(Api + "PostAssignOrderToMerchant", new { Token = token, id = 97000001, workerId = 710, orderId = Order(708) })));
            Assert.Equal(Success, Code(Post(Api + "PostAssignOrderToMerchant", new { Token = Login("13600000710"), id = 97000001, workerId = 710, orderId = Order(708) })));
            Assert.Equal("卫师傅", (string)Detail(Login("13600000710"), 708)["Body"]["Worker"]["Name"]);
        }

        [Fact]
        public void TokenAndOwnershipAreCheckedFirst()
        {
            string token = Login();
            Assert.Equal("非法token", Message(Post(Api + "Post", new { Token = "nope", OrderStatus = 0 })));
            Assert.Equal("非法token", Message(Post(Api + "AcceptOrder", new { Token = "nope", OrderId = Order(705) })));
            // GetOrderListEx with a bad token, and ReAssignWorker with no token at all, are
            // expected to fail.
            Assert.NotEqual(Success, Code(Post(Api + "GetOrderListEx", new { token = "nope" })));
            Assert.NotEqual(Success, Code(Post(Api + "ReAssignWorker", new { OrderId = Order(702), WorkerId = 701 })));
            // merchant 401's order is not found by merchant 1, whatever the action
            Assert.Equal("订单不存在", Message(Detail(token, 705)));
            Assert.Equal("订单不存在", Message(Post(Api + "AcceptOrder", new { Token = token, OrderId = Order(705) })));
            // The owning merchant 401 can accept the same order that merchant 1 could not find.
            Assert.Equal(Success, Code(Post(Api + "AcceptOrder", new { Token = Login("13600000401"), OrderId = Order(705) })));
        }
    }
}
