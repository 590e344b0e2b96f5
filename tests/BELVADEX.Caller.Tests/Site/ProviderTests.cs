/*
 * Runs the provider search and client favourite endpoints of the running site through the shared
 * SiteFixture, posting JSON bodies and reading Meta.ErrorCode and Body from each reply. Nearby
 * builds every search body from the fixed Hangzhou coordinates, merges the test's own fields over
 * them and asserts success before returning the reply. ClientToken writes a token straight into
 * the token store, so favourites can be checked for a signed-in client, a signed-in worker and an
 * anonymous caller on both v1 and v2 routes. Each test that adds a favourite cancels it again, so
 * the seeded favourites are back in place for the other tests.
 */
using System;
using System.Linq;
using BELVADEX.Caller.Framework.Token;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELVADEX.Caller.Tests.Site
{
    /// <summary>
    /// Nearby providers and the client's favourites (seed.provider.json: near 杭州西湖区 worker 1 and merchants 301 家电维修,
    /// 302 保洁/小时工; worker 302 about 14 km away, worker 301 in 上海; client 1 has collected worker 1 and merchant 302
    /// and praised merchant 302).
    /// </summary>
    [Collection("site")]
    public class ProviderTests
    {
        /// <summary>
        /// Every successful reply carries this ErrorCode; failures are checked against other code
        /// strings.
        /// </summary>
        private const string Success = "0";
        /// <summary>
        /// An anonymous object, so JObject.FromObject gives Latitude and Longitude string
        /// properties that Nearby can merge queries onto.
        /// </summary>
        private static readonly object Hangzhou = new { Latitude = "30.2595", Longitude = "120.1300" };
        /// <summary>
        /// Shared by the "site" collection, so tokens and favourites written by one test are
        /// visible to the others.
        /// </summary>
        private readonly SiteFixture site;

        public ProviderTests(SiteFixture site)
        {
            this.site = site;
        }

        private JObject Post(string url, object body) => site.Post(url, body).Reply;

        private static string Code(JObject reply) => (string)reply["Meta"]["ErrorCode"];

        /// <summary>
        /// Keeps the reply's order, so tests comparing whole arrays also check ordering; a missing
        /// list makes the lookup throw rather than return empty.
        /// </summary>
        private static string[] Ids(JObject reply, string list) => reply["Body"][list].Select(x => (string)x["Id"]).ToArray();

        private JObject Nearby(string version, object query, string token = null)
        {
            var body = JObject.FromObject(Hangzhou);
            // Query properties are added to the coordinates and override any with the same name;
            // for example, { Type = 2, ServiceId = "3" } keeps the Hangzhou point and adds both
            // fields.
            body.Merge(JObject.FromObject(query));
            // With no token the search runs as an anonymous caller.
            if (token != null) body["Token"] = token;
            var reply = Post("api/" + version + "/Provider/Index", body);
            // Only successful searches go through this helper; the failure cases below call Post
            // directly.
            Assert.Equal(Success, Code(reply));
            return reply;
        }

        /// <summary>A client app signs in elsewhere; its token lives in the shared Redis (client 1 is user 3).</summary>
        private static string ClientToken()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a fresh key
            // that cannot clash with another test's token.
            string key = Guid.NewGuid().ToString("N");
            // Stored without any login call; the server resolves this key to user 3, who is client
            // 1.
            new TokenRepository().Add(new Token { Key = key, UserId = 3 });
            return key;
        }

        [Fact]
        public void NearbyProvidersByTextOrServiceTypeWithinTheDistance()
        {
            // default text 小时工, all kinds: worker 302 is beyond 5 km and worker 301 in another city
            var all = Nearby("v1", new { });
            Assert.Contains("1", Ids(all, "Workers"));
            Assert.DoesNotContain("302", Ids(all, "Workers"));
            // Exactly one merchant matches the default text, and it is the cleaning merchant 302.
            Assert.Equal(new[] { "302" }, Ids(all, "Business"));
            Assert.Equal("乐家保洁", (string)all["Body"]["Business"][0]["Name"]);
            // service type list, merchants only
            var byType = Nearby("v2", new { Type = 2, QueryType = 2, ServiceId = "3" });
            Assert.Empty(Ids(byType, "Workers"));
            Assert.Contains("301", Ids(byType, "Business"));
            Assert.DoesNotContain("302", Ids(byType, "Business"));
            // text naming a parent type finds its children (日常保洁, 小时工), workers only
            var byText = Nearby("v2", new { Type = 1, QueryType = 1, QueryStr = "保洁" });
            Assert.Contains("1", Ids(byText, "Workers"));
            Assert.Empty(Ids(byText, "Business"));
            // The same endpoint around the Shanghai point returns only worker 301, so the distance
            // limit is measured from the query point.
            var shanghai = Post("api/v2/Provider/Index", new { Latitude = "31.2200", Longitude = "121.4800" });
            Assert.Equal(new[] { "301" }, Ids(shanghai, "Workers"));
            // no location: the address cannot be resolved (v1 result2Failed, v2 ADDRESS_PARSE_ERROR)
            Assert.Equal("1204", Code(Post("api/v1/Provider/Index", new { Type = 0 })));
            Assert.Equal("1004", Code(Post("api/v2/Provider/Index", new { Type = 0 })));
        }

        [Fact]
        public void TokenIsOptionalAndShowsTheClientsFavouritesAndPraises()
        {
            var anonymous = Nearby("v2", new { });
            Assert.Equal("0", (string)anonymous["Body"]["Workers"][0]["IsFavorite"]);
            // FavoriteCount is 1 even for an anonymous caller, because it counts collections by
            // clients, not by the viewer.
            Assert.Equal("1", (string)anonymous["Body"]["Business"][0]["FavoriteCount"]);
            string token = ClientToken();
            var client = Nearby("v1", new { }, token);
            Assert.Equal("1", (string)client["Body"]["Workers"][0]["IsFavorite"]);
            Assert.Equal("1", (string)client["Body"]["Business"][0]["IsFavorite"]);
            Assert.Equal("1", (string)client["Body"]["Business"][0]["IsPraise"]);
            // the worker profile shows them to the viewing client in v1 and v2
            Assert.Equal("1", (string)Post("api/v1/Worker/Index", new { WorkerId = 1, Token = token })["Body"]["Worker"]["IsFavorite"]);
            Assert.Equal("1", (string)Post("api/v2/Worker/Index", new { WorkerId = 1, Token = token })["Body"]["Worker"]["IsFavorite"]);
            // Without a token, the same profile reports the worker as not collected.
            Assert.Equal("0", (string)Post("api/v2/Worker/Index", new { WorkerId = 1 })["Body"]["Worker"]["IsFavorite"]);
            // a signed-in worker (user 1 has no client record) searches and views as anonymous
            string workerToken = Guid.NewGuid().ToString("N");
            // User 1 has a valid token but no client record, so both versions must treat it as
            // anonymous.
            new TokenRepository().Add(new Token { Key = workerToken, UserId = 1 });
            foreach (string version in new[] { "v1", "v2" })
            {
                Assert.Equal("0", (string)Nearby(version, new { }, workerToken)["Body"]["Workers"][0]["IsFavorite"]);
            }
            Assert.Equal("0", (string)Post("api/v1/Worker/Index", new { WorkerId = 1, Token = workerToken })["Body"]["Worker"]["IsFavorite"]);
        }

        [Fact]
        public void ClientCollectsAndCancelsAWorker()
        {
            string token = ClientToken();
            // Type 1 collects and Type 2 cancels, on both v1 and v2 routes.
            Assert.Equal(Success, Code(Post("api/v1/ClientFavorites/Worker", new { Token = token, Id = 302, Type = 1 })));
            var again = Post("api/v1/ClientFavorites/Worker", new { Token = token, Id = 302, Type = 1 });
            // A second collect is refused with 1042 and the message 已收藏.
            Assert.Equal("1042", Code(again)); // Fial_RequestFaile
            Assert.Equal("已收藏", (string)again["Meta"]["ErrorMsg"]);
            var list = Post("api/v2/ClientFavorites/WorkerList", new { Token = token });
            // The new favourite 302 is listed before the seeded worker 1, and the assertion fixes
            // that order.
            Assert.Equal(new[] { "302", "1" }, list["Body"]["WorkerFavoritesList"].Select(x => (string)x["Id"]).ToArray());
            Assert.Equal(Success, Code(Post("api/v2/ClientFavorites/Worker", new { Token = token, Id = 302, Type = 2 })));
            // A second cancel on v2 is refused with 1012.
            Assert.Equal("1012", Code(Post("api/v2/ClientFavorites/Worker", new { Token = token, Id = 302, Type = 2 }))); // BizError 未收藏
            // After the cancel only the seeded favourite is left, which restores the seed state
            // for other tests.
            Assert.Equal(new[] { "1" }, Post("api/v1/ClientFavorites/WorkerList", new { Token = token })["Body"]["WorkerFavoritesList"].Select(x => (string)x["Id"]).ToArray());
        }

        [Fact]
        public void ClientCollectsAndCancelsABusiness()
        {
            string token = ClientToken();
            // Without a token the request is refused with the invalid-token message before the Id
            // is looked at.
            Assert.Equal("非法token", (string)Post("api/v2/ClientFavorites/Business", new { Id = 301, Type = 1 })["Meta"]["ErrorMsg"]);
            Assert.Equal(Success, Code(Post("api/v2/ClientFavorites/Business", new { Token = token, Id = 301, Type = 1 })));
            var list = Post("api/v1/ClientFavorites/BusinessList", new { Token = token })["Body"]["BusinessFavoritesList"];
            // The new merchant 301 is listed before the seeded 302.
            Assert.Equal(new[] { "301", "302" }, list.Select(x => (string)x["Id"]).ToArray());
            Assert.Equal("1", (string)list[0]["IsFavorite"]);
            Assert.Equal(Success, Code(Post("api/v1/ClientFavorites/Business", new { Token = token, Id = 301, Type = 2 })));
            // A second cancel on the v1 business route gives 1042, unlike the 1012 of the v2
            // worker route.
            Assert.Equal("1042", Code(Post("api/v1/ClientFavorites/Business", new { Token = token, Id = 301, Type = 2 })));
            Assert.Equal(new[] { "302" }, Post("api/v2/ClientFavorites/BusinessList", new { Token = token })["Body"]["BusinessFavoritesList"].Select(x => (string)x["Id"]).ToArray());
        }
    }
}
