/*
 * Checks the site's routing and shared request handling: enum and update-info actions under v1, v2
 * and the merchant route, 404 for routes that do not exist, the error reply when an action throws,
 * and the CORS preflight headers. All calls go through the shared fixture's Post or its
 * HttpClient.
 */
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    [Collection("site")]
    public class StartJobsTests
    {
        private readonly SiteFixture site;

        public StartJobsTests(SiteFixture site)
        {
            this.site = site;
        }

        [Fact]
        public void EnumListsInBothVersions()
        {
            // v1 returns the enum as a bare array of values; v2 wraps it in BloodTypeEnum with Key
            // fields.
            var v1 = site.Post("api/v1/Enum/GetBloodTypeEnum", new { }).Reply;
            Assert.Equal("0", (string)v1["Meta"]["ErrorCode"]);
            Assert.Equal("A型", (string)v1["Body"][0]["Value"]);
            var v2 = site.Post("api/v2/Enum/GetBloodTypeEnum", new { }).Reply;
            Assert.Equal("1", (string)v2["Body"]["BloodTypeEnum"][0]["Key"]);
            var education = site.Post("api/v2/Enum/GetEducationEnum", new { }).Reply;
            Assert.Equal("本科", (string)education["Body"][5]["Value"]);
            // The v1 education list has 8 entries.
            Assert.Equal(8, ((Newtonsoft.Json.Linq.JArray)site.Post("api/v1/Enum/GetEducationEnum", new { }).Reply["Body"]).Count);
        }

        [Fact]
        public void AndroidUpdateReadsTheVersionSettings()
        {
            Assert.Equal("2.1.0", (string)site.Post("api/v1/Helper/AndroidUpdate", new { }).Reply["Body"]["UpdateInfo"]["apk_version"]);
            Assert.Equal("2.1.0", (string)site.Post("api/v2/Helper/AndroidUpdate", new { }).Reply["Body"]["UpdateInfo"]["apk_version"]);
            // The merchant route reads its own version setting, 1.5.0, apart from the worker app's
            // 2.1.0.
            var merchant = site.Post("api/merchant/v1/MerchantHelper/AndroidUpdate", new { }).Reply;
            Assert.Equal("0", (string)merchant["Meta"]["ErrorCode"]);
            Assert.Equal("1.5.0", (string)merchant["Body"]["UpdateInfo"]["apk_version"]);
        }

        [Fact]
        public void UnknownControllerOrVersionIsNotFoundAndTheSiteGoesOn()
        {
            // An unknown controller, an unknown version v3 and a worker controller under the
            // merchant route all give 404.
            Assert.Equal(404, site.Post("api/v1/NoSuch/Index", new { }).Status);
            Assert.Equal(404, site.Post("api/v3/Enum/GetBloodTypeEnum", new { }).Status);
            Assert.Equal(404, site.Post("api/merchant/v1/Enum/GetBloodTypeEnum", new { }).Status);
            // A normal call afterwards still succeeds, so the failed routes left the site serving.
            Assert.Equal("0", (string)site.Post("api/v1/Enum/GetBloodTypeEnum", new { }).Reply["Meta"]["ErrorCode"]);
        }

        [Fact]
        public void AnExceptionInAnActionGetsTheSystemErrorReply()
        {
            // GetServiceUnitEx with an empty body throws inside the action; the reply is HTTP 500
            // with code 1001 and the message 系统错误.
            var (status, reply) = site.Post("api/v2/Helper/GetServiceUnitEx", new { });
            Assert.Equal(500, status);
            Assert.Equal("1001", (string)reply["Meta"]["ErrorCode"]);
            Assert.Equal("系统错误", (string)reply["Meta"]["ErrorMsg"]);
        }

        [Fact]
        public void CorsHeadersFollowTheConfiguredOrigins()
        {
            // An OPTIONS preflight from an outside origin must be answered with any origin allowed
            // and POST as the allowed method.
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Options, "api/v1/Enum/GetBloodTypeEnum");
            request.Headers.Add("Origin", "http://app.test");
            request.Headers.Add("Access-Control-Request-Method", "POST");
            var response = site.Http.SendAsync(request).Result;
            Assert.Equal("*", string.Join(",", response.Headers.GetValues("Access-Control-Allow-Origin")));
            Assert.Equal("POST", string.Join(",", response.Headers.GetValues("Access-Control-Allow-Methods")));
        }
    }
}
