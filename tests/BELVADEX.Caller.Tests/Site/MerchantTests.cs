/*
 * Checks the merchant app's account features against the seeded merchants 1 and 401: login,
 * captchas, password reset, token errors, balances and withdrawals, workers, tags and
 * registration. Requests go through Post for JSON POSTs, through Send when a GET or DELETE with a
 * JSON body is needed, and through the raw HttpClient for multipart registration. Captchas are
 * read back from the fixture's outbox file, so SendCaptcha must be called right before
 * CaptchaFromOutbox. Several tests change shared seed state (passwords, balances, workers, tags).
 * The reset test restores the seeded password at its end so later logins with "123456" still work.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Merchant app, account side (seed: merchant 便民家政 13600000001 = user 2 / merchant 1; merchant 安心维修 13600000401 =
    /// user 401 / merchant 401 with services, tags, calls, an account period and workers 401-403; password 123456).
    /// </summary>
    [Collection("site")]
    public class MerchantTests
    {
        /// <summary>
        /// Success code, plus the two route prefixes that are joined with action names by
        /// concatenation.
        /// </summary>
        private const string Success = "0";
        private const string Info = "api/merchant/v1/MerchantInfo/";
        private const string Merchant = "api/merchant/v1/Merchant/";
        private readonly SiteFixture site;

        public MerchantTests(SiteFixture site)
        {
            this.site = site;
        }

        /// <summary>
        /// JSON POST through the fixture, returning only the parsed reply.
        /// </summary>
        private JObject Post(string url, object body) => site.Post(url, body).Reply;

        /// <summary>
        /// Sends the JSON body with any HTTP method, so GET and DELETE routes can be called with a
        /// body, which Post cannot do. The anonymous body is serialized through JObject.FromObject.
        /// </summary>
        private JObject Send(HttpMethod method, string url, object body)
        {
            var request = new HttpRequestMessage(method, url) { Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json") };
            return JObject.Parse(site.Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Reply codes and messages are read from Meta. Endpoints that reply with Status, Msg and
        /// Data are read directly in the tests.
        /// </summary>
        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        private static string Message(JObject reply) => (string)reply["Meta"]["ErrorMsg"];

        /// <summary>
        /// Each phone logs in with its own DeviceId, "device-" plus the phone. The optional
        /// password lets the reset test log in with the changed one.
        /// </summary>
        private string Login(string phone, string password = "123456")
        {
            var reply = Post(Info + "Login", new { LoginName = phone, Password = password, DeviceId = "device-" + phone });
            Assert.Equal(Success, Code(reply));
            return (string)reply["Body"]["Token"];
        }

        /// <summary>
        /// Reads the last outbox line, which must name the phone. It then takes the first
        /// four-digit run after the phone, so the phone's own digits are never taken as the
        /// captcha. If no such run exists, Value is empty.
        /// </summary>
        private static string CaptchaFromOutbox(string phone)
        {
            string line = SiteFixture.OutboxLastLine();
            Assert.Contains(phone, line);
            return Regex.Match(line.Substring(line.IndexOf(phone) + phone.Length), @"\d{4}").Value;
        }

        [Fact]
        public void ResetBeforeTheFirstLoginGivesAToken()
        {
            // Type 3 asks for a reset captcha. Here it goes to merchant 448815, which has never
            // logged in.
            Assert.Equal(Success, Code(Post(Info + "SendCaptcha", new { Phone = "13600448815", Type = 3 })));
            // The reset reply itself carries a token, and the next line shows it works on Index
            // without a separate login.
            var reset = Post(Info + "ResetPwd", new { Phone = "13600448815", Password = "123456", Captcha = CaptchaFromOutbox("13600448815"), DeviceId = "d4" });
            Assert.Equal(Success, Code(reset));
            Assert.Equal(Success, Code(Post(Merchant + "Index", new { Token = (string)reset["Body"]["Token"] })));
        }

        [Fact]
        public void LoginWithCaptchaResetPasswordAndLogout()
        {
            // A wrong password is reported by message, and the correct one returns user id "2" for
            // merchant 1.
            Assert.Equal("密码错误", Message(Post(Info + "Login", new { LoginName = "13600000001", Password = "wrong1" })));
            Assert.Equal("2", (string)Post(Info + "Login", new { LoginName = "13600000001", Password = "123456" })["Body"]["UserId"]);
            // login with the captcha of a "factor" message; a wrong captcha is refused
            Assert.Equal(Success, Code(Post(Info + "SendCaptcha", new { Phone = "13600000001", Type = 2 })));
            // Captcha sent with Type 2. The "x" prefix makes sure the wrong attempt cannot match
            // by chance.
            string captcha = CaptchaFromOutbox("13600000001");
            Assert.Equal("验证码错误", Message(Post(Info + "Login", new { LoginName = "13600000001", Password = "123456", Captcha = "x" + captcha })));
            Assert.Equal(Success, Code(Post(Info + "Login", new { LoginName = "13600000001", Password = "123456", Captcha = captcha, DeviceId = "d2" })));
            // reset: captcha checked, then a new password that logs in, then back to the seeded one
            Assert.Equal(Success, Code(Post(Info + "SendCaptcha", new { Phone = "13600000001", Type = 3 })));
            // CheckResetPwd uses up the captcha, so the second check answers that it no longer
            // exists.
            captcha = CaptchaFromOutbox("13600000001");
            Assert.Equal(Success, Code(Post(Info + "CheckResetPwd", new { PhoneNumber = "13600000001", Captcha = captcha })));
            Assert.Equal("验证码不存在", Message(Post(Info + "CheckResetPwd", new { PhoneNumber = "13600000001", Captcha = captcha })));
            // ResetPwd still accepts the same captcha after the check, and it does again below,
            // which the restore step depends on.
            var reset = Post(Info + "ResetPwd", new { Phone = "13600000001", Password = "abc123", Captcha = captcha, DeviceId = "d3" });
            Assert.Equal(Success, Code(reset));
            Assert.Equal(Success, Code(Post(Merchant + "Index", new { Token = (string)reset["Body"]["Token"] })));
            // A two-character password is refused, which leaves "abc123" in force for the login
            // that follows.
            Assert.NotEqual(Success, Code(Post(Info + "ResetPwd", new { Phone = "13600000001", Password = "12", Captcha = captcha, DeviceId = "d3" })));
            string token = Login("13600000001", "abc123");
            // Puts back the seeded password so other tests that log in merchant 1 with "123456"
            // keep working.
            Assert.Equal(Success, Code(Post(Info + "ResetPwd", new { Phone = "13600000001", Password = "123456", Captcha = captcha, DeviceId = "d3" })));
            // logout ends the token
            Assert.Equal(Success, Code(Post(Info + "LoginOut", new { Token = token })));
            // After logout the old token is treated like an unknown one.
            Assert.Equal("非法token", Message(Post(Merchant + "Index", new { Token = token })));
            // Final login confirms the seeded password was restored.
            Login("13600000001");
        }

        [Fact]
        public void CaptchaRulesOfTheMerchantApp()
        {
            // Type 1 (registration) refuses a phone that already exists. For an unregistered
            // phone, a Type 3 request or a missing Type is refused, and only Type 1 succeeds.
            Assert.Equal("手机号已存在", Message(Post(Info + "SendCaptcha", new { Phone = "13600000001", Type = 1 })));
            Assert.NotEqual(Success, Code(Post(Info + "SendCaptcha", new { Phone = "13600000999", Type = 3 })));
            Assert.NotEqual(Success, Code(Post(Info + "SendCaptcha", new { Phone = "13600000999" })));
            Assert.Equal(Success, Code(Post(Info + "SendCaptcha", new { Phone = "13600000999", Type = 1 })));
            string captcha = CaptchaFromOutbox("13600000999");
            // CheckRegInfo compares the registration captcha. A wrong one gives the captcha-error
            // message.
            Assert.Equal("验证码错误", Message(Post(Info + "CheckRegInfo", new { PhoneNumber = "13600000999", Captcha = "x" })));
            Assert.Equal(Success, Code(Post(Info + "CheckRegInfo", new { PhoneNumber = "13600000999", Captcha = captcha })));
        }

        [Fact]
        public void TokenErrorsOfEachReplyStyle()
        {
            // The Meta-style endpoints reject an unknown token with "非法token", and also a blank
            // token or none at all.
            Assert.Equal("非法token", Message(Post(Merchant + "MySettlemet", new { Token = "no-such-token" })));
            Assert.NotEqual(Success, Code(Post(Merchant + "MySettlemet", new { Token = " " })));
            Assert.NotEqual(Success, Code(Post("api/merchant/v1/worker/list", new { })));
            Assert.Equal("非法token", Message(Post("api/merchant/v1/MerchantCall/GetCallRecord", new { Token = "no-such-token" })));
            // GetMerchantTags replies in the other style: the HTTP-like Status 401 and Msg at top
            // level instead of Meta.
            var tags = Post(Merchant + "GetMerchantTags", new { Token = "no-such-token", MerchantId = 401 });
            Assert.Equal(401, (int)tags["Status"]);
            Assert.Equal("非法token", (string)tags["Msg"]);
            // a worker's token is no merchant's
            string worker = (string)Post("api/v2/WorkerInfo/Login", new { UserName = "13700000001", PassWord = "123456" })["Body"]["Token"];
            // A worker's valid token is refused by merchant endpoints as an unknown merchant. The
            // worker's phone cannot log in to the merchant app.
            Assert.Equal("商户不存在", Message(Post(Merchant + "MySettlemet", new { Token = worker })));
            Assert.Equal("商户信息不完整，请联系客服", Message(Post(Info + "Login", new { LoginName = "13700000001", Password = "123456" })));
        }

        [Fact]
        public void DetailAccountsCallsAndRechargeList()
        {
            string token = Login("13600000401");
            // Index bundles the merchant's profile, and ServiceStr joins each category as
            // parent（child） with a trailing "；".
            var info = (JObject)Post(Merchant + "Index", new { Token = token })["Body"]["Info"];
            Assert.Equal("安心维修", (string)info["Name"]);
            Assert.Equal("1", (string)info["EvaluationCount"]);
            Assert.Equal("服务周到", (string)info["Tags"][0]["Name"]);
            Assert.Equal("家政保洁（日常保洁）；家电维修（空调热水器维修）；", (string)info["ServiceInfo"]["ServiceStr"]);
            // Only the end of HeaderPhoto is checked, so the URL prefix before the file name may
            // vary.
            Assert.EndsWith("seed-facade-401.jpg", (string)info["HeaderPhoto"]);
            // DeviceType must be numeric: "3" is accepted and "ios" is refused.
            Assert.Equal(Success, Code(Post(Info + "UpdatePushDeviceID", new { Token = token, PushDeviceId = "push-401", DeviceType = "3" })));
            Assert.NotEqual(Success, Code(Post(Info + "UpdatePushDeviceID", new { Token = token, PushDeviceId = "push-401", DeviceType = "ios" })));
            // The first bound account and the second recharge option are read by index, so they
            // depend on the seed order.
            var bank = (JObject)Post(Info + "GetUserAccountInfoList", new { Token = token })["Body"]["List"][0];
            Assert.Equal("6217000010001234567", (string)bank["UserAccount"]);
            var recharge = (JObject)Post(Info + "GetMerchantRechargeList", new { Token = token })["Body"];
            Assert.Equal("13600000401", (string)recharge["PhoneNumber"]);
            Assert.Equal("充200元到账200元", (string)recharge["RechargeList"][1]["Description"]);
            var calls = (JObject)Post("api/merchant/v1/MerchantCall/GetCallRecord", new { Token = token })["Body"];
            // The call record comes with Rank "35", and callers are listed in seed order with the
            // unnamed caller first.
            Assert.Equal("35", (string)calls["Rank"]);
            Assert.Equal(new[] { "匿名", "李女士" }, calls["CallRecordList"].Select(c => (string)c["Name"]));
            // IsCanBeCall is sent as the string "true". Leaving it out gives a validation message.
            Assert.Equal(Success, Code(Post("api/merchant/v1/MerchantCall/CanBeCall", new { Token = token, IsCanBeCall = "true" })));
            Assert.Equal("IsCanBeCall不能为空。", Message(Post("api/merchant/v1/MerchantCall/CanBeCall", new { Token = token })));
        }

        [Fact]
        public void WithdrawalShowsInTheSettlementList()
        {
            string token = Login("13600000401");
            // The fixed 90 never equals the random amounts of the freeze test (1 to 39 and 41 to
            // 79), so the row found by "90.00" comes from an Alipay withdrawal of 90.
            Assert.Equal(Success, Code(Post(Info + "WithdrawApplyByAliPay", new { Token = token, WithdrawAmount = "90", aliPayAccount = "13600000401", aliPayRealname = "安心维修" })));
            var row = Post(Merchant + "MySettlemetListEx", new { Token = token, PageIndex = 1, PageSize = 10 })["Body"]["List"].First(r => (string)r["SettlementAmount"] == "90.00");
            Assert.Equal("提现中", (string)row["StatusNote"]);
            var detail = Post(Merchant + "MySettlemetDetail", new { Token = token, SettlementId = (string)row["Id"] })["Body"];
            // The first detail row joins the channel and the Alipay account with a space.
            Assert.Equal("支付宝 13600000401", (string)detail["SettlementDetail"][0]["Content"]);
        }

        [Fact]
        public void WithdrawalsFreezeTheAccountBalance()
        {
            string token = Login("13600000401");
            // Re-reads the account summary each time it is called, so before and after are
            // separate snapshots.
            Func<JObject> account = () => (JObject)Post(Merchant + "MySettlemet", new { Token = token })["Body"];
            var before = account();
            Assert.Equal("10", (string)before["FreezingPeriodDays"]);
            Assert.Equal("150.00", (string)before["Assurance"]);
            // A random 1 to 39 lowers the chance of a rerun hitting the ten-second duplicate rule
            // with the amount of a previous run.
            int amount = new Random().Next(1, 40);
            Assert.Equal(Success, Code(Post(Info + "WithdrawApply", new { Token = token, WithdrawAmount = amount.ToString() })));
            // the same amount again within 10 s, a non-integer amount and more than the balance are refused
            Assert.Equal("1129", Code(Post(Info + "WithdrawApply", new { Token = token, WithdrawAmount = amount.ToString() })));
            Assert.Equal("只能提整数金额。", Message(Post(Info + "WithdrawApply", new { Token = token, WithdrawAmount = "1.5" })));
            Assert.Equal("可提现余额不足，不能申请提现", Message(Post(Info + "WithdrawApply", new { Token = token, WithdrawAmount = "100000" })));
            var after = account();
            // Only the first withdrawal went through, so exactly that amount moves from
            // CanWithdrawBalance into LockedBalance. For example, 200 and 0 with amount 7 become
            // 193 and 7.
            Assert.Equal((decimal)before["CanWithdrawBalance"] - amount, (decimal)after["CanWithdrawBalance"]);
            Assert.Equal((decimal)before["LockedBalance"] + amount, (decimal)after["LockedBalance"]);
            // by Alipay: the account is kept on the merchant
            Assert.NotEqual(Success, Code(Post(Info + "WithdrawApplyByAliPay", new { Token = token, WithdrawAmount = "2" })));
            Assert.Equal(Success, Code(Post(Info + "WithdrawApplyByAliPay", new { Token = token, WithdrawAmount = (amount + 40).ToString(), aliPayAccount = "chen@example.com", aliPayRealname = "陈老板" })));
            Assert.Equal("chen@example.com", (string)Post(Info + "GetUserAliPayAccount", new { Token = token })["Body"]["aliPayAccount"]);
            // merchant 1 has no bank account; merchant 448815 has one but no account period, so nothing to withdraw
            Assert.Equal("绑定账号不存在", Message(Post(Info + "WithdrawApply", new { Token = Login("13600000001"), WithdrawAmount = "1" })));
            Assert.Equal("可提现余额不足，不能申请提现", Message(Post(Info + "WithdrawApply", new { Token = Login("13600448815"), WithdrawAmount = "1" })));
        }

        [Fact]
        public void MerchantManagesItsWorkers()
        {
            string token = Login("13600000401");
            var workers = (JArray)Post("api/merchant/v1/worker/list", new { Token = token })["Body"]["Workers"];
            // Worker 401 comes with its ID-card number and two ID-card pictures. Worker 402 is
            // still under audit.
            Assert.Contains(workers, w => (string)w["WorkerId"] == "401" && (string)w["IdCardNumber"] == "330106198801011234" && w["IdCardPictrue"]["Pictures"].Count() == 2);
            Assert.Contains(workers, w => (string)w["WorkerId"] == "402" && (string)w["AuditStatus"] == "审核中");
            // The id appears both in the route and in the body. Worker 1 belongs to another
            // merchant and is refused.
            Assert.Equal("孙师傅", (string)Post("api/merchant/v1/worker/401", new { Token = token, Id = 401 })["Body"]["Name"]);
            Assert.NotEqual(Success, Code(Post("api/merchant/v1/worker/1", new { Token = token, Id = 1 })));
            // GetWorkerInfo answers to GET and POST alike, and refuses a foreign worker on GET.
            Assert.Equal("孙师傅", (string)Send(HttpMethod.Get, Merchant + "GetWorkerInfo", new { Token = token, WorkerId = 401 })["Body"]["Name"]);
            Assert.Equal("孙师傅", (string)Post(Merchant + "GetWorkerInfo", new { Token = token, WorkerId = 401 })["Body"]["Name"]);
            Assert.NotEqual(Success, Code(Send(HttpMethod.Get, Merchant + "GetWorkerInfo", new { Token = token, WorkerId = 1 })));
            // services: the merchant's own, then a new one for worker 402
            Assert.Equal(2, Post(Merchant + "Post", new { Token = token })["Body"]["Services"].Count());
            // The duplicated category id 3 yields one entry in ServiceStr. A plain string instead
            // of an array is refused.
            var added = Post(Merchant + "PostNewService", new { Token = token, WorkerId = 402, ServiceCategoryIds = new[] { 3, 3 } });
            Assert.Equal("家电维修（空调热水器维修）；", (string)added["Body"]["ServiceStr"]);
            // Post with a WorkerId returns that worker's services. Without one it returns the
            // merchant's two services.
            Assert.Equal("家电维修（空调热水器维修）；", (string)Post(Merchant + "Post", new { Token = token, WorkerId = "402" })["Body"]["ServiceStr"]);
            Assert.NotEqual(Success, Code(Post(Merchant + "PostNewService", new { Token = token, WorkerId = 402, ServiceCategoryIds = "3" })));
            // removal: a soft delete that frees the worker's login name
            Assert.Equal("1229", Code(Post("v1/merchant/worker-remove", new { WorkerId = 403 })));
            Assert.Equal(Success, Code(Post("v1/merchant/worker-remove", new { Token = token, WorkerId = 403 })));
            Assert.Equal("1215", Code(Post("v1/merchant/worker-remove", new { Token = token, WorkerId = 403 })));
            Assert.DoesNotContain(Post("api/merchant/v1/worker/list", new { Token = token })["Body"]["Workers"], w => (string)w["WorkerId"] == "403");
            // The removed worker can no longer log in to the worker app.
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/Login", new { UserName = "13700000403", PassWord = "123456" })));
        }

        [Fact]
        public void TagsAreAddedAuditedListedAndDeleted()
        {
            string token = Login("13600000401");
            // Refused and passed tags come back under Body.Tags. GetMerchantTags returns the same
            // passed tag under Data.
            Assert.Equal("价格实惠", (string)Post(Merchant + "PostRefusedTags", new { Token = token })["Body"]["Tags"][0]["TagName"]);
            Assert.Equal("服务周到", (string)Send(HttpMethod.Get, Merchant + "GetPassedTags", new { Token = token })["Body"]["Tags"][0]["TagName"]);
            Assert.Equal("服务周到", (string)Post(Merchant + "GetPassedTags", new { Token = token })["Body"]["Tags"][0]["TagName"]);
            Assert.Equal("服务周到", (string)Post(Merchant + "GetMerchantTags", new { Token = token, MerchantId = 401 })["Data"]["Tags"][0]["TagName"]);
            // a new tag and a platform tag go to the audit; both can be deleted again
            string name = "标签" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.Equal(Success, Code(Post("api/Merchant/v1/tag", new { Token = token, TagName = name })));
            // AddTags signals success by leaving Status out, and an unknown tag id gives Status
            // 400.
            Assert.Null(Post(Merchant + "AddTags", new { Token = token, MerchantId = 401, TagIds = "1" })["Status"]);
            Assert.Equal(400, (int)Post(Merchant + "AddTags", new { Token = token, MerchantId = 401, TagIds = "99999" })["Status"]);
            var auditing = Post(Merchant + "GetMerchantAuditTags", new { Token = token, MerchantId = 401 })["Data"]["Tags"];
            // The new tag is found by its unique name. For the platform tag, Last picks the final
            // matching entry, so an older entry with the same name is not chosen.
            int newId = (int)auditing.First(t => (string)t["TagName"] == name)["Id"];
            int copiedId = (int)auditing.Last(t => (string)t["TagName"] == "准时")["Id"];
            // A tag still under audit is already listed by the v1 worker tag route.
            Assert.Contains(Post("v1/worker/get-tag", new { Token = token })["Body"]["Tags"], t => (string)t["TagName"] == name);
            // The DELETE route takes string ids. Id 1 is not among this merchant's tags and gives
            // the failure message.
            Assert.Equal(Success, Code(Send(HttpMethod.Delete, "tag", new { Token = token, IDs = new[] { newId.ToString() } })));
            Assert.Equal("无此标签，删除失败！", Message(Send(HttpMethod.Delete, "tag", new { Token = token, IDs = new[] { "1" } })));
            // DelTags removes the copied platform tag once. A repeat reports in Msg that the tag
            // does not exist.
            Assert.Null(Post(Merchant + "DelTags", new { Token = token, MerchantId = 401, TagId = copiedId })["Status"]);
            Assert.Equal("标签不存在", (string)Post(Merchant + "DelTags", new { Token = token, MerchantId = 401, TagId = copiedId })["Msg"]);
            Assert.DoesNotContain(Post(Merchant + "GetMerchantAuditTags", new { Token = token, MerchantId = 401 })["Data"]["Tags"], t => (int)t["Id"] == newId || (int)t["Id"] == copiedId);
        }

        [Fact]
        public void MerchantRegistrationGoesToTheAudit()
        {
            // New 11-digit phone per run, so registration never meets an existing number.
            string phone = "136" + new Random().Next(10000000, 99999999);
            // Both service lists are JSON arrays written as strings inside this JSON. The custom
            // entry names parent 1 and PriceType 2.
            string json = new JObject
            {
                ["PhoneNumber"] = phone,
                ["Password"] = "abc123",
                ["Name"] = "新商户",
                ["ServiceTypeList"] = "[{\"ServiceTypeId\":2,\"Price\":\"60\",\"PriceType\":1,\"Unit\":1}]",
                ["ServiceTypeCustomList"] = "[{\"ParentId\":1,\"Name\":\"擦玻璃\",\"Discription\":\"高空擦玻璃\",\"Price\":\"30\",\"PriceType\":2,\"Unit\":1}]",
                ["Longitude"] = "120.13",
                ["Latitude"] = "30.26"
            }.ToString();
            // Posts the same json_data with the named file parts, each carrying four fixed bytes,
            // so only the set of file names varies between calls.
            Func<string[], JObject> register = names =>
            {
                var form = new MultipartFormDataContent { { new StringContent(json, Encoding.UTF8), "json_data" } };
                foreach (string name in names)
                {
                    form.Add(new ByteArrayContent(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), name, name + ".png");
                }
                return JObject.Parse(site.Http.PostAsync(Info + "AddMerchant", form).Result.Content.ReadAsStringAsync().Result);
            };
            // Without a License part the request is refused with the licence-scan message, before
            // anything is stored.
            Assert.Equal("必须提供营业执照扫描件一张！", Message(register(new[] { "Facade" })));
            Assert.Equal(Success, Code(register(new[] { "License", "Facade", "MerchantCustom" })));
            // A successful registration writes a notice with the phone to the outbox. This check
            // also passes on PNG files left by earlier runs.
            Assert.Contains("您的注册资料已提交", SiteFixture.OutboxLastLine());
            Assert.Contains(phone, SiteFixture.OutboxLastLine());
            Assert.True(Directory.GetFiles(Path.Combine(SiteFixture.Root, "002_BELVADEXCallerWorkerApi/src/Upload/Other"), "*.png").Any());
            // the custom service gets its own price type; its parent keeps its configuration
            var parent = Post("api/v2/Helper/GetServiceUnitEx", new { ServiceIds = new[] { 1 } })["Body"]["ServiceUnitList"][0];
            // Parent service 1 keeps PriceType 1, while its new custom child carries its own
            // PriceType 2.
            Assert.Equal("1", (string)parent["PriceType"]);
            Assert.Contains(parent["Children"], c => (string)c["ServiceName"] == "擦玻璃" && (string)c["PriceType"] == "2");
        }
    }
}
