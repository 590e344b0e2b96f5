/*
 * Posts JSON to the catalog, recharge, merchant-tag, evaluation and share endpoints of the site
 * that the injected SiteFixture serves. Each test reads Meta.ErrorCode and the Body of the reply.
 * Worker tokens come from a real login. The share test changes data and ends by deleting the
 * records it added.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Service types, recharge list, merchant tags, evaluations and shares (seed: seed.json service types 1 家政保洁 / 2 日常保洁 (under 1) / 3 家电维修;
    /// seed.catalog.json hot types 2 and 3, evaluations 1 and 2 of worker 张师傅 (UserId 1), share 1, merchant tags 101-103).
    /// </summary>
    [Collection("site")]
    public class CatalogTests
    {
        /// <summary>
        /// ErrorCode value of a successful reply.
        /// </summary>
        private const string Success = "0";
        private readonly SiteFixture site;

        public CatalogTests(SiteFixture site)
        {
            this.site = site;
        }

        private JObject Post(string url, object body) => site.Post(url, body).Reply;

        /// <summary>
        /// Cast to string, so a numeric or string ErrorCode both compare with codes such as "0" or
        /// "1114".
        /// </summary>
        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        /// <summary>
        /// Keeps the reply's order, so equality checks on the result also check the order of the
        /// list.
        /// </summary>
        private static string[] Names(JToken list, string field) => list.Select(x => (string)x[field]).ToArray();

        /// <summary>
        /// Logs in with the seeded password and fails here if the login fails, so a later failure
        /// is not mistaken for a login error.
        /// </summary>
        private string Login(string phone)
        {
            var reply = Post("api/v2/WorkerInfo/Login", new { UserName = phone, PassWord = "123456" });
            Assert.Equal(Success, Code(reply));
            return (string)reply["Body"]["Token"];
        }

        [Fact]
        public void ServiceTypeListsFollowTheParentAndTheHotTable()
        {
            // v1 gives every type as one flat list; v2 without ParentId gives only the top level,
            // and with ParentId 1 only that parent's children.
            Assert.Equal(new[] { "家政保洁", "日常保洁", "家电维修", "小时工" }, Names(Post("api/v1/SystemService/InfoList", new { })["Body"]["Services"], "TypeName"));
            Assert.Equal(new[] { "家政保洁", "家电维修" }, Names(Post("api/v2/SystemService/InfoList", new { })["Body"]["Services"], "TypeName"));
            Assert.Equal(new[] { "日常保洁", "小时工" }, Names(Post("api/v2/SystemService/InfoList", new { ParentId = 1 })["Body"]["Services"], "TypeName"));
            // Both versions are expected to give the hot types 2 and 3 in that order.
            foreach (string url in new[] { "api/v1/SystemService/HotList", "api/v2/SystemService/HotList" })
                Assert.Equal(new[] { "2", "3" }, Names(Post(url, new { })["Body"]["Services"], "ServiceId"));
            var ex = Post("api/v2/SystemService/InfoListEx", new { });
            Assert.Equal(Success, Code(ex));
            var services = ex["Body"]["Services"];
            // InfoListEx adds a 热门推荐 group after the top-level types, and its Children are the hot
            // types.
            Assert.Equal(new[] { "家政保洁", "家电维修", "热门推荐" }, Names(services, "TypeName"));
            Assert.Equal(new[] { "日常保洁", "家电维修" }, Names(services.Last()["Children"], "TypeName"));
        }

        [Fact]
        public void RechargeListComesFromTheMessageFile()
        {
            foreach (string url in new[] { "api/v1/Recharge/GetRechargeList", "api/v2/Recharge/GetRechargeList" })
            {
                var reply = Post(url, new { });
                Assert.Equal(Success, Code(reply));
                Assert.Equal(new[] { "100", "200", "500" }, Names(reply["Body"]["RechargeList"], "NeedPay"));
                // Index 1 is the second entry, the 200 one, whose description comes from the
                // message file.
                Assert.Equal("充200元到账200元", (string)reply["Body"]["RechargeList"][1]["Description"]);
                Assert.NotEmpty((string)reply["Body"]["RechargeDescription"]);
            }
        }

        [Fact]
        public void MerchantTagsAreTheApprovedLiveOnes()
        {
            var reply = Post("api/v2/Business/GetMerchantTags", new { BusinessId = 1 });
            Assert.Equal(Success, Code(reply));
            // Of the three seeded tags, only 服务周到 is expected back.
            Assert.Equal(new[] { "服务周到" }, Names(reply["Body"]["Tags"], "TagName"));
        }

        [Fact]
        public void EvaluationsOfTheTokenUserArePagedNewestFirst()
        {
            string token = Login("13700000001");
            // With PageSize 1, Count still gives the total of 2 while the page holds one item, the
            // newest (王先生); page 2 holds 李女士.
            var first = Post("api/v2/WorkerEvaluation/GetEvaluationList", new { Token = token, PageIndex = 1, PageSize = 1 })["Body"];
            Assert.Equal("2", (string)first["Count"]);
            Assert.Equal(new[] { "王先生" }, Names(first["EvaluationList"], "ClientName"));
            var second = Post("api/v2/WorkerEvaluation/GetEvaluationList", new { Token = token, PageIndex = 2, PageSize = 1 })["Body"]["EvaluationList"];
            Assert.Equal(new[] { "李女士" }, Names(second, "ClientName"));
            // A worker with no evaluations gets an empty list rather than an error.
            Assert.Empty(Post("api/v2/WorkerEvaluation/GetEvaluationList", new { Token = Login("13700000003"), PageIndex = 1, PageSize = 10 })["Body"]["EvaluationList"]);
            var one = Post("api/v2/WorkerEvaluation/GetEvaluation", new { ID = 1 });
            Assert.Equal(Success, Code(one));
            Assert.Equal("5", (string)one["Body"]["Score"]);
            // Only the end of the picture URL is checked, so the host in front of it may vary.
            Assert.EndsWith("/Upload/Service/evaluation-1.jpg", (string)one["Body"]["Pictures"][0]["HqPic"]);
        }

        [Fact]
        public void ShareRecordsAreKeptPerWorkerAndDeletedOnlyByTheirOwner()
        {
            string mine = Login("13700000001"), other = Login("13700000003");
            // Both workers share item 1, and each gets a record of their own.
            Assert.Equal(Success, Code(Post("api/v2/WorkerShare/AddShareRecord", new { Token = mine, ID = 1 })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerShare/AddShareRecord", new { Token = other, ID = 1 })));
            var records = Post("api/v2/WorkerShare/GetShareRecord", new { Token = mine })["Body"];
            Assert.Single(records);
            Assert.Equal("1", (string)records[0]["Ownerid"]);
            int myRecord = (int)records[0]["Id"];
            int otherRecord = (int)Post("api/v2/WorkerShare/GetShareRecord", new { Token = other })["Body"][0]["Id"];
            // AddPageRecord takes no token, only the record id and the device.
            Assert.Equal(Success, Code(Post("api/v2/WorkerShare/AddPageRecord", new { Id = myRecord, Device = "iPhone" })));
            // another worker's ids are passed over; each owner deletes their own
            Assert.Equal(Success, Code(Post("api/v2/WorkerShare/DelShareRecord", new { Token = other, Ids = new[] { myRecord } })));
            Assert.Single(Post("api/v2/WorkerShare/GetShareRecord", new { Token = mine })["Body"]);
            // Both ids are passed, but only the caller's own record goes; the other worker's
            // record remains.
            Assert.Equal(Success, Code(Post("api/v2/WorkerShare/DelShareRecord", new { Token = mine, Ids = new[] { myRecord, otherRecord } })));
            Assert.Empty(Post("api/v2/WorkerShare/GetShareRecord", new { Token = mine })["Body"]);
            Assert.Single(Post("api/v2/WorkerShare/GetShareRecord", new { Token = other })["Body"]);
            // Removes the other worker's record as well, leaving both workers with no share
            // records.
            Post("api/v2/WorkerShare/DelShareRecord", new { Token = other, Ids = new[] { otherRecord } });
            Assert.Empty(Post("api/v2/WorkerShare/GetShareRecord", new { Token = other })["Body"]);
        }

        [Fact]
        public void ParameterAndTokenErrors()
        {
            string token = Login("13700000001");
            // A bad token and a missing PageSize both give 1114 on the evaluation list.
            Assert.Equal("1114", Code(Post("api/v2/WorkerEvaluation/GetEvaluationList", new { Token = "bad", PageIndex = 1, PageSize = 1 })));
            Assert.Equal("1114", Code(Post("api/v2/WorkerEvaluation/GetEvaluationList", new { Token = token, PageIndex = 1 })));
            // The share endpoints answer 1157 for a bad token and also for a missing ID.
            Assert.Equal("1157", Code(Post("api/v2/WorkerShare/GetShareRecord", new { Token = "bad" })));
            Assert.Equal("1157", Code(Post("api/v2/WorkerShare/AddShareRecord", new { Token = "bad", ID = 1 })));
            Assert.Equal("1157", Code(Post("api/v2/WorkerShare/AddShareRecord", new { Token = token })));
            Assert.Equal("1157", Code(Post("api/v2/WorkerShare/DelShareRecord", new { Token = "bad", Ids = new[] { 1 } })));
            // AddPageRecord without an Id gives 1114.
            Assert.Equal("1114", Code(Post("api/v2/WorkerShare/AddPageRecord", new { Device = "iPhone" })));
            // Merchant tags: a missing BusinessId gives 1005, a non-numeric one a format message,
            // and an unknown id (9) gives 1071.
            Assert.Equal("1005", Code(Post("api/v2/Business/GetMerchantTags", new { })));
            Assert.Equal("商户标识格式不正确", (string)Post("api/v2/Business/GetMerchantTags", new { BusinessId = "x" })["Meta"]["ErrorMsg"]);
            Assert.Equal("1071", Code(Post("api/v2/Business/GetMerchantTags", new { BusinessId = 9 })));
        }
    }
}
