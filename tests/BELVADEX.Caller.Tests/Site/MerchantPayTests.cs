/*
 * Drives the merchant payment and settlement endpoints of the running site through the shared
 * SiteFixture and checks the JSON replies against the seeded merchant-900 data. Every request goes
 * through Post, which returns the parsed reply, and most results are read through Code, except the
 * multipart worker upload and the payment notices, which use the fixture's raw HttpClient. Login
 * must run first in each test because every merchant call carries the token it returns. Tests in
 * the "site" collection share one fixture, and nothing here undoes a change: worker 902 stays
 * deleted and pool order 900 stays grabbed.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Merchant settlements, workers, service levels, recharge orders and grabbing pool orders (seed.merchantpay.json:
    /// merchant 速达家电 13600000900 = user 900 / merchant 900 in Beijing with settlements 900-907, workers 900-902 and
    /// pool orders e0000000-...-000000000900/901/902; merchant 13600000901 has stopped taking orders; password 123456).
    /// </summary>
    [Collection("site")]
    public class MerchantPayTests
    {
        /// <summary>
        /// Replies report success as ErrorCode "0" inside Meta. All codes are compared as strings,
        /// so "0" and 0 are not interchangeable here.
        /// </summary>
        private const string Success = "0";
        /// <summary>
        /// Route prefixes are joined by plain concatenation, so each keeps its trailing slash and
        /// the action name follows it directly.
        /// </summary>
        private const string Merchant = "api/merchant/v1/Merchant/";
        private const string Scramble = "api/merchant/v1/MerchantScramble/";
        /// <summary>
        /// Folder under the site root that is passed to PayStandIn.WxpayNotifyXml when the WeChat
        /// Pay notice is built.
        /// </summary>
        private static readonly string AppData = Path.Combine(SiteFixture.Root, "002_BELVADEXCallerWorkerApi/src/App_Data");
        private readonly SiteFixture site;

        public MerchantPayTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// Sends the body through the fixture and keeps only the parsed reply, so any HTTP status
        /// detail is dropped.
        /// </summary>
        private JObject Post(string url, object body) => site.Post(url, body).Reply;

        /// <summary>
        /// A reply without Meta makes the second indexer run on null and throw, which fails the
        /// test rather than yielding null.
        /// </summary>
        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        /// <summary>
        /// Builds the fixed pool-order GUID text by padding the number to twelve digits, for
        /// example 900 becomes "e0000000-0000-0000-0000-000000000900".
        /// </summary>
        private static string Order(int n) => "e0000000-0000-0000-0000-" + n.ToString("D12");

        /// <summary>
        /// Asserts that login succeeded before reading Body.Token, so a bad seed fails here and not
        /// later as a null token.
        /// </summary>
        private string Login(string phone)
        {
            var reply = Post("api/merchant/v1/MerchantInfo/Login", new { LoginName = phone, Password = "123456" });
            Assert.Equal(Success, Code(reply));
            return (string)reply["Body"]["Token"];
        }

        /// <summary>
        /// Picks the first SettlementDetail row whose Title matches and returns its Content. If no
        /// row matches, First throws and the test fails.
        /// </summary>
        private static string Row(JObject detail, string title) => (string)detail["Body"]["SettlementDetail"].First(r => (string)r["Title"] == title)["Content"];

        /// <summary>
        /// Paging check: eight settlements are seeded, but only six are listed (906 is unsettled,
        /// 907 belongs to another merchant). Page 1 of size 4 is 905 to 902, and page 2 holds the
        /// remaining 901 and 900.
        /// </summary>
        [Fact]
        public void SettlementRecordsAreListedNewestFirstWithTheirDetails()
        {
            string token = Login("13600000900");
            var first = Post(Merchant + "MySettlemetListEx", new { Token = token, PageIndex = 1, PageSize = 4 })["Body"]["List"];
            Assert.Equal(new[] { "905", "904", "903", "902" }, first.Select(r => (string)r["Id"]));
            Assert.Equal("商户奖励(查看详情)", (string)first[0]["SettlementType"]);
            Assert.Equal("冻结中", (string)first[0]["StatusNote"]);
            Assert.Equal("提现中", (string)first[3]["StatusNote"]);
            // The same page is requested with string page numbers, which must be accepted like the
            // integers above.
            var second = Post(Merchant + "MySettlemetListEx", new { Token = token, PageIndex = "2", PageSize = "4" })["Body"]["List"];
            Assert.Equal(new[] { "901", "900" }, second.Select(r => (string)r["Id"]));
            Assert.Equal("线下交易", (string)second[0]["StatusNote"]);

            // an offline order settlement with a refund; a withdrawal
            var offline = Post(Merchant + "MySettlemetDetail", new { Token = token, SettlementId = "901" });
            // The offline settlement carries its worker code, service address and a 20.00 refund,
            // each read by its Chinese row title.
            Assert.Equal("线下交易", (string)offline["Body"]["StatusNote"]);
            Assert.Equal("W900", Row(offline, "工人ID"));
            Assert.Equal("北京市东城区东长安街7号楼", Row(offline, "服务地址"));
            Assert.Equal("20.00", Row(offline, "退款金额"));
            Assert.Equal("已退款", Row(offline, "退款状态"));
            var online = Post(Merchant + "MySettlemetDetail", new { Token = token, SettlementId = "900" });
            Assert.Equal("0.60", Row(online, "手续费"));
            // An online settlement has an empty StatusNote, not a missing one. A missing field
            // would cast to null and fail this comparison.
            Assert.Equal("", (string)online["Body"]["StatusNote"]);
            var withdrawal = Post(Merchant + "MySettlemetDetail", new { Token = token, SettlementId = "902" });
            // Withdrawals are listed with a negative amount, and their detail names the payout
            // channel.
            Assert.Equal("-100.00", (string)withdrawal["Body"]["SettlementAmount"]);
            Assert.Equal("支付宝", Row(withdrawal, "提现渠道"));

            // the other detail view: order income split by the order settlement; a manual deduction with its reason
            var income = Post(Merchant + "MerchantSettlementDetail", new { Token = token, Id = 903 })["Body"];
            // The income split of settlement 903 is a 100.00 order total with a 20.00 percentage
            // amount.
            Assert.Equal("100.00", (string)income["TotalPrice"]);
            Assert.Equal("20.00", (string)income["PercentageAmount"]);
            Assert.Equal("在线交易", (string)income["PaymentMode"]);
            // Settlement 904 is a deduction, and its reason comes back in
            // RewardOrPunishmentReason.
            Assert.Equal("超时上门扣款", (string)Post(Merchant + "MerchantSettlementDetail", new { Token = token, Id = 904 })["Body"]["RewardOrPunishmentReason"]);
            // The second detail endpoint reports the same withdrawal status as the list does for
            // 902.
            Assert.Equal("提现中", (string)Post(Merchant + "MerchantSettlementDetail", new { Token = token, Id = 902 })["Body"]["StatusNote"]);
        }

        [Fact]
        public void SettlementRequestsNeedTheirFieldsAndOnlyOwnRecordsAreShown()
        {
            string token = Login("13600000900");
            // Leaving out PageSize is refused with 1121 instead of falling back to a default size.
            Assert.Equal("1121", Code(Post(Merchant + "MySettlemetListEx", new { Token = token, PageIndex = 1 })));
            // A page past the end, here 9 × 4 = 36 rows in, gives an empty list and not an error.
            Assert.Empty(Post(Merchant + "MySettlemetListEx", new { Token = token, PageIndex = 9, PageSize = 4 })["Body"]["List"]);
            // 906 is not settled yet and 907 belongs to another merchant
            Assert.DoesNotContain(Post(Merchant + "MySettlemetListEx", new { Token = token, PageIndex = 1, PageSize = 20 })["Body"]["List"], r => (string)r["Id"] == "906" || (string)r["Id"] == "907");
            // A foreign settlement and a non-numeric id get the same code, so the reply does not
            // reveal whether the other merchant's record exists.
            Assert.Equal("1172", Code(Post(Merchant + "MySettlemetDetail", new { Token = token, SettlementId = "907" })));
            Assert.Equal("1172", Code(Post(Merchant + "MySettlemetDetail", new { Token = token, SettlementId = "abc" })));
            // MerchantSettlementDetail uses its own codes: 1114 for both a missing and a foreign
            // id, and 1156 when there is no token.
            Assert.Equal("1114", Code(Post(Merchant + "MerchantSettlementDetail", new { Token = token, Id = 99999 })));
            Assert.Equal("1114", Code(Post(Merchant + "MerchantSettlementDetail", new { Token = token, Id = 907 })));
            Assert.Equal("1156", Code(Post(Merchant + "MerchantSettlementDetail", new { Id = 903 })));
        }

        [Fact]
        public void MerchantListsShowsAndRemovesItsWorkers()
        {
            string token = Login("13600000900");
            var workers = Post(Merchant + "MyWorkerList", new { Token = token, PageIndex = 1, PageSize = 10 })["Body"]["List"];
            var qian = workers.First(w => (string)w["Id"] == "900");
            // Worker 900 accepts orders and worker 901 does not. Both flags are compared as the
            // strings "1" and "0".
            Assert.Equal("1", (string)qian["AcceptOrder"]);
            Assert.Equal("1", (string)qian["Sex"]);
            Assert.Equal("北京市东城区", (string)qian["ServiceCity"]);
            Assert.Equal("0", (string)workers.First(w => (string)w["Id"] == "901")["AcceptOrder"]);

            var detail = Post(Merchant + "MyWorkerInfo", new { Token = token, WorkerCode = "W900" })["Body"];
            Assert.Equal("钱师傅", (string)detail["UserName"]);
            Assert.Equal("速达家电", (string)detail["CompanyName"]);
            // The score is read as a double, so 4.5 must be sent as a number or a numeric string.
            Assert.Equal(4.5, (double)detail["Score"]);
            Assert.Equal("手脚麻利", (string)detail["Tags"][0]["Name"]);
            Assert.Equal("保洁师", (string)detail["ServiceTypes"][0]["Name"]);
            // a worker of another merchant is not found
            var other = Post(Merchant + "MyWorkerInfo", new { Token = token, WorkerCode = "W401" });
            // Looking up another merchant's worker still reports success, but the body has no Id.
            // Callers must check Body.Id, not only the code.
            Assert.Equal(Success, Code(other));
            Assert.Null((string)other["Body"]["Id"]);

            // A non-numeric WorkerId gets 1121, while an unknown or foreign worker gets 1192.
            Assert.Equal("1121", Code(Post(Merchant + "DeleteMerchantWorker", new { Token = token, WorkerId = "x" })));
            Assert.Equal("1192", Code(Post(Merchant + "DeleteMerchantWorker", new { Token = token, WorkerId = 401 })));
            // Deleting worker 902 works once. The repeat gets 1192 like an unknown worker, so
            // deletion cannot be repeated.
            Assert.Equal(Success, Code(Post(Merchant + "DeleteMerchantWorker", new { Token = token, WorkerId = 902 })));
            Assert.Equal("1192", Code(Post(Merchant + "DeleteMerchantWorker", new { Token = token, WorkerId = 902 })));
            Assert.DoesNotContain(Post(Merchant + "MyWorkerList", new { Token = token, PageIndex = 1, PageSize = 10 })["Body"]["List"], w => (string)w["Id"] == "902");
            // After removal the worker can no longer log in to the worker app.
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/Login", new { UserName = "13700000902", PassWord = "123456" })));
        }

        [Fact]
        public void MerchantAddsAWorkerForTheAudit()
        {
            // A new 11-digit number is drawn each run, because adding the same data a second time
            // is refused with 1203 at the later call.
            string phone = "137" + new System.Random().Next(10000000, 99999999);
            // ServiceTypeIds is itself a JSON array written as a string inside this JSON text, and
            // it is sent as that string.
            string json = new JObject
            {
                ["Token"] = Login("13600000900"),
                ["PhoneNumber"] = phone,
                ["WorkerName"] = "新师傅",
                ["ServiceTypeIds"] = "[\"1\"]",
                ["YearOfWorker"] = "3",
                ["IdCardNumber"] = "110101199001011237",
                ["ServicePrice"] = "50"
            }.ToString();
            // Builds the multipart upload by hand, since Post only sends JSON. When data is null
            // the json_data part is left out, which is how the empty-data error is provoked.
            JObject add(string data)
            {
                var form = new MultipartFormDataContent();
                if (data != null)
                {
                    form.Add(new StringContent(data, Encoding.UTF8), "json_data");
                }
                // Four file parts are added, with "Card" twice under the same field name. Each
                // carries the same four fixed bytes.
                foreach (string name in new[] { "Head", "Card", "Card", "Life" })
                {
                    form.Add(new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), name, name + ".png");
                }
                // Goes straight through site.Http and blocks on Result, so the reply is parsed
                // from the raw body without the fixture's wrapper.
                return JObject.Parse(site.Http.PostAsync(Merchant + "MerchantAddWorker", form).Result.Content.ReadAsStringAsync().Result);
            }
            Assert.Equal(Success, Code(add(json)));
            // A successful add writes a message naming the new phone to the outbox file.
            Assert.Contains(phone, SiteFixture.OutboxLastLine());
            Assert.Equal("1203", Code(add(json)));
            Assert.Equal("json_data数据是空的", (string)add(null)["Meta"]["ErrorMsg"]);
        }

        [Fact]
        public void ServiceListFollowsTheLevelAndPriority()
        {
            string token = Login("13600000900");
            // Level 1 lists one parent with two children in priority order. The second child, the
            // air-conditioner cleaning, has PriceType "0".
            var high = Post(Merchant + "MerchantOrWorkerServiceList", new { Token = token, Level = 1 })["Body"]["List"];
            Assert.Equal(new[] { "家电清洗" }, high.Select(s => (string)s["Name"]));
            Assert.Equal(new[] { "油烟机清洗", "空调清洗" }, high[0]["ChildServiceList"].Select(s => (string)s["Name"]));
            Assert.Equal("0", (string)high[0]["ChildServiceList"][1]["PriceType"]);
            // Level 2 lists an extra parent first and only one child under appliance cleaning.
            // Level 3 returns an empty list rather than an error.
            var good = Post(Merchant + "MerchantOrWorkerServiceList", new { Token = token, Level = 2 })["Body"]["List"];
            Assert.Equal(new[] { "水电维修", "家电清洗" }, good.Select(s => (string)s["Name"]));
            Assert.Equal(new[] { "空调清洗" }, good[1]["ChildServiceList"].Select(s => (string)s["Name"]));
            Assert.Empty(Post(Merchant + "MerchantOrWorkerServiceList", new { Token = token, Level = 3 })["Body"]["List"]);
        }

        [Fact]
        public void RechargeOrdersStayUnpaidUntilTheSignedNotice()
        {
            string token = Login("13600000900");
            // TotalMoney equals NeedPay here. The check at the end of this test shows that
            // differing amounts are refused.
            var alipay = Post("api/merchant/v1/MerchantPay/GetAlipaySign", new { Token = token, NeedPay = "100", TotalMoney = "100", Activity = "充100送5" });
            string sign = (string)alipay["Body"]["AlipaySign"];
            Assert.Contains("total_fee=\"100\"", sign);
            // The trade number is cut from the quoted out_trade_no field of the signed string. If
            // it were missing, Value would be empty and the notice below would not match the
            // order.
            string outTradeNo = Regex.Match(sign, "out_trade_no=\"(\\d+)\"").Groups[1].Value;
            var form = PayStandIn.AlipayNotifyForm(outTradeNo, "100", "TRADE_SUCCESS", "standinalipaymd5key");
            // The Alipay notice handler answers with the literal text "success" once it accepts
            // the form built for that trade number.
            Assert.Equal("success", site.Http.PostAsync("Web/AlipayNotifyUrl.aspx", new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);

            var wxpay = Post("api/merchant/v1/MerchantPay/GetWxpaySign", new { Token = token, NeedPay = "50", TotalMoney = "50" });
            // The notice is built from the prepayid that GetWxpaySign returned, so it refers to
            // the order just created.
            string notice = PayStandIn.WxpayNotifyXml((string)wxpay["Body"]["WxpaySign"]["prepayid"], AppData, "wx0000000000000000", "1000000000", "standinwxpaykey00000000000000000");
            // The WeChat Pay handler answers in XML, and only its SUCCESS return_code is checked.
            Assert.Contains("<return_code><![CDATA[SUCCESS]]>", site.Http.PostAsync("Web/WxpayNotifyUrl.aspx", new StringContent(notice, Encoding.UTF8, "text/xml")).Result.Content.ReadAsStringAsync().Result);

            // both amounts must be the same number; only a merchant can recharge
            Assert.Equal("1231", Code(Post("api/merchant/v1/MerchantPay/GetWxpaySign", new { Token = token, NeedPay = "50", TotalMoney = "40" })));
            // A non-numeric NeedPay is reported by message text and not by a code.
            Assert.Equal("NeedPay必须为数字", (string)Post("api/merchant/v1/MerchantPay/GetAlipaySign", new { Token = token, NeedPay = "abc", TotalMoney = "40" })["Meta"]["ErrorMsg"]);
            // With no token the call gets 1141. A worker's valid token gets 1213, so recharge is
            // limited to merchant accounts.
            Assert.Equal("1141", Code(Post("api/merchant/v1/MerchantPay/GetAlipaySign", new { NeedPay = "50", TotalMoney = "50" })));
            string worker = (string)Post("api/v2/WorkerInfo/Login", new { UserName = "13700000900", PassWord = "123456" })["Body"]["Token"];
            Assert.Equal("1213", Code(Post("api/merchant/v1/MerchantPay/GetAlipaySign", new { Token = worker, NeedPay = "50", TotalMoney = "50" })));
        }

        [Fact]
        public void MerchantGrabsPoolOrdersOfItsServices()
        {
            string token = Login("13600000900");
            // Only orders 900 and 901 are kept, so other pool orders in the shared data cannot
            // change the checked order. OrderBy 0 and 1 put 900 first, and 2 reverses them.
            string[] Ids(int orderBy) => Post(Scramble + "GetPendingOrders", new { Token = token, PageIndex = 1, PageSize = 10, OrderBy = orderBy })["Body"]["Orders"]
                .Select(o => (string)o["OrderId"]).Where(id => id == Order(900) || id == Order(901)).ToArray();
            Assert.Equal(new[] { Order(900), Order(901) }, Ids(0));
            Assert.Equal(new[] { Order(900), Order(901) }, Ids(1));
            Assert.Equal(new[] { Order(901), Order(900) }, Ids(2));
            // With no PageIndex the list still returns. Order 900 shows its distance, an address
            // with its numbers masked by "*", its price and reward 1.
            var near = Post(Scramble + "GetPendingOrders", new { Token = token, PageSize = 5 })["Body"]["Orders"].First(o => (string)o["OrderId"] == Order(900));
            Assert.Equal("1.5公里", (string)near["Distance"]);
            Assert.Equal("北京市东城区东长安街*号楼*室", (string)near["ServiceAddress1"]);
            Assert.Equal("40.00", (string)near["ServicePrice"]);
            Assert.Equal("1", (string)near["RewardInfo"]["Id"]);

            // The grab passes RewardId "1", the reward offered on that order. A second grab of the
            // same order is refused with 1098.
            Assert.Equal(Success, Code(Post(Scramble + "IWANTYOU", new { Token = token, OrderId = Order(900), RewardId = "1" })));
            Assert.Equal("1098", Code(Post(Scramble + "IWANTYOU", new { Token = token, OrderId = Order(900) })));
            // Once grabbed, order 900 leaves the pending list.
            Assert.DoesNotContain(Post(Scramble + "GetPendingOrders", new { Token = token, PageSize = 6 })["Body"]["Orders"], o => (string)o["OrderId"] == Order(900));
            // a service the merchant does not offer; a merchant that stopped taking orders; a worker
            Assert.Equal("1083", Code(Post(Scramble + "IWANTYOU", new { Token = token, OrderId = Order(902) })));
            // The merchant that stopped taking orders is refused in both calls: 1076 for listing
            // and 1183 for grabbing.
            string stopped = Login("13600000901");
            Assert.Equal("1076", Code(Post(Scramble + "GetPendingOrders", new { Token = stopped })));
            Assert.Equal("1183", Code(Post(Scramble + "IWANTYOU", new { Token = stopped, OrderId = Order(901) })));
            string worker = (string)Post("api/v2/WorkerInfo/Login", new { UserName = "13700000900", PassWord = "123456" })["Body"]["Token"];
            // A worker token on the merchant pool list gets 1075.
            Assert.Equal("1075", Code(Post(Scramble + "GetPendingOrders", new { Token = worker })));
        }
    }
}
