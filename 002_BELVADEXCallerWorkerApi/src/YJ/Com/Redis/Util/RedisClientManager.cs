/*
 * Wraps the configured Redis database, RedisDbNum, for a fixed-window rate limit and for
 * JSON-serialised cache entries. The database handle is fetched again on each call.
 */
using System;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Cache;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace YJ.Com.Redis.Util
{
    /// <summary>
    /// Redis 客户端：限流与 JSON 缓存（库 RedisDbNum）
    /// </summary>
    public static class RedisClientManager
    {
        public static RedisClient GetClient()
        {
            // Gives a client without a counter key, for use with the cache methods.
            return new RedisClient(null);
        }

        /// <summary>
        /// 限流用的客户端：key 为限流的计数键
        /// </summary>
        public static RedisClient GetClient(string key)
        {
            return new RedisClient(key);
        }
    }

    public class RedisClient
    {
        private readonly string key;

        internal RedisClient(string key)
        {
            this.key = key;
        }

        private static IDatabase Db => RedisHelper.Manager.GetDatabase(ConfigService.RedisDbNum);

        /// <summary>
        /// 限流：窗口（seconds 秒，从第一次访问算起）内至多放行 count 次
        /// </summary>
        public bool IsAllowed(int count, int seconds)
        {
            // Every call adds one, rejected calls included. Only the first increment sets the
            // expiry, so the window starts at the first hit. With 5 calls per 60 seconds, calls 1
            // to 5 pass and later calls fail until the key expires.
            long times = Db.StringIncrement(key);
            if (times == 1)
            {
                Db.KeyExpire(key, TimeSpan.FromSeconds(seconds));
            }
            return times <= count;
        }

        public bool IsSet(string cacheKey)
        {
            return Db.KeyExists(cacheKey);
        }

        public T GetDeserialized<T>(string cacheKey)
        {
            string value = Db.StringGet(cacheKey);
            // A missing key gives default(T) without deserialising.
            return value == null ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }

        public void Set<T>(string cacheKey, T value, TimeSpan expiresIn)
        {
            // The value is stored as JSON text, with the given expiry.
            Db.StringSet(cacheKey, JsonConvert.SerializeObject(value), expiresIn);
        }
    }
}
