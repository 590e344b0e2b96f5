/*
 * Drives the worker app's order, scramble, refund, recharge and payment endpoints through the
 * shared site fixture. Tests log in by phone for a token, post JSON bodies (some with a
 * talmelix_version header) and check the Meta error code or message, order detail fields and the
 * settlement balance. Work done by background jobs, such as SMS, push and third-party sync, is
 * checked by polling outbox.log in the worker API's App_Data until a line holding every expected
 * part shows up. Payment notices and buyer confirmations come from PayStandIn helpers and are
 * posted to the web notify pages. Each test acts on its own seeded orders.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Worker order jobs: lists, accept, price, door, service, finish, offline pay, notices, delete, scramble,
    /// refunds, top-ups and scan-code pay (seed.order.json: orders e0000000-...-0000000000NN of worker 张师傅 13700000001,
    /// 王师傅 13700000003, 刘师傅 13700000500, merchant worker 陈师傅 13700000502; each test uses its own orders).
    /// </summary>
    [Collection("site")]
    public class OrderTests
    {
        private const string Success = "0";
        /// <summary>
        /// Code returned when an action is repeated or comes out of order, such as a second
        /// AcceptOrder or StartService before the door visit.
        /// </summary>
        private const string StatusForbidden = "1039";
        /// <summary>
        /// App_Data folder of the worker API under the fixture root; outbox.log is read from it and
        /// it is passed to the PayStandIn calls.
        /// </summary>
        private static readonly string AppData = Path.Combine(SiteFixture.Root, "002_BELVADEXCallerWorkerApi/src/App_Data");
        private readonly SiteFixture site;

        public OrderTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Order(5) gives "e0000000-0000-0000-0000-000000000005", the seeded order id form.
        /// </summary>
        private static string Order(int n) => "e0000000-0000-0000-0000-" + n.ToString("D12");

        private JObject Post(string url, object body, string version = null)
        {
            // JObject.FromObject turns the anonymous object into JSON with its property names as
            // written, so bodies carry exactly the fields each test names.
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            // The version header is sent only when asked for; GetOrderListEx, FinishServiceEx and
            // ConfirmPayoffline are called with it.
            if (version != null)
            {
                request.Headers.Add("talmelix_version", version);
            }
            // Blocks on Result and parses the body whatever the HTTP status, so refusals are read
            // from Meta like successes.
            return JObject.Parse(site.Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Returns the raw body text because the notify pages answer with plain text or XML, not
        /// the JSON envelope.
        /// </summary>
        private string PostForm(string url, HttpContent content) => site.Http.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;

        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        private string Login(string phone)
        {
            // A failed login fails the test here rather than leaving a null token for later calls.
            var reply = Post("api/v2/WorkerInfo/Login", new { UserName = phone, PassWord = "123456" });
            Assert.Equal(Success, Code(reply));
            return (string)reply["Body"]["Token"];
        }

        private JObject Detail(string token, int order) => (JObject)Post("api/v2/Order/GetOrderDetails", new { Token = token, OrderId = Order(order) })["Body"]["OrderDetail"];

        /// <summary>
        /// Balance in the settlement reply, read before and after money moves to compare the
        /// difference.
        /// </summary>
        private decimal Balance(string token) => (decimal)Post("api/v2/WorkerInfo/MySettlemet", new { Token = token })["Body"]["BalanceCredit"];

        /// <summary>Waits for an outbox line (jobs run in the background).</summary>
        private static string OutboxLine(params string[] parts)
        {
            // Tries 50 times, 200 ms apart (about ten seconds), rereading the whole file each time
            // because jobs append in the background.
            for (int i = 0; i < 50; i++)
            {
                // LastOrDefault takes the newest line containing every part; the log grows over
                // the run, so parts such as an order id or phone keep older lines from matching.
                string line = File.ReadAllLines(Path.Combine(AppData, "outbox.log")).LastOrDefault(l => parts.All(l.Contains));
                if (line != null) return line;
                Thread.Sleep(200);
            }
            // Fails the test with the parts that were never found together on one line.
            throw new Xunit.Sdk.XunitException("no outbox line with " + string.Join(", ", parts));
        }

        [Fact]
        public void ListsAndDetailShowTheWorkersOrders()
        {
            string token = Login("13700000001");
            var list = Post("api/v2/Order/GetOrderList", new { Token = token, Type = 1 });
            Assert.Contains(list["Body"]["OrderList"], o => (string)o["OrderCode"] == "SO202404280001");
            Assert.Contains(Post("api/v2/Order/GetOrderList", new { Token = token, Type = 3 })["Body"]["OrderList"], o => (string)o["OrderCode"] == "SO202404280015");
            // Status 20 with paging on holds order 0001 and not order 0010.
            var pending = Post("api/v2/Order/GetOrderListEx", new { Token = token, OrderStatus = 20, IsEnablePaging = "1", PageIndex = 1, PageSize = 50 }, "2.7.0");
            var codes = pending["Body"]["OrderList"].Select(o => (string)o["OrderCode"]).ToList();
            Assert.Contains("SO202404280001", codes);
            Assert.DoesNotContain("SO202404280010", codes);
            var history = Post("api/v2/Order/GetHistoryOrderList", new { Token = token, PageIndex = 1, PageSize = 50 });
            Assert.Contains(history["Body"]["OrderList"], o => (string)o["OrderCode"] == "SO202404280017");

            var detail = Detail(token, 1);
            Assert.Equal("45", (string)detail["Price"]);
            Assert.Equal("90", (string)detail["TotalPrice"]);
            Assert.Equal("1", (string)detail["OrderBtnInfo"]["IsDisplayStartTheDoorBtn"]);
            Assert.Equal("请带上吸尘器", (string)detail["Notes"][0]["Content"]);
            Assert.Equal("SO202404280001", (string)Post("api/v2/Order/GetOrderDetailsEx", new { Token = token, OrderId = Order(1) })["Body"]["OrderDetail"]["OrderCode"]);

            // Each list and detail route must refuse the invalid token; the body carries every
            // field any of them reads.
            foreach (var url in new[] { "GetOrderList", "GetOrderListEx", "GetHistoryOrderList", "GetOrderDetails" })
            {
                Assert.NotEqual(Success, Code(Post("api/v2/Order/" + url, new { Token = "nope", OrderId = Order(1), PageIndex = 1, PageSize = 1 })));
            }
        }

        [Fact]
        public void AssignedOrdersAreAcceptedOnceAndSyncedToTheirPlatform()
        {
            string token = Login("13700000001");
            Assert.Equal(Success, Code(Post("api/v2/Order/AcceptOrder", new { Token = token, OrderId = Order(2) })));
            // A second accept of the same order is refused.
            Assert.Equal(StatusForbidden, Code(Post("api/v2/Order/AcceptOrder", new { Token = token, OrderId = Order(2) })));
            // An accepted order moves to status 18.
            Assert.Equal("18", (string)Detail(token, 2)["OrderStatus"]);

            Assert.Equal(Success, Code(Post("api/v2/Order/AcceptOrderEx", new { Token = token, OrderId = Order(3) })));
            // The sync line carries the order id in upper case; order 3 goes to ThirdPa as
            // worker_receipt_order, order 4 below to Taolife with status 4.
            OutboxLine("ThirdPa", "worker_receipt_order", Order(3).ToUpper(), "workerName=张师傅");
            Assert.Equal(Success, Code(Post("api/v2/Order/AcceptOrderEx", new { Token = token, OrderId = Order(4) })));
            OutboxLine("Taolife", "880000000001", "status=4 server=张师傅");

            // another worker's order is not found for him
            Assert.Equal("1232", Code(Post("api/v2/Order/AcceptOrderEx", new { Token = Login("13700000003"), OrderId = Order(1) })));
        }

        [Fact]
        public void ServiceGoesFromPriceToDoorToServiceToFinish()
        {
            string token = Login("13700000001");
            // One body reused for the service steps that need nothing but token and order.
            object order = new { Token = token, OrderId = Order(5) };
            // Both steps are refused before a price exists: service before the door visit, and the
            // door visit before pricing.
            Assert.Equal(StatusForbidden, Code(Post("api/v2/Order/StartService", order)));
            Assert.Equal("请先报价再上门", (string)Post("api/v2/Order/StartTheDoor", order)["Meta"]["ErrorMsg"]);

            // Setting the price sends an SMS to the customer and updates the quoted price on the
            // third-party platform.
            Assert.Equal(Success, Code(Post("api/v2/Order/ChangePrice", new { Token = token, OrderId = Order(5), NewPrice = 150 })));
            OutboxLine("SMS", "13500000001", "师傅已报价150元");
            OutboxLine("ThirdPa", "update_order_quoted_price", "price=150");

            // The reward id given at the door visit shows later as StartDoorRewardInfo.Id.
            Assert.Equal(Success, Code(Post("api/v2/Order/StartTheDoor", new { Token = token, OrderId = Order(5), RewardId = "2" })));
            Assert.Equal(Success, Code(Post("api/v2/Order/StartService", order)));
            Assert.Equal(Success, Code(Post("api/v2/Order/FinishServiceEx", order, "2.7.0")));
            var detail = Detail(token, 5);
            // After finishing, status is 30, total price is the quoted 150 and a new price is
            // refused.
            Assert.Equal("30", (string)detail["OrderStatus"]);
            Assert.Equal("150", (string)detail["TotalPrice"]);
            Assert.Equal("2", (string)detail["StartDoorRewardInfo"]["Id"]);
            Assert.Equal(StatusForbidden, Code(Post("api/v2/Order/ChangePrice", new { Token = token, OrderId = Order(5), NewPrice = 160 })));
        }

        [Fact]
        public void FinishingIsRefusedBeforeTheServiceTimeAndRepeatsAreHeldOff()
        {
            object early = new { Token = Login("13700000500"), OrderId = Order(6) };
            // Finishing before the service time is refused with 1039, and the immediate repeat is
            // answered 1003 instead.
            Assert.Equal(StatusForbidden, Code(Post("api/v2/Order/FinishServiceEx", early, "2.7.0")));
            Assert.Equal("1003", Code(Post("api/v2/Order/FinishServiceEx", early, "2.7.0")));

            object old = new { Token = Login("13700000003"), OrderId = Order(8) };
            // CompleteOrder succeeds once; the repeat is refused with 1235.
            Assert.Equal(Success, Code(Post("api/v2/Order/CompleteOrder", old)));
            Assert.Equal("1235", Code(Post("api/v2/Order/CompleteOrder", old)));
        }

        [Fact]
        public void OfflinePaymentFinishesTheOrderAndChargesThePlatformShare()
        {
            string token = Login("13700000500");
            decimal before = Balance(token);
            Assert.Equal(Success, Code(Post("api/v2/Order/ConfirmPayoffline", new { Token = token, OrderId = Order(7) }, "2.7.0")));
            var detail = Detail(token, 7);
            // Offline payment finishes the order (status 30) and marks it paid offline.
            Assert.Equal("30", (string)detail["OrderStatus"]);
            Assert.Equal("1", (string)detail["IsPayOffline"]);
            // 200 collected in cash, the worker's share is 80%: the platform's 40 is taken from the balance, the income is 160
            Assert.Equal(before - 40, Balance(token));
            Assert.Equal("160.00", (string)detail["OrderProviderIncome"]);
        }

        [Fact]
        public void ClientIsNotifiedToPayAndThatTheWorkerIsOnTheWay()
        {
            string token = Login("13700000001");
            // NotifyClientPay succeeds without a token, but 1114 is returned when OrderId is
            // missing, and NotifyClientGoneOut needs the token (1062 without it).
            Assert.Equal(Success, Code(Post("api/v2/Order/NotifyClientPay", new { OrderId = Order(9) })));
            // The push goes to the customer's registration with the 120 amount.
            OutboxLine("JPush", "jpush0501", "支付通知", "120元");
            Assert.Equal(Success, Code(Post("api/v2/Order/NotifyClientGoneOut", new { Token = token, OrderId = Order(9) })));
            OutboxLine("JPush", "jpush0501", "工人出门通知");
            // another worker's order
            Assert.Equal("1093", Code(Post("api/v2/Order/NotifyClientGoneOut", new { Token = Login("13700000003"), OrderId = Order(9) })));
            Assert.Equal("1114", Code(Post("api/v2/Order/NotifyClientPay", new { Token = token })));
            Assert.Equal("1062", Code(Post("api/v2/Order/NotifyClientGoneOut", new { OrderId = Order(9) })));
        }

        [Fact]
        public void OnlyCancelledOrdersAreDeletedAndCancellingIsRefused()
        {
            string token = Login("13700000001");
            // Both cancel routes refuse order 1 with 1068, and deleting an order not cancelled is
            // refused.
            Assert.Equal("1068", Code(Post("api/v2/Order/CancelOrderEx", new { Token = token, OrderId = Order(1) })));
            Assert.Equal("1068", Code(Post("api/v2/Order/ConnotService", new { Token = token, OrderId = Order(1) })));
            Assert.Equal(StatusForbidden, Code(Post("api/v2/Order/DeleteOrder", new { Token = token, OrderId = Order(1) })));
            // Deleting without a token is refused with 1146 before the order is looked at.
            Assert.Equal("1146", Code(Post("api/v2/Order/DeleteOrder", new { OrderId = Order(10) })));
            Assert.Equal(Success, Code(Post("api/v2/Order/DeleteOrder", new { Token = token, OrderId = Order(10) })));
            var all = Post("api/v2/Order/GetOrderListEx", new { Token = token });
            // The deleted order no longer appears in the worker's list.
            Assert.DoesNotContain(all["Body"]["OrderList"], o => (string)o["OrderCode"] == "SO202404280010");
        }

        [Fact]
        public void PoolOrdersAreGrabbedByOneWorkerOnly()
        {
            string token = Login("13700000001");
            string other = Login("13700000003");
            var pool = Post("api/v2/Scramble/GetPendingOrders", new { Token = token, PageIndex = 1, PageSize = 10 });
            Assert.Equal(Success, Code(pool));
            var listed = pool["Body"]["Orders"].First(o => (string)o["OrderId"] == Order(11));
            // The pool shows the service address with parts masked by asterisks.
            Assert.Equal("杭州市西湖区文三路*号楼*室", (string)listed["ServiceAddress1"]);
            Assert.Equal("1", (string)listed["RewardInfo"]["Id"]);

            // The first grab succeeds with reward 1, the second worker gets 1098 and the order
            // moves to status 18.
            Assert.Equal(Success, Code(Post("api/v2/Scramble/IWANTYOU", new { Token = token, OrderId = Order(11), RewardId = "1" })));
            Assert.Equal("1098", Code(Post("api/v2/Scramble/IWANTYOU", new { Token = other, OrderId = Order(11) })));
            Assert.Equal("18", (string)Detail(token, 11)["OrderStatus"]);

            // two workers at once under the per-order lock: one gets the order
            var claims = new[] { token, other }.Select(t => Task.Run(() => Code(Post("api/v2/Scramble/IWANTYOU", new { Token = t, OrderId = Order(12) })))).ToArray();
            Assert.Single(claims.Select(c => c.Result), Success);
        }

        [Fact]
        public void MerchantWorkerGrabsOnlyHisMerchantsOrders()
        {
            string token = Login("13700000502");
            var pool = Post("api/v2/Scramble/GetPendingOrders", new { Token = token });
            // The merchant worker sees order 13 in the pool; a worker outside that merchant is
            // refused with 1098.
            Assert.Contains(pool["Body"]["Orders"], o => (string)o["OrderId"] == Order(13));
            Assert.Equal("1098", Code(Post("api/v2/Scramble/IWANTYOU", new { Token = Login("13700000001"), OrderId = Order(13) })));
            Assert.Equal(Success, Code(Post("api/v2/Scramble/IWANTYOU", new { Token = token, OrderId = Order(13) })));
            var mine = Post("api/v2/Order/GetOrderListEx", new { Token = token });
            Assert.Contains(mine["Body"]["OrderList"], o => (string)o["OrderCode"] == "SO202404280013" && (string)o["OrderStatus"] == "18");
        }

        [Fact]
        public void RefundsAreCreatedOnPaidOrdersAndDirectPayRefundsAudited()
        {
            string token = Login("13700000001");
            var reasons = Post("api/v2/Refund/GetRefundReasonEnum", new { });
            // Reason value 3 is the one used for the refunds created below.
            Assert.Contains(reasons["Body"], r => (string)r["Name"] == "客户多付了费用" && (string)r["Value"] == "3");

            object refund = new { Token = token, OrderId = Order(14), Reason = 3, RefundAmount = 50, Remark = "多收了" };
            // One refund per order may be in progress: the repeat gets a message, an amount of 999
            // gets 1057, and order 2 gets 1039.
            Assert.Equal(Success, Code(Post("api/v2/Refund/CreateOrderRefund", refund)));
            Assert.Equal("订单已有退款在处理中", (string)Post("api/v2/Refund/CreateOrderRefund", refund)["Meta"]["ErrorMsg"]);
            Assert.Equal("1057", Code(Post("api/v2/Refund/CreateOrderRefund", new { Token = token, OrderId = Order(15), Reason = 3, RefundAmount = 999, Remark = "x" })));
            Assert.Equal(StatusForbidden, Code(Post("api/v2/Refund/CreateOrderRefund", new { Token = token, OrderId = Order(2), Reason = 3, RefundAmount = 1, Remark = "x" })));

            var pending = Post("api/v2/Refund/RefundAuditList", new { Token = token })["Body"]["List"];
            Assert.Contains(pending, r => (string)r["OrderCode"] == "SO202404280017" && (string)r["Status"] == "审核中");
            // The audit list holds both the pending refund of order 0017 and a type 1 entry with
            // Id 1.
            Assert.Contains(pending, r => (string)r["Type"] == "1" && (string)r["Id"] == "1");

            // Result "1" approves and "0" rejects, shown as 通过 and 不通过 in the history; auditing
            // entry 1 again is refused.
            Assert.Equal(Success, Code(Post("api/v2/Refund/AuditRefund", new { Token = token, Id = 1, Result = "1", Type = "1" })));
            Assert.Equal(StatusForbidden, Code(Post("api/v2/Refund/AuditRefund", new { Token = token, Id = 1, Result = "1", Type = "1" })));
            Assert.Equal(Success, Code(Post("api/v2/Refund/AuditRefund", new { Token = token, Id = 2, Result = "0", Type = "1" })));
            var history = Post("api/v2/Refund/RefundHistoryList", new { Token = token, PageIndex = 1, PageSize = 10 })["Body"]["List"];
            Assert.Contains(history, r => (string)r["Type"] == "1" && (string)r["Id"] == "2" && (string)r["Result"] == "不通过");
            Assert.Contains(history, r => (string)r["OrderCode"] == "SO202404280017" && (string)r["Result"] == "通过");
        }

        [Fact]
        public void EveryOfferedRechargePackageCanBeSigned()
        {
            string token = Login("13700000500");
            // Every package from the recharge list must sign with its own NeedPay and TotalMoney.
            foreach (var item in Post("api/v2/Recharge/GetRechargeList", new { })["Body"]["RechargeList"])
                Assert.Equal(Success, Code(Post("api/v2/Pay/GetAlipaySign", new { Token = token, NeedPay = (string)item["NeedPay"], TotalMoney = (string)item["TotalMoney"] })));
        }

        [Fact]
        public void TopUpsAreCreditedOnceByTheSignedPaymentNotices()
        {
            string token = Login("13700000500");
            decimal before = Balance(token);
            // A NeedPay that differs from TotalMoney is refused with 1132.
            Assert.Equal("1132", Code(Post("api/v2/Pay/GetAlipaySign", new { Token = token, NeedPay = "100", TotalMoney = "90" })));

            var alipay = Post("api/v2/Pay/GetAlipaySign", new { Token = token, NeedPay = "100", TotalMoney = "100" });
            // Takes the digits of out_trade_no from the signed Alipay string to build the matching
            // notice.
            string outTradeNo = Regex.Match((string)alipay["Body"]["AlipaySign"], "out_trade_no=\"(\\d+)\"").Groups[1].Value;
            var form = PayStandIn.AlipayNotifyForm(outTradeNo, "100", "TRADE_SUCCESS", "standinalipaymd5key");
            Assert.Equal("success", PostForm("Web/AlipayNotifyUrl.aspx", new FormUrlEncodedContent(form)));
            // The repeated notice is answered "success" too, yet the balance check at the end
            // shows the 100 credited only once.
            Assert.Equal("success", PostForm("Web/AlipayNotifyUrl.aspx", new FormUrlEncodedContent(form)));
            // A changed signature makes the notify page answer "fail".
            form["sign"] = "forged";
            Assert.Equal("fail", PostForm("Web/AlipayNotifyUrl.aspx", new FormUrlEncodedContent(form)));

            var wxpay = Post("api/v1/Pay/GetWxpaySign", new { Token = token, NeedPay = "50", TotalMoney = "50" });
            // The WeChat Pay sign is 32 characters long, the length of an MD5 hex digest.
            Assert.Equal(32, ((string)wxpay["Body"]["WxpaySign"]["sign"]).Length);
            string notice = PayStandIn.WxpayNotifyXml((string)wxpay["Body"]["WxpaySign"]["prepayid"], AppData, "wx0000000000000000", "1000000000", "standinwxpaykey00000000000000000");
            Assert.Contains("<return_code><![CDATA[SUCCESS]]>", PostForm("Web/WxpayNotifyUrl.aspx", new StringContent(notice, Encoding.UTF8, "text/xml")));
            // Altering the sign element makes the notice answer FAIL.
            Assert.Contains("FAIL", PostForm("Web/WxpayNotifyUrl.aspx", new StringContent(notice.Replace("<sign>", "<sign>X"), Encoding.UTF8, "text/xml")));

            // Only the two signed notices count: 100 from Alipay and 50 from WeChat Pay, so 150 in
            // all.
            Assert.Equal(before + 150, Balance(token));
        }

        [Fact]
        public void ScanCodePayCollectsOnlyWhatTheBuyerConfirmed()
        {
            string token = Login("13700000500");
            object unpaid = new { Token = token, OrderId = Order(18), ScanCode = "130000000000018001" };
            // An unconfirmed code is refused with 1099, the repeat with 1101, and the order stays
            // unpaid.
            Assert.Equal("1099", Code(Post("api/v2/Pay/ScanCodePay", unpaid)));
            Assert.Equal("1101", Code(Post("api/v2/Pay/ScanCodePay", unpaid)));
            Assert.Equal("0", (string)Detail(token, 18)["IsPayOff"]);
            // a new code that the buyer confirmed pays it on the next scan (a new payment record and trade number)
            PayStandIn.ConfirmByBuyer("130000000000018002", AppData);
            Assert.Equal(Success, Code(Post("api/v2/Pay/ScanCodePay", new { Token = token, OrderId = Order(18), ScanCode = "130000000000018002" })));
            Assert.Equal("1", (string)Detail(token, 18)["IsPayOff"]);

            PayStandIn.ConfirmByBuyer("280000000000019001", AppData);
            Assert.Equal(Success, Code(Post("api/v2/Pay/ScanCodePay", new { Token = token, OrderId = Order(19), ScanCode = "280000000000019001" })));
            Assert.Equal("1", (string)Detail(token, 19)["IsPayOff"]);
            // Payment sends the worker an SMS with the 66 amount, and a further scan of a paid
            // order is refused.
            OutboxLine("SMS", "13700000500", "客户已支付", "66元");
            Assert.Equal("订单已支付，不能重复支付", (string)Post("api/v2/Pay/ScanCodePay", new { Token = token, OrderId = Order(19), ScanCode = "280000000000019002" })["Meta"]["ErrorMsg"]);
        }
    }
}
