/*
 * Exercises TokenRepository directly rather than over HTTP. Adding a second token for a user makes
 * the first key unresolvable, and Delete removes a key. Unknown keys return null from both First
 * and FirstAppToken. A token added with WapAdd is found and removed through the same First and
 * Delete calls. A token lapses after Interval unless a lookup renews it.
 */
using System;
using System.Threading;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    public class TokenTests : FrameworkTest
    {
        [Fact]
        public void AddFirstDeleteAndANewLoginReplacesTheOldToken()
        {
            var tokens = new TokenRepository();
            // A random six-digit user id makes it unlikely that a token stored for the same user
            // by an earlier run is found.
            int userId = new System.Random().Next(100000, 999999);
            string first = Utility.MD5Encrypt("a" + userId), second = Utility.MD5Encrypt("b" + userId);
            tokens.Add(new Token { Key = first, UserId = userId });
            Assert.Equal(userId, tokens.First(first).UserId);
            tokens.Add(new Token { Key = second, UserId = userId });
            Assert.Null(tokens.First(first));
            tokens.Delete(second);
            Assert.Null(tokens.First(second));
            Assert.Null(tokens.First("unknown-token"));
            Assert.Null(tokens.FirstAppToken("unknown-token"));
            // WAP tokens live in their own database, and logging out removes them there.
            tokens.WapAdd(new Token { Key = "WAP_" + first, UserId = userId });
            Assert.Equal(userId, tokens.First("WAP_" + first).UserId);
            tokens.Delete("WAP_" + first);
            Assert.Null(tokens.First("WAP_" + first));
        }

        [Fact]
        public void TokenExpiresAfterItsIntervalUnlessRenewed()
        {
            var tokens = new TokenRepository { Interval = 4 };
            string key = Guid.NewGuid().ToString("N");
            tokens.Add(new Token { Key = key, UserId = 7 });
            // With Interval 4, which the sleeps treat as seconds, 2.3 s after Add less than half
            // the lifetime is left, so this First renews the token.
            Thread.Sleep(2300);
            // Less than half the lifetime left: First slides the expiry forward.
            Assert.NotNull(tokens.First(key));
            // At 4.6 s after Add the original 4 s lifetime has passed, so the token is only still
            // found because of the renewal at 2.3 s.
            Thread.Sleep(2300);
            Assert.NotNull(tokens.First(key));
            // After 4.5 s more with no lookup, the lifetime set by the last renewal has passed, so
            // First returns null.
            Thread.Sleep(4500);
            Assert.Null(tokens.First(key));
        }
    }
}
