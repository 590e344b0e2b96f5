/*
 * Runs worker sign-in, captcha, password, phone and profile flows against the running site through
 * the shared SiteFixture. Login posts seeded credentials to v2 WorkerInfo/Login and returns the
 * token that later calls use. CaptchaFromOutbox reads the fixture's outbox, where each sent code
 * is written, and Upload posts a multipart form with a json_data part plus file parts. Tests that
 * change a seeded worker's password or phone change it back at the end, so the shared seed
 * credentials keep working for the rest of the collection.
 */
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Worker sign-in and profile jobs (seed: worker 张师傅 13700000001 and 王师傅 13700000003, password 123456).
    /// </summary>
    [Collection("site")]
    public class WorkerAccountTests
    {
        private const string Success = "0";
        private readonly SiteFixture site;

        public WorkerAccountTests(SiteFixture site)
        {
            this.site = site;
        }

        private JObject Post(string url, object body) => site.Post(url, body).Reply;

        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        /// <summary>
        /// The default is the seed password; the success assertion means this helper is only for
        /// credentials that should work.
        /// </summary>
        private string Login(string phone, string password = "123456")
        {
            var reply = Post("api/v2/WorkerInfo/Login", new { UserName = phone, PassWord = password });
            Assert.Equal(Success, Code(reply));
            return (string)reply["Body"]["Token"];
        }

        /// <summary>
        /// Only the outbox's last line is read, so this must be called right after the send it
        /// expects.
        /// </summary>
        private static string CaptchaFromOutbox(string phone)
        {
            string line = SiteFixture.OutboxLastLine();
            Assert.Contains(phone, line);
            // Takes the first four-digit run after the phone number; for a line "… 13700000001 …
            // 4821 …" the result is "4821", so digits inside the phone itself are skipped.
            return Regex.Match(line.Substring(line.IndexOf(phone) + phone.Length), @"\d{4}").Value;
        }

        [Fact]
        public void CaptchaIsSentAndQuickLoginUsesItOnce()
        {
            Assert.Equal(Success, Code(Post("api/v1/Helper/SendCaptcha", new { Phone = "13700000001", Type = 5 })));
            // The v2 send comes last, so its code is the one read from the outbox below.
            Assert.Equal(Success, Code(Post("api/v2/Helper/SendCaptcha", new { Phone = "13700000001", Type = 5 })));
            string captcha = CaptchaFromOutbox("13700000001");
            var login = Post("api/v2/User/QuickLogin", new { LoginName = "13700000001", Captcha = captcha, DeviceId = "d1" });
            Assert.Equal(Success, Code(login));
            string token = (string)login["Body"]["Token"];
            // The v2 VerifyToken reply names the owner of the token; user 1 is the worker with
            // this number.
            Assert.Equal("1", (string)Post("api/v2/Helper/VerifyToken", new { Token = token })["Body"]["UserId"]);
            Assert.Equal(Success, Code(Post("api/v1/Helper/VerifyToken", new { Token = token })));
            // the captcha is used up, and an unregistered number is refused a captcha
            Assert.NotEqual(Success, Code(Post("api/v2/User/QuickLogin", new { LoginName = "13700000001", Captcha = captcha })));
            Assert.NotEqual(Success, Code(Post("api/v1/Helper/SendCaptcha", new { Phone = "13711111111", Type = 2 })));
            // the worker's own captcha sender: UpdatePhone to a free number
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/SendCaptcha", new { Token = token, clien = "UpdatePhone", PhoneNumber = "13722222222" })));
            Assert.Matches(@"^\d{4}$", CaptchaFromOutbox("13722222222"));
        }

        [Fact]
        public void QuickLoginOfAPendingRegistrationReportsTheReview()
        {
            Assert.Equal(Success, Code(Post("api/v1/Helper/SendCaptcha", new { Phone = "13700000002", Type = 5 })));
            var reply = Post("api/v2/User/QuickLogin", new { LoginName = "13700000002", Captcha = CaptchaFromOutbox("13700000002") });
            // A number whose registration is still pending gets a review notice in place of a
            // token.
            Assert.Contains("审核将会在", (string)reply["Meta"]["ErrorMsg"]);
            var request = new HttpRequestMessage(HttpMethod.Post, "api/v2/User/Test") { Content = new StringContent("{}", System.Text.Encoding.UTF8, "application/json") };
            request.Headers.Add("zjsh_version", "3.2.1");
            // The endpoint returns the zjsh_version header value as a JSON string, quotes
            // included.
            Assert.Equal("\"3.2.1\"", site.Http.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RegistrationChecksTheCaptchaThenUsesIt()
        {
            Assert.Equal(Success, Code(Post("api/v2/Helper/SendCaptcha", new { Phone = "13700000020", Type = 1 })));
            string captcha = CaptchaFromOutbox("13700000020");
            // A wrong code fails, and the correct one still works afterwards, so CheckRegInfo does
            // not use up the captcha.
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/CheckRegInfo", new { PhoneNumber = "13700000020", Captcha = "x" + captcha })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/CheckRegInfo", new { PhoneNumber = "13700000020", Captcha = captcha })));
            var data = new JObject { ["PhoneNumber"] = "13700000020", ["Captcha"] = "x" + captcha, ["PassWord"] = "abc123", ["ConfirmPassWord"] = "abc123", ["WorkerSystemType"] = "1", ["RealName"] = "新师傅", ["IdNumber"] = "330101199001011234" };
            // Sent with two file parts; the bad captcha alone makes AddWorker fail.
            Assert.NotEqual(Success, Code(Upload("api/v2/WorkerInfo/AddWorker", data, 2)));
            data["Captcha"] = captcha;
            Assert.Equal(Success, Code(Upload("api/v2/WorkerInfo/AddWorker", data, 2)));
            // A successful registration writes a submission notice to the outbox.
            Assert.Contains("注册申请已提交", SiteFixture.OutboxLastLine());
        }

        [Fact]
        public void LoginLogoutAndTokenErrors()
        {
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/Login", new { UserName = "13700000001", PassWord = "wrong1" })));
            string token = Login("13700000001");
            Assert.Equal(Success, Code(Post("api/v1/WorkerInfo/Index", new { Token = token })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/LoginOut", new { Token = token })));
            // After LoginOut the token no longer verifies.
            Assert.Equal("失败", (string)Post("api/v2/Helper/VerifyToken", new { Token = token })["Meta"]["ErrorMsg"]);
            var refused = Post("api/v2/WorkerInfo/Index", new { Token = token });
            Assert.Equal("非法token", (string)refused["Meta"]["ErrorMsg"]);
            // A logged-out token and a missing token give the same error code.
            Assert.Equal(Code(refused), Code(Post("api/v2/WorkerInfo/Index", new { })));
        }

        [Fact]
        public void PasswordIsSetCheckedAndReset()
        {
            string token = Login("13700000003");
            // A two-character password is refused.
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/SetPwd", new { Token = token, NewPassWord = "12" })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/SetPwd", new { Token = token, NewPassWord = "abc12345" })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/CheckPassword", new { Token = token, NewPassWord = "abc12345" })));
            // After SetPwd the old password no longer matches.
            Assert.NotEqual(Success, Code(Post("api/v1/WorkerInfo/CheckPassword", new { Token = token, NewPassWord = "123456" })));
            // The reset code is requested without a token, by phone number alone.
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/SendCaptcha", new { clien = "ResetPwd", PhoneNumber = "13700000003" })));
            string captcha = CaptchaFromOutbox("13700000003");
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/CheckResetPwd", new { UserName = "13700000003", Captcha = "0000" + captcha })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/CheckResetPwd", new { UserName = "13700000003", Captcha = captcha })));
            // ResetPwd returns a fresh token, which is then used to put the seed password back.
            var reset = Post("api/v2/WorkerInfo/ResetPwd", new { UserName = "13700000003", Captcha = captcha });
            Assert.Equal(Success, Code(reset));
            string resetToken = (string)reset["Body"]["Token"];
            Assert.Equal(Success, Code(Post("api/v1/WorkerInfo/SetPwd", new { Token = resetToken, NewPassWord = "123456" })));
            // Logging in with the seed password proves it was restored.
            Login("13700000003");
        }

        [Fact]
        public void ProfileChangesShowInIndex()
        {
            string token = Login("13700000001");
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/SetInfo", new { Token = token, DetailedAddress = "文三路1号", WorkLife = "9", EmergencyContact = "张三" })));
            Assert.Equal(Success, Code(Post("api/v1/WorkerInfo/UpdateLocation", new { Token = token, Longitude = "120.1", Latitude = "30.3", Address = "杭州" })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/UpdatePushDeviceID", new { Token = token, DeviceID = "push-1" })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/ClearPushDeviceID", new { Token = token })));
            // Sent as one file part named a.png, so the stored path ends in .png.
            var photo = Upload("api/v2/WorkerInfo/SetPhoto", token);
            Assert.EndsWith(".png", (string)photo["Body"]["ImgPath"]);
            Assert.Equal(Success, Code(Upload("api/v2/WorkerInfo/UploadLifePictures", token)));
            Assert.Equal(Success, Code(Upload("api/v1/WorkerInfo/UploadWorkPictures", token)));
            var index = (JObject)Post("api/v2/WorkerInfo/Index", new { Token = token })["Body"];
            Assert.Equal("文三路1号", (string)index["DetailedAddress"]);
            Assert.Equal("9", (string)index["WorkLife"]);
            Assert.Equal("杭州", (string)index["Location"]);
            Assert.Equal((string)photo["Body"]["ImgPath"], (string)index["UserPhoto"]);
            // The newest life picture comes last; its URL path is requested on the test client to
            // show the file is served.
            string life = (string)index["LifePictures"].Last;
            Assert.Equal(200, (int)site.Http.GetAsync(new System.Uri(life).PathAndQuery.TrimStart('/')).Result.StatusCode);
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/DelLifePicture", new { Token = token, ImageURL = life })));
            // Deleting the same picture again fails because it is already gone.
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/DelLifePicture", new { Token = token, ImageURL = life })));
            Assert.Equal(Success, Code(Post("api/v1/WorkerInfo/DelWorkPicture", new { Token = token, ImageURL = (string)index["WorkPictures"].Last })));
        }

        [Fact]
        public void PhoneNumberChangesAndIsUnique()
        {
            string token = Login("13700000003");
            // A number already held by another worker is refused.
            Assert.NotEqual(Success, Code(Post("api/v2/WorkerInfo/UpdatePhone", new { Token = token, PassWord = "123456", NewPhoneNumber = "13700000001" })));
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/UpdatePhone", new { Token = token, PassWord = "123456", NewPhoneNumber = "13733333333" })));
            string moved = Login("13733333333");
            // Moving back to the original number restores the seed for other tests.
            Assert.Equal(Success, Code(Post("api/v2/WorkerInfo/UpdatePhone", new { Token = moved, PassWord = "123456", NewPhoneNumber = "13700000003" })));
        }

        [Fact]
        public void WorkerTogglesQRCodeAndTags()
        {
            string token = Login("13700000001");
            string first = (string)Post("api/v2/Worker/StartOrSuspendAccept", new { Token = token })["Body"]["Status"];
            // Each call flips the accept status, so two calls in a row return different values.
            Assert.NotEqual(first, (string)Post("api/v2/Worker/StartOrSuspendAccept", new { Token = token })["Body"]["Status"]);
            string call = (string)Post("api/v2/Worker/IsCall", new { Token = token })["Body"]["Status"];
            // The call flag the worker sees matches what the public profile shows without a token.
            Assert.Equal(call, (string)Post("api/v1/Worker/Index", new { WorkerId = 1 })["Body"]["Worker"]["IsCall"]);
            Assert.Equal("张师傅", (string)Post("api/v2/Worker/Index", new { WorkerId = 1, Token = token })["Body"]["Worker"]["Name"]);
            var tags = (JArray)Post("api/v2/Worker/GetWorkerTags", new { WorkerId = 1 })["Body"]["Tags"];
            Assert.Equal(new[] { "手艺好", "准时" }, tags.Select(t => (string)t["TagName"]));
            // the older worker 王师傅 recommends 张师傅 through his QR code, once
            string url = (string)Post("api/v2/Worker/GetQRCode", new { Token = Login("13700000003") })["Body"]["Url"];
            // An altered URL is refused, the exact URL succeeds once, and repeating it is refused.
            Assert.NotEqual(Success, Code(Post("api/v2/Worker/UploadQRCode", new { Token = token, Url = url + "x" })));
            Assert.Equal(Success, Code(Post("api/v2/Worker/UploadQRCode", new { Token = token, Url = url })));
            Assert.NotEqual(Success, Code(Post("api/v2/Worker/UploadQRCode", new { Token = token, Url = url })));
        }

        /// <summary>
        /// A single-file upload whose JSON data holds only the token.
        /// </summary>
        private JObject Upload(string url, string token) => Upload(url, new JObject { ["Token"] = token }, 1);

        private JObject Upload(string url, JObject data, int files)
        {
            var form = new MultipartFormDataContent();
            // The server reads the request fields from the json_data part as JSON text.
            form.Add(new StringContent(data.ToString()), "json_data");
            for (int i = 0; i < files; i++)
                form.Add(new ByteArrayContent(new byte[] { 137, 80, 78, 71 }), "file", "a.png");
            // Blocks on .Result and parses the reply body, without checking the HTTP status code.
            return JObject.Parse(site.Http.PostAsync(url, form).Result.Content.ReadAsStringAsync().Result);
        }
    }
}
