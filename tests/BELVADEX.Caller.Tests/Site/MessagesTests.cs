/*
 * These tests cover worker-side account data, call records, worker messages and feedback, sending
 * each request to both the v1 and v2 routes where a loop is used. Workers log in through the
 * worker API by phone, and every reply is checked through Meta.ErrorCode or a Body field. The
 * listing tests and the state test use different workers, so marking and deleting messages in one
 * cannot change the counts read in the other. The call-toggle test turns the call flag on and then
 * back off, leaving the seeded value as it was.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Account ledger, call records, worker messages and feedback (seed.messages.json: worker 张师傅 UserId 1 / WorkerId 1;
    /// messages 5 and 6 of 王师傅 UserId 4 are there for the state test only).
    /// </summary>
    [Collection("site")]
    public class MessagesTests
    {
        private const string Success = "0";
        private readonly SiteFixture site;

        public MessagesTests(SiteFixture site)
        {
            this.site = site;
        }

        private JObject Post(string url, object body) => site.Post(url, body).Reply;

        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        private string Token(string phone) => (string)Post("api/v2/WorkerInfo/Login", new { UserName = phone, PassWord = "123456" })["Body"]["Token"];

        /// <summary>
        /// Collects each row's Id as a string, keeping the reply order, so order can be asserted.
        /// </summary>
        private static string[] Ids(JToken list) => list.Select(x => (string)x["Id"]).ToArray();

        [Fact]
        public void AccountBalanceLedgerAndMonthBill()
        {
            string token = Token("13700000001");
            // Both API versions must return the same seeded data.
            foreach (string version in new[] { "v1", "v2" })
            {
                var info = Post($"api/{version}/Account/GetAccountInfo", new { Token = token });
                Assert.Equal(Success, Code(info));
                Assert.Equal("正常", (string)info["Body"]["AccountInfo"]["Status"]);
                var details = Post($"api/{version}/Account/GetAccountDetails", new { Token = token })["Body"]["AccountDetailList"];
                var times = details.Select(x => (string)x["Time"]).ToList();
                // Compares the Time strings sorted descending with the reply, so the ledger must
                // come back newest first.
                Assert.Equal(times.OrderByDescending(t => t), times);
                Assert.Contains(details, x => (string)x["Id"] == "11" && (string)x["OperateType"] == "电话费" && (string)x["Money"] == "-2");
                // Year and Month are sent as strings here and as numbers below; both forms are
                // accepted.
                var april = Post($"api/{version}/Account/GetMonthBill", new { Token = token, Year = "2024", Month = "4" });
                Assert.Equal(new[] { "2", "1" }, Ids(april["Body"]["AccountDetailList"]));
            }
        }

        [Fact]
        public void AccountRulesMonthFilterAndTokenErrors()
        {
            string token = Token("13700000001");
            // The month filter returns only the rows of that month and an empty list for a month
            // with no entries.
            Assert.Equal(new[] { "11" }, Ids(Post("api/v2/Account/GetMonthBill", new { Token = token, Year = 2024, Month = 3 })["Body"]["AccountDetailList"]));
            Assert.Empty(Post("api/v1/Account/GetMonthBill", new { Token = token, Year = 2023, Month = 3 })["Body"]["AccountDetailList"]);
            // Leaving out Month gives 1138; an unknown token on the details endpoint gives 1197.
            Assert.Equal("1138", Code(Post("api/v1/Account/GetMonthBill", new { Token = token, Year = 2024 })));
            Assert.Equal("1197", Code(Post("api/v2/Account/GetAccountDetails", new { Token = "no-such-token" })));
            // 王师傅 has no account
            Assert.Equal("1196", Code(Post("api/v1/Account/GetAccountInfo", new { Token = Token("13700000003") })));
        }

        [Fact]
        public void CallRecordsAndCanBeCall()
        {
            string token = Token("13700000001");
            foreach (string version in new[] { "v1", "v2" })
            {
                // Both versions list the calls newest first; the second row carries the duration
                // "125".
                var record = Post($"api/{version}/Call/GetCallRecord", new { Token = token });
                Assert.Equal(Success, Code(record));
                var list = record["Body"]["CallRecordList"];
                Assert.Equal(new[] { "2", "1" }, Ids(list));
                Assert.Equal(new[] { "匿名", "李女士" }, list.Select(x => (string)x["Name"]));
                Assert.Equal("125", (string)list[1]["CallDuration"]);
            }
            // "True" turns the call flag on and "0" turns it off again, as read back through the
            // worker index; this also leaves the seeded value in place.
            Assert.Equal(Success, Code(Post("api/v1/Call/CanBeCall", new { Token = token, IsCanBeCall = "True" })));
            Assert.Equal("1", (string)Post("api/v1/Worker/Index", new { WorkerId = 1 })["Body"]["Worker"]["IsCall"]);
            Assert.Equal(Success, Code(Post("api/v2/Call/CanBeCall", new { Token = token, IsCanBeCall = "0" })));
            Assert.Equal("0", (string)Post("api/v1/Worker/Index", new { WorkerId = 1 })["Body"]["Worker"]["IsCall"]);
        }

        [Fact]
        public void CallTokenErrors()
        {
            // A missing token and an unknown token both give 1168; CanBeCall reports an unknown
            // token as 1236.
            Assert.Equal("1168", Code(Post("api/v1/Call/GetCallRecord", new { })));
            Assert.Equal("1168", Code(Post("api/v2/Call/GetCallRecord", new { Token = "no-such-token" })));
            Assert.Equal("1236", Code(Post("api/v2/Call/CanBeCall", new { Token = "no-such-token", IsCanBeCall = "1" })));
        }

        [Fact]
        public void MessagesAreListedNewestFirstWithTheUnreadCount()
        {
            string token = Token("13700000001");
            var messages = Post("api/v1/WorkerMessage/Count", new { Token = token });
            Assert.Equal(Success, Code(messages));
            // Three messages come newest first; two are unread, which matches the UnreadTotal of
            // 2.
            Assert.Equal(new[] { "3", "2", "1" }, Ids(messages["Body"]["Messages"]));
            Assert.Equal(new[] { "0", "0", "1" }, messages["Body"]["Messages"].Select(x => (string)x["IsRead"]));
            Assert.Equal("1", (string)messages["Body"]["Messages"][1]["JumpCode"]);
            Assert.Equal("2", (string)Post("api/v1/WorkerMessage/UnreadCount", new { Token = token })["Body"]["UnreadTotal"]);
        }

        [Fact]
        public void MessageStateDeleteAndTokenErrors()
        {
            string token = Token("13700000003");
            // Ids mixes a real id, a non-numeric value and an unknown id, and the call still
            // succeeds; only message 5 becomes read, leaving one unread.
            Assert.Equal(Success, Code(Post("api/v1/WorkerMessage/SetState", new { Token = token, Ids = new object[] { 5, "no-id", 999 } })));
            Assert.Equal("1", (string)Post("api/v1/WorkerMessage/UnreadCount", new { Token = token })["Body"]["UnreadTotal"]);
            // Deleting message 6 leaves only message 5, now marked read.
            Assert.Equal(Success, Code(Post("api/v1/WorkerMessage/Del", new { Token = token, Ids = new[] { "6" } })));
            var messages = Post("api/v1/WorkerMessage/Count", new { Token = token })["Body"]["Messages"];
            Assert.Equal(new[] { "5" }, Ids(messages));
            Assert.Equal("1", (string)messages[0]["IsRead"]);
            // Without a token, UnreadCount gives 1019; Del with an unknown token gives 1236.
            Assert.Equal("1019", Code(Post("api/v1/WorkerMessage/UnreadCount", new { })));
            Assert.Equal("1236", Code(Post("api/v1/WorkerMessage/Del", new { Token = "no-such-token", Ids = new[] { "1" } })));
        }

        [Fact]
        public void FeedbackIsTakenWithOrWithoutAValidToken()
        {
            Assert.Equal(Success, Code(Post("api/v1/ClientFeedback/Index", new { Token = Token("13700000001"), Content = "很好用" })));
            // An empty token is accepted on the v2 feedback route.
            Assert.Equal(Success, Code(Post("api/v2/ClientFeedback", new { Token = "", Content = "匿名反馈" })));
        }
    }
}
