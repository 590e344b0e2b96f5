/*
 * Exercises RedisHelper and CacheHelper against the Redis server they reach, with no mocks. The
 * tests cover string and hash round trips, typed property hashes in database 3, pattern deletes, a
 * JSON cache with expiry, and the two lock helpers. Every key carries the class-wide Id, so keys
 * from separate runs stay apart. The lock test needs its steps in order: the holder must own the
 * lock before the second and third calls are made.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Cache;
using Xunit;

namespace BELVADEX.Caller.Tests.Framework
{
    public class RedisTests : FrameworkTest
    {
        public class Sample
        {
            public string id { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// Created once for the test class and shared by its tests; the "N" format gives 32 hex
        /// digits with no dashes.
        /// </summary>
        private static readonly string Id = Guid.NewGuid().ToString("N");

        [Fact]
        public void StringsHashesAndTypedHashesRoundTrip()
        {
            RedisHelper.InsertStringSync("test:s:" + Id, "值", TimeSpan.FromMinutes(1));
            Assert.Equal("值", RedisHelper.GetStringSync("test:s:" + Id));
            RedisHelper.SetHashDicSync("test:h:" + Id, new Dictionary<string, string> { { "a", "1" } });
            // Field "n" does not exist yet, so one increment is expected to leave it at "1".
            RedisHelper.HashIncrementSync("test:h:" + Id, "n");
            Assert.Equal("1", RedisHelper.GetHashAllSync("test:h:" + Id)["n"]);
            Assert.Null(RedisHelper.GetHashSync("test:h:" + Id, "missing"));
            // Delete<T> in another database removes the whole key there, fields that are no property included.
            RedisHelper.InsertOnePropertySync<Sample>(Id, "Name", "x", 3);
            RedisHelper.InsertOnePropertySync<Sample>(Id, "Extra", "y", 3);
            RedisHelper.DeleteSync<Sample>(Id, 3);
            // typeof(Sample) turns into the nested type's full name,
            // "BELVADEX.Caller.Tests.Framework.RedisTests+Sample", so the key is that name, a dash
            // and Id.
            Assert.False(RedisHelper.ExistsSync(typeof(Sample) + "-" + Id, 3));
            // a typed read of a type whose namespace is not its assembly's name
            RedisHelper.SetHashDicSync("test:t:" + Id, new Dictionary<string, string> { { "id", "test:t:" + Id }, { "Name", "x" } });
            // Get<T> is async; .Result blocks until the hash is read back, and the lowercase "id"
            // field matches Sample's lowercase property.
            Assert.Equal("x", RedisHelper.Get<Sample>("test:t:" + Id).Result.Name);
        }

        [Fact]
        public async Task BatchDeleteRemovesTheKeysOfThePatternOnly()
        {
            foreach (string key in new[] { "test:batch:" + Id + ":a", "test:batch:" + Id + ":b", "test:other:" + Id })
                RedisHelper.InsertStringSync(key, "1", TimeSpan.FromMinutes(1));
            // Three keys were written and the pattern matches the two under "test:batch:", so 2
            // deletions are expected.
            Assert.Equal(2, RedisHelper.DelKeyBatchSync("test:batch:" + Id + ":*"));
            Assert.False(RedisHelper.ExistsSync("test:batch:" + Id + ":a"));
            Assert.True(RedisHelper.ExistsSync("test:other:" + Id));
            // The trailing * also matches nothing, so this pattern removes the key "test:other:" +
            // Id itself.
            Assert.Equal(1, await RedisHelper.DelKeyBatch("test:other:" + Id + "*"));
            Assert.False(RedisHelper.ExistsSync("test:other:" + Id));
        }

        [Fact]
        public void CacheReturnsTheJsonUntilItExpires()
        {
            string key = "test:cache:" + Id;
            CacheHelper.SetCache(key, new { Name = "订单", Count = 2 }, TimeSpan.FromSeconds(3));
            dynamic value = CacheHelper.GetCache(key);
            Assert.Equal("订单", (string)value.Name);
            // A null value is expected neither to clear the entry nor to reset its 3-second
            // expiry, which is why the key is still gone after the sleep.
            CacheHelper.SetCache(key, null, TimeSpan.FromMinutes(1));
            Assert.NotNull(CacheHelper.GetCache(key));
            // 3.3 seconds is past the 3-second expiry from the first SetCache, with 300 ms of
            // margin.
            Thread.Sleep(3300);
            Assert.Null(CacheHelper.GetCache(key));
        }

        [Fact]
        public void LockAdmitsOneHolderAndBlockingWorkWaitsForIt()
        {
            string resource = "test-lock-" + Id;
            var held = new ManualResetEventSlim();
            // The holder signals once it is inside the lock and then keeps it for 1.5 seconds
            // before returning its input, 1.
            var holder = Task.Run(() => RedisHelper.OverlappingWork<int, int>(resource, TimeSpan.FromSeconds(10), x => { held.Set(); Thread.Sleep(1500); return x; }, 1));
            Assert.True(held.Wait(10000));
            // While the lock is held, OverlappingWork is expected to skip the work and return
            // default(int), 0, rather than 2.
            Assert.Equal(0, RedisHelper.OverlappingWork<int, int>(resource, TimeSpan.FromSeconds(10), x => x, 2));
            // BlockingWork may wait up to 6 seconds, longer than the holder's 1.5-second hold, so
            // it gets the lock and returns its input, 3.
            Assert.Equal(3, RedisHelper.BlockingWork<int, int>(resource, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(6), x => x, 3));
            Assert.Equal(1, holder.Result);
        }
    }
}
