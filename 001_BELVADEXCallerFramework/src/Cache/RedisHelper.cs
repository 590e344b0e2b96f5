/*
 * Wraps one shared StackExchange.Redis connection in static helpers for hashes, lists, sets,
 * sorted sets, strings, pub/sub, Lua scripts, transactions and RedLock locks, most of them in an
 * async form and a blocking Sync form. The data methods first call GetDB. GetDB reads Manager,
 * which lazily opens the connection under a double-checked lock, and then picks the database from
 * the given index or the configured default. When GetDB yields null, a method returns a sentinel
 * such as -1, false, null, string.Empty or RedisValue.Null and sends nothing. Objects are kept as
 * hashes with one field per public property and read back by reflection through a fixed set of
 * type conversions. The lock helpers build their own RedLock endpoint list from the same host
 * setting and prefix resource names with LOCK_.
 */
using Newtonsoft.Json;
using RedLockNet.SERedis;
using RedLockNet.SERedis.Configuration;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Log;

namespace BELVADEX.Caller.Framework.Cache
{
    /// <summary>
    /// StackExchange.Redis的实体类数据读写封闭操作类，读写实体对象。
    /// 写成静态方法、静态类，有两个原因：
    /// 1 使用方便。
    /// 2 防止客户端重复创建对象的实例，对于以后的调试和修改都带来了方便。
    /// </summary>
    public static class RedisHelper
    {
        /// <summary>
        /// Guards only the first creation of the shared multiplexer in Manager. The RedLock
        /// endpoint uses its own lock object.
        /// </summary>
        static object _locker = new object();

        #region 连接管理

        /// <summary>
        /// The single multiplexer used by every data, pub/sub and script call here. It is null
        /// until Manager first runs and is not reassigned after that.
        /// </summary>
        private static ConnectionMultiplexer redis = null;
        /// <summary>
        /// Hands out the shared multiplexer and creates it on first access. All callers share the
        /// same instance, so nothing here should dispose it.
        /// </summary>
        public static ConnectionMultiplexer Manager
        {
            get
            {
                if (redis == null)
                {
                    lock (_locker)
                    {
                        // A second check inside the lock lets a thread that waited while another
                        // was connecting reuse that connection instead of opening a second one.
                        if (redis == null)
                        {
                            // Blocks the calling thread on the async connect through Result. The
                            // first caller pays the full connect time, including callers coming
                            // from the async methods.
                            redis = GetManager().Result;
                            return redis;
                        }
                    }
                }
                return redis;
            }
        }

        /// <summary>
        /// 异步获取连接管理器
        /// </summary>
        /// <returns>Task 统一管理器</returns>
        private static Task<ConnectionMultiplexer> GetManager(string connectionString = null)
        {
            // A null or empty argument falls back to the configured host string. Manager calls
            // this without an argument, so the configured value is the one used.
            if (string.IsNullOrEmpty(connectionString))
                connectionString = ConfigService.RedisHost;

            // The try covers exceptions raised while starting ConnectAsync. A failure of the
            // connection attempt itself is carried by the returned task, so it surfaces where
            // Manager reads Result.
            try
            {
                return ConnectionMultiplexer.ConnectAsync(connectionString);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here. The stack trace is not recorded.
                ErrorLog.Write(ex.Message);
                return null;
            }
        }

        #endregion 连接管理

        #region 插入数据

        /// <summary>
        /// 插入单条数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="id">插入的id,唯一，建议格式：id</param>
        /// <param name="obj">插入对象</param>
        public static async Task Insert<T>(string id, T obj, int? dbIndex = null)
        {
            // Builds the key as the type's full name, a dash and the id. For example, type
            // My.Ns.User with id "42" gives "My.Ns.User-42". Delete, InsertOneProperty and their
            // Sync forms build the same key.
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;
            Type type = typeof(T);

            StringBuilder sb = new StringBuilder();
            sb.Append(type.ToString());
            sb.Append("-");
            sb.Append(id);

            string key = sb.ToString();
            // Type.GetProperties returns the public properties. Each one becomes one hash field
            // named exactly like the property.
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                var val = pi.GetValue(obj);
                // Null values, and values whose ToString is empty, are skipped. Such properties
                // are neither written nor cleared, so a field stored by an earlier insert keeps
                // its old value.
                if (val != null && val.ToString().Length > 0)
                {
                    // Sends one HSET per property with FireAndForget. The await completes without
                    // waiting for the server's reply, so no write result or server error comes
                    // back to the caller.
                    await db.HashSetAsync(key, pi.Name, pi.GetValue(obj).ToString(), flags: CommandFlags.FireAndForget);
                }
            }
        }

        /// <summary>
        /// 插入一个属性
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="id">插入的id,唯一，建议格式：id</param>
        /// <param name="pro">插入对象属性名</param>
        /// <param name="val">插入对象属性值</param>
        public static async Task InsertOneProperty<T>(string id, string pro, string val, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;
            Type type = typeof(T);

            StringBuilder sb = new StringBuilder();
            sb.Append(type.ToString());
            sb.Append("-");
            sb.Append(id);

            string key = sb.ToString();
            // Writes a single field into the same "{type}-{id}" hash that Insert uses. pro is not
            // checked against T's properties, so any field name is accepted and stored.
            await db.HashSetAsync(key, pro, val, flags: CommandFlags.FireAndForget);
        }

        #endregion 插入数据

        #region 删除数据

        /// <summary>
        /// 删除对象
        /// </summary>
        public static async Task Delete<T>(string id, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;
            Type type = typeof(T);

            StringBuilder sb = new StringBuilder();
            sb.Append(type.ToString());
            sb.Append("-");
            sb.Append(id);

            string key = sb.ToString();
            // Removes every property field one by one before the key itself. The DeleteKey call
            // alone would already drop all fields, including fields that match no property.
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                await db.HashDeleteAsync(key, pi.Name, flags: CommandFlags.FireAndForget);
            }
            await DeleteKey(key, dbIndex);
        }

        #endregion 删除数据

        #region 查找数据

        /// <summary>
        /// Unlike Insert, this takes the full Redis key rather than an id, so callers must pass the
        /// "{type}-{id}" form if they want Insert's data. The result depends on the id check below.
        /// </summary>
        public async static Task<T> Get<T>(string key, int? dbIndex = null) where T : class
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return default(T);

            Type type = typeof(T);
            T obj = null;
            try
            {
                // The instance is created from the type's own assembly; any failure is logged and
                // rethrown rather than returning null.
                obj = (T)type.Assembly.CreateInstance(type.ToString());
            }
            catch (Exception ex)
            {
                ErrorLog.Write("Redis: Task<T> Get<T>",ex);
                throw;
            }

            bool hasValue = false;
            // Reads the whole hash with HGETALL. A missing key gives an empty array, so the loop
            // does nothing and hasValue stays false.
            HashEntry[] hashEntrys = await db.HashGetAllAsync(key);
            foreach (HashEntry he in hashEntrys)
            {
                // Type.GetProperty matches the field name case-sensitively. Fields with no public
                // property of that exact name are ignored.
                PropertyInfo pi = type.GetProperty(he.Name);
                if (pi != null)
                {
                    RedisValue rv = he.Value;

                    // A nullable type and its plain form share one conversion. For example, an
                    // int? property with stored text "7" receives 7. Any other property type
                    // receives the raw string, so that branch only fits string properties;
                    // SetValue throws for types such as Guid or enums.
                    Type rvtype = pi.PropertyType;
                    if (rvtype == typeof(int) || rvtype == typeof(int?))
                        pi.SetValue(obj, Convert.ToInt32(rv));
                    else if (rvtype == typeof(long) || rvtype == typeof(long?))
                        pi.SetValue(obj, Convert.ToInt64(rv));
                    else if (rvtype == typeof(ulong) || rvtype == typeof(ulong?))
                        pi.SetValue(obj, Convert.ToUInt64(rv));
                    else if (rvtype == typeof(decimal) || rvtype == typeof(decimal?))
                        pi.SetValue(obj, Convert.ToDecimal(rv));
                    else if (rvtype == typeof(DateTime) || rvtype == typeof(DateTime?))
                        pi.SetValue(obj, Convert.ToDateTime(rv));
                    else if (rvtype == typeof(bool) || rvtype == typeof(bool?))
                        pi.SetValue(obj, Convert.ToBoolean(rv));
                    else
                        pi.SetValue(obj, rv.ToString());

                    // hasValue becomes true only when the hash has a field named exactly "id"
                    // whose text equals the whole key passed in. For example, key "Order-5" needs
                    // a stored id field of "Order-5".
                    if (he.Name.Equals("id") && he.Value.ToString().Equals(key))
                        hasValue = true;
                }
            }
            // Without that match, the key is deleted and null is returned. A read therefore
            // removes any hash that lacks such an id field, including ones written by Insert whose
            // id property differs from the key.
            if (!hasValue)
            {
                await DeleteKey(key, dbIndex);
                return default(T);
            }
            return obj;
        }

        #endregion 查找数据

        #region 链表（消息队列）

        /// <summary>
        /// 插入单条消息
        /// </summary>
        public async static Task<long> InsertList(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Appends at the tail with RPUSH. Because of FireAndForget, the client does not wait
            // for the reply, and the value returned is the library's default rather than the list
            // length.
            return await db.ListRightPushAsync(key, value, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 在List的最左侧插入一个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static async Task<long> ListLeftPush(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            //返回：在 执行PUSH操作后的 list的长度
            return await db.ListLeftPushAsync(key, value);
        }

        /// <summary>
        /// 在List的最右侧插入一个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static async Task<long> ListRightPush(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            //返回：在 执行PUSH操作后的 list的长度
            return await db.ListRightPushAsync(key, value);
        }

        /// <summary>
        /// 在List的最左侧插入多个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static async Task<long> ListLeftPush(string key, string[] values, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Sends all values in one LPUSH, so the last element of values ends up at the head.
            // For example, ["a","b","c"] pushed onto an empty list reads back as c, b, a.
            RedisValue[] redisValues = values.Select(v => (RedisValue)v).ToArray();
            return await db.ListLeftPushAsync(key, redisValues);
        }

        /// <summary>
        /// 在List的最右侧插入多个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static async Task<long> ListRightPush(string key, string[] values, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            RedisValue[] redisValues = values.Select(v => (RedisValue)v).ToArray();
            // Sends all values in one RPUSH, so their order is kept at the tail. For example,
            // ["a","b","c"] pushed onto [x] gives x, a, b, c.
            return await db.ListRightPushAsync(key, redisValues);
        }

        /// <summary>
        /// 移除指定ListId的内部List的值
        /// 当一条数据消费完以后，必须要删除这条数据
        /// </summary>
        public async static Task<long> DeleteList(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // count 0 tells LREM to remove every element equal to value, not just the first. The
            // removal count is not waited for, because of FireAndForget.
            return await db.ListRemoveAsync(key, value, count: 0, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 出站，获取集合中的数据
        /// </summary>
        public static async Task<RedisValue[]> GetList(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // The default range 0..-1 returns the whole list. A missing key gives an empty array,
            // and null is returned only when GetDB fails.
            return await db.ListRangeAsync(key);
        }

        /// <summary>
        /// 根据key获取List集合,反序列化成List<string>
        /// offlinemessageshashid id  一般是发送方id
        /// </summary>
        /// <param name="key">队列key</param>
        public static async Task<IEnumerable<string>> GetListString(string key, long start = 0, long stop = -1, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // start and stop are inclusive indexes, and negative values count from the end. The
            // defaults 0 and -1 read everything; for example, 0 and 9 return at most the first ten
            // items.
            var list = await db.ListRangeAsync(key, start, stop);
            if (list != null && list.Length > 0)
            {
                return list.Select(v => (string)v).ToList();
            }
            // An empty or missing list returns null rather than an empty sequence, so callers must
            // check for null as well as handle items.
            return null;
        }

        #endregion 链表（消息队列）

        #region 集合

        /// <summary>
        /// 写入
        /// </summary>
        public static async Task<bool> InsertSet(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // SADD leaves the set unchanged when the member already exists. The returned bool is
            // the FireAndForget default, not the server's answer.
            return await db.SetAddAsync(key, value, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 删除集合的一个值
        /// </summary>
        public static async Task<bool> DeleteSet(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Removes one member with SREM. A missing member or key is simply ignored by the
            // server.
            return await db.SetRemoveAsync(key, value, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 删除集合的多个值。
        /// 返回：成功删除的 键 数量。如果某个键不存在，那么这个键会被自动忽略。
        /// </summary>
        public static async Task<long> DeleteSet(string key, RedisValue[] values, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Removes all given members in one SREM. The count is not waited for, because of
            // FireAndForget.
            return await db.SetRemoveAsync(key, values, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 获取集合
        /// </summary>
        public static async Task<RedisValue[]> GetSet(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Returns every member via SMEMBERS in no defined order. A missing key gives an empty
            // array.
            return await db.SetMembersAsync(key);
        }

        /// <summary>
        /// 弹出集合中的一个数据
        /// </summary>
        public static async Task<RedisValue> PopSet(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return RedisValue.Null;

            // SPOP removes and returns one random member. An empty or missing set yields
            // RedisValue.Null, the same value returned when GetDB fails.
            return await db.SetPopAsync(key);
        }

        #endregion 集合

        #region 字符串

        public static async Task<bool> InsertString(string key, string val, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // SET replaces any existing value and stores it with no timeout.
            return await db.StringSetAsync(key, val, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 保存一个带过期时间的值
        /// </summary>
        public static async Task<bool> InsertString(string key, string val, TimeSpan ts, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // ts is a relative lifetime. For example, TimeSpan.FromMinutes(5) makes the key vanish
            // five minutes after the write.
            return await db.StringSetAsync(key, val, ts, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 得到一个字符串的值
        /// </summary>
        public static async Task<string> GetString(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // The implicit RedisValue-to-string conversion turns a missing key into null.
            return await db.StringGetAsync(key);
        }

        #endregion 字符串

        #region 有序集合

        /// <summary>
        /// 写入
        /// </summary>
        public static async Task<bool> InsertSortedSet(string key, string val, double score, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // ZADD adds the member, or replaces the score of an existing member.
            return await db.SortedSetAddAsync(key, val, score, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 读取
        /// </summary>
        public static async Task<SortedSetEntry[]> GetSortedSet(string key, long start, long stop, Order order, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // start and stop are inclusive ranks, and negative values count from the end. With
            // Order.Descending, rank 0 is the highest score, so 0..2 returns the top three with
            // their scores.
            return await db.SortedSetRangeByRankWithScoresAsync(key, start, stop, order);
        }

        /// <summary>
        /// 获取sortedset Rank
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">val</param>
        /// <param name="order">排序状态</param>
        public static async Task<long?> GetSortedSetRank(string key, string val, Order order, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Returns the member's zero-based rank in the chosen order. The result is null when
            // the member or key is missing, and also when GetDB fails.
            return await db.SortedSetRankAsync(key, val, order);
        }

        /// <summary>
        /// 删除集合的一个值
        /// </summary>
        public static async Task<bool> DeleteSortedSet(string key, string val, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Removes one member with ZREM. The result is the FireAndForget default.
            return await db.SortedSetRemoveAsync(key, val, flags: CommandFlags.FireAndForget);
        }

        #endregion 有序集合

        #region 字符串

        /// <summary>
        /// 保存数据
        /// 返回新值
        /// </summary>
        public static async Task<double> InsertNumber(string key, double val, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Adds val to the stored number with INCRBYFLOAT and returns the new total; a missing
            // key counts as 0. For example, stored "2.5" with val 1 returns 3.5. A stored value
            // that is not a number makes the server reject the command.
            return await db.StringIncrementAsync(key, val);
        }

        #endregion 字符串

        #region hash

        /// <summary>
        /// 写入
        /// </summary>
        public static async Task<bool> SetHash(string key, string hashField, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Waits for HSET. It returns true when the field was newly created and false when an
            // existing field was overwritten.
            return await db.HashSetAsync(key, hashField, value);
        }

        /// <summary>
        /// 写入
        /// </summary>
        public static async Task SetHashDic(string key, Dictionary<string, string> hashFields, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;

            // This check runs after GetDB, so an empty dictionary still opens the lazy connection
            // but sends no command.
            if (hashFields == null || hashFields.Count == 0) return;

            HashEntry[] hashEntries = hashFields.Select(f => new HashEntry(f.Key, f.Value)).ToArray();
            // All pairs go to the server in a single multi-field hash set call.
            await db.HashSetAsync(key, hashEntries);
        }

        public static async Task<string> GetHash(string key, string hashField, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return string.Empty;

            // Returns the field's text. A failed GetDB returns string.Empty rather than null.
            return (await db.HashGetAsync(key, hashField)).ToString();
        }

        public static async Task<Dictionary<string, string>> GetHashDic(string key, string[] hashFields, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null || hashFields == null || hashFields.Length == 0) return null;

            // HMGET returns one value per requested field in the same order. That ordering is what
            // lets the loop pair values[i] with hashFields[i].
            RedisValue[] keys = hashFields.Select(f => (RedisValue)f).ToArray();
            RedisValue[] values = await db.HashGetAsync(key, keys);
            if (values == null || values.Length == 0) return null;

            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < values.Length; i++)
            {
                // Fields missing in Redis come back as null strings in the dictionary. A field
                // name repeated in hashFields makes Dictionary.Add throw ArgumentException.
                result.Add(hashFields[i], values[i]);
            }
            return result;
        }

        /// <summary>
        /// 返回Hash中储存的所有field以及对应的值
        /// </summary>
        public static async Task<Dictionary<string, string>> GetHashAll(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // A missing key gives an empty array, which this method reports as null rather than an
            // empty dictionary.
            HashEntry[] hashEntries = await db.HashGetAllAsync(key);
            if (hashEntries != null && hashEntries.Length > 0)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (var hashEntry in hashEntries)
                {
                    // Field names are unique within a Redis hash, so Add cannot meet a duplicate
                    // here.
                    dic.Add(hashEntry.Name, hashEntry.Value);
                }
                return dic;
            }
            return null;
        }

        public static async Task<long> HashIncrement(string key, string hashField, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // HINCRBY adds 1. A missing field starts at 0, so the first call returns 1.
            return await db.HashIncrementAsync(key, hashField);
        }

        #endregion hash

        #region 发布订阅

        /// <summary>
        /// Redis发布订阅  订阅
        /// </summary>
        public static async Task Subscribe(string channel, Action<string, string> handler)
        {
            var sub = GetSubscriber();
            // The handler runs on the thread pool via Task.Run, so the library's message callback
            // returns at once. The channel and message are passed to the handler as strings.
            await sub.SubscribeAsync(channel, (c, v) => Task.Run(() => handler.Invoke(c, v)));
        }

        /// <summary>
        /// Redis发布订阅  发布
        /// </summary>
        public static async Task<long> Publish(string channel, string message)
        {
            // Returns the number of subscribers that received the message, as reported by PUBLISH.
            return await GetSubscriber().PublishAsync(channel, message);
        }

        #endregion 发布订阅

        #region 同步方法

        /// <summary>
        /// 插入单条数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="key">插入的key</param>
        /// <param name="obj">插入对象</param>
        public static void InsertSync<T>(string key, T obj, long? expire = null, int? dbIndex = null)
        {
            // key is used exactly as given, with no type prefix, unlike Insert. GetSync with the
            // same key reads the hash back.
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;

            Type type = typeof(T);
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                var val = pi.GetValue(obj);
                if (val != null && val.ToString().Length > 0)
                {
                    db.HashSet(key, pi.Name, pi.GetValue(obj).ToString(), flags: CommandFlags.FireAndForget);
                    // The timeout is reapplied after every field written; expire is in
                    // milliseconds, so 30000 gives 30 seconds. With no expire, the null TimeSpan
                    // makes the client clear any timeout already on the key. If no property is
                    // written, the timeout is left untouched.
                    db.KeyExpire(key, expire.HasValue ? TimeSpan.FromMilliseconds(expire.Value) : (TimeSpan?)null, flags: CommandFlags.FireAndForget);
                }
            }
        }

        /// <summary>
        /// 插入一个属性
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="id">插入的id,唯一，建议格式：id</param>
        /// <param name="pro">插入对象属性名</param>
        /// <param name="val">插入对象属性值</param>
        public static void InsertOnePropertySync<T>(string id, string pro, string val, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;
            Type type = typeof(T);

            StringBuilder sb = new StringBuilder();
            sb.Append(type.ToString());
            sb.Append("-");
            sb.Append(id);

            string key = sb.ToString();
            // Blocking counterpart of InsertOneProperty, writing into the same "{type}-{id}" hash
            // with FireAndForget.
            db.HashSet(key, pro, val, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        public static void DeleteSync<T>(string id, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;

            Type type = typeof(T);

            StringBuilder sb = new StringBuilder();
            sb.Append(type.ToString());
            sb.Append("-");
            sb.Append(id);

            string key = sb.ToString();
            PropertyInfo[] pis = type.GetProperties();
            foreach (PropertyInfo pi in pis)
            {
                // Deletes the fields and then the whole key, as Delete does, but with blocking
                // calls.
                db.HashDelete(key, pi.Name, flags: CommandFlags.FireAndForget);
            }
            DeleteKeySync(key, dbIndex);
        }

        /// <summary>
        /// Unlike Get, this checks no id field. Any non-empty hash at key is mapped onto a new T.
        /// Activator.CreateInstance needs a public parameterless constructor.
        /// </summary>
        public static T GetSync<T>(string key, int? dbIndex = null) where T : class
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            Type type = typeof(T);
            T obj = System.Activator.CreateInstance(type) as T;
            HashEntry[] hashEntrys = db.HashGetAll(key);
            if (hashEntrys == null)
                return null;
            // An empty result, which is what a missing key returns, deletes that key and returns
            // null.
            if (!hashEntrys.Any())
            {
                DeleteKeySync(key, dbIndex);
                return null;
            }
            foreach (HashEntry he in hashEntrys)
            {
                PropertyInfo pi = type.GetProperty(he.Name);
                if (pi != null)
                {
                    RedisValue rv = he.Value;

                    Type rvtype = pi.PropertyType;
                    // Uses the same conversion table as Get. Properties of an unlisted non-string
                    // type make SetValue throw.
                    if (rvtype == typeof(int) || rvtype == typeof(int?))
                        pi.SetValue(obj, Convert.ToInt32(rv));
                    else if (rvtype == typeof(long) || rvtype == typeof(long?))
                        pi.SetValue(obj, Convert.ToInt64(rv));
                    else if (rvtype == typeof(ulong) || rvtype == typeof(ulong?))
                        pi.SetValue(obj, Convert.ToUInt64(rv));
                    else if (rvtype == typeof(decimal) || rvtype == typeof(decimal?))
                        pi.SetValue(obj, Convert.ToDecimal(rv));
                    else if (rvtype == typeof(DateTime) || rvtype == typeof(DateTime?))
                        pi.SetValue(obj, Convert.ToDateTime(rv));
                    else if (rvtype == typeof(bool) || rvtype == typeof(bool?))
                        pi.SetValue(obj, Convert.ToBoolean(rv));
                    else
                        pi.SetValue(obj, rv.ToString());
                }
            }
            return obj;
        }

        public static long InsertListSync(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Tail push with FireAndForget, so the returned number is the library's default rather
            // than the list length.
            return db.ListRightPush(key, value, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 在List的最左侧插入一个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static long ListLeftPushSync(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            //返回：在 执行PUSH操作后的 list的长度
            return db.ListLeftPush(key, value);
        }

        /// <summary>
        /// 在List的最右侧插入一个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static long ListRightPushSync(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            //返回：在 执行PUSH操作后的 list的长度
            return db.ListRightPush(key, value);
        }

        /// <summary>
        /// 在List的最左侧插入多个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static long ListLeftPushSync(string key, string[] values, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            RedisValue[] redisValues = values.Select(v => (RedisValue)v).ToArray();
            // A single LPUSH reverses the order of the values at the head, as in the async
            // version.
            return db.ListLeftPush(key, redisValues);
        }

        /// <summary>
        /// 在List的最右侧插入多个数据，成功后，返回Key的Value的数量
        /// </summary>
        public static long ListRightPushSync(string key, string[] values, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            RedisValue[] redisValues = values.Select(v => (RedisValue)v).ToArray();
            // A single RPUSH keeps the values in order at the tail.
            return db.ListRightPush(key, redisValues);
        }

        /// <summary>
        /// 移除指定ListId的内部List的值
        /// 当一条数据消费完以后，必须要删除这条数据
        /// </summary>
        public static void DeleteListSync(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;

            // count 0 removes every occurrence of value. Nothing is returned.
            db.ListRemove(key, value, count: 0, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 出站，获取集合中的数据
        /// </summary>
        public static RedisValue[] GetListSync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Reads the whole list. A missing key gives an empty array.
            return db.ListRange(key);
        }

        /// <summary>
        /// 根据key获取List集合,反序列化成List<string>
        /// offlinemessageshashid id  一般是发送方id
        /// </summary>
        /// <param name="key">队列key</param>
        public static IEnumerable<string> GetListStringSync(string key, long start = 0, long stop = -1, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Uses inclusive indexes with negatives counting from the end. An empty or missing
            // list returns null.
            var list = db.ListRange(key, start, stop);
            if (list != null && list.Length > 0)
            {
                return list.Select(v => (string)v).ToList();
            }
            return null;
        }

        /// <summary>
        /// 写入
        /// </summary>
        public static bool InsertSetSync(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // SADD with FireAndForget, so the bool does not reflect whether the member was new.
            return db.SetAdd(key, value, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 删除集合的一个值
        /// </summary>
        public static bool DeleteSetSync(string key, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Removes one member. The result is the FireAndForget default.
            return db.SetRemove(key, value, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 删除集合的多个值。
        /// 返回：成功删除的 键 数量。如果某个键不存在，那么这个键会被自动忽略。
        /// </summary>
        public static long DeleteSetSync(string key, RedisValue[] values, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Removes all given members in one SREM without waiting for the count.
            return db.SetRemove(key, values, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 获取集合
        /// </summary>
        public static RedisValue[] GetSetSync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Returns all members in no defined order.
            return db.SetMembers(key);
        }

        /// <summary>
        /// 弹出集合中的一个数据
        /// </summary>
        public static RedisValue PopSetSync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return RedisValue.Null;

            // Removes and returns a random member, or RedisValue.Null when the set is empty or
            // missing.
            return db.SetPop(key);
        }

        #region 字符串

        public static bool InsertStringSync(string key, string val, long? expire = null, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // expire is in milliseconds, for example 60000 for one minute; null stores the value
            // with no timeout. A call passing a TimeSpan binds to the next overload instead.
            return db.StringSet(key, val, expire.HasValue ? TimeSpan.FromMilliseconds(expire.Value) : (TimeSpan?)null, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 保存一个带过期时间的值
        /// </summary>
        public static bool InsertStringSync(string key, string val, TimeSpan ts, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Stores the value with a relative timeout, replacing any earlier value.
            return db.StringSet(key, val, ts, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 得到一个字符串的值
        /// </summary>
        public static string GetStringSync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // A missing key converts to null.
            return db.StringGet(key);
        }

        #endregion 字符串

        #region 有序集合

        /// <summary>
        /// 写入
        /// </summary>
        public static bool InsertSortedSetSync(string key, string val, double score, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Adds the member or replaces its score, without waiting for the reply.
            return db.SortedSetAdd(key, val, score, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 读取
        /// </summary>
        public static SortedSetEntry[] GetSortedSetSync(string key, long start, long stop, Order order, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Inclusive rank range with scores. Descending order puts the highest score at rank 0.
            return db.SortedSetRangeByRankWithScores(key, start, stop, order);
        }

        /// <summary>
        /// 获取sortedset Rank
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="val">val</param>
        /// <param name="order">排序状态</param>
        public static long? GetSortedSetRankSync(string key, string val, Order order, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Zero-based rank, or null when the member is absent.
            return db.SortedSetRank(key, val, order);
        }

        /// <summary>
        /// 删除集合的一个值
        /// </summary>
        public static bool DeleteSortedSetSync(string key, string val, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Removes one member with ZREM.
            return db.SortedSetRemove(key, val, flags: CommandFlags.FireAndForget);
        }

        #endregion 有序集合

        #region 字符串

        /// <summary>
        /// 保存数据
        /// 返回新值
        /// </summary>
        public static double InsertNumberSync(string key, double val, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // INCRBYFLOAT on the stored number, with a missing key treated as 0. Returns the new
            // total.
            return db.StringIncrement(key, val);
        }

        #endregion 字符串

        #region hash

        /// <summary>
        /// 写入
        /// </summary>
        public static bool SetHashSync(string key, string hashField, string value, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Returns true only when the field did not exist before.
            return db.HashSet(key, hashField, value);
        }

        /// <summary>
        /// 写入
        /// </summary>
        public static void SetHashDicSync(string key, Dictionary<string, string> hashFields, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return;

            // An empty or null dictionary sends nothing, after the connection has already been
            // opened by GetDB.
            if (hashFields == null || hashFields.Count == 0)
                return;

            HashEntry[] hashEntries = hashFields.Select(f => new HashEntry(f.Key, f.Value)).ToArray();
            // Writes all pairs in one call.
            db.HashSet(key, hashEntries);
        }

        public static string GetHashSync(string key, string hashField, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return string.Empty;

            // The implicit conversion gives null for a missing field. A failed GetDB returns
            // string.Empty instead.
            return db.HashGet(key, hashField);
        }

        public static Dictionary<string, string> GetHashDicSync(string key, string[] hashFields, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null || hashFields == null || hashFields.Length == 0) return null;

            RedisValue[] keys = hashFields.Select(f => (RedisValue)f).ToArray();
            // Values come back in the same order as hashFields, with null for missing fields.
            RedisValue[] values = db.HashGet(key, keys);
            if (values == null || values.Length == 0) return null;

            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < values.Length; i++)
            {
                // A repeated name in hashFields makes Add throw ArgumentException.
                result.Add(hashFields[i], values[i]);
            }
            return result;
        }

        /// <summary>
        /// 返回Hash中储存的所有field以及对应的值
        /// </summary>
        public static Dictionary<string, string> GetHashAllSync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // An empty or missing hash is reported as null.
            HashEntry[] hashEntries = db.HashGetAll(key);
            if (hashEntries != null && hashEntries.Length > 0)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (var hashEntry in hashEntries)
                {
                    dic.Add(hashEntry.Name, hashEntry.Value);
                }
                return dic;
            }
            return null;
        }

        public static long HashIncrementSync(string key, string hashField, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Adds 1 to the field, starting from 0 when the field is missing.
            return db.HashIncrement(key, hashField);
        }

        #endregion hash

        #region 发布订阅

        /// <summary>
        /// Redis发布订阅  订阅
        /// </summary>
        public static void SubscribeSync(string channel, Action<string, string> handler)
        {
            var sub = GetSubscriber();
            // Registers the handler so it runs on the thread pool for each message, as Subscribe
            // does.
            sub.Subscribe(channel, (c, v) => Task.Run(() => handler.Invoke(c, v)));
        }

        /// <summary>
        /// Redis发布订阅  发布
        /// </summary>
        public static long PublishSync(string channel, string message)
        {
            // Returns how many subscribers received the message.
            return GetSubscriber().Publish(channel, message);
        }

        #endregion 发布订阅

        #endregion 同步方法

        /// <summary>
        /// The single entry point the data methods use to reach Redis.
        /// </summary>
        private static IDatabase GetDB(int? dbIndex)
        {
            // Reading Manager here is what triggers the lazy connection on first use.
            if (Manager == null)
                return null;

            // With no index given, the database number comes from configuration.
            int index = dbIndex.HasValue ? dbIndex.Value : ConfigService.RedisDbNum;
            IDatabase db = Manager.GetDatabase(index);
            if (db == null)
            {
                // The failure is only logged. The null still goes back so the caller can return
                // its sentinel.
                ErrorLog.Write("Redis:" + ConfigService.RedisHost + "链接失败！");
            }
            return db;
        }

        private static ISubscriber GetSubscriber()
        {
            // Returns null when there is no multiplexer. The pub/sub methods call members on the
            // result without checking it.
            if (Manager == null)
                return null;

            return Manager.GetSubscriber();
        }

        #region 基础方法

        /// <summary>
        /// 删除一个key，泛型异步
        /// </summary>
        public static async Task<bool> DeleteKey(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // DEL with FireAndForget. The bool is the library's default rather than whether the
            // key existed.
            return await db.KeyDeleteAsync(key, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 删除一个key，泛型同步
        /// </summary>
        public static bool DeleteKeySync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;
            // Blocking DEL with FireAndForget, used by DeleteSync and GetSync.
            return db.KeyDelete(key, flags: CommandFlags.FireAndForget);
        }

        /// <summary>
        /// 设置key 的 时间
        /// key只能是字符串
        /// </summary>
        public static async Task<bool> Expire(string key, DateTime expiry, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Sets an absolute expiry time and replaces any earlier timeout. The result is false
            // when the key does not exist.
            return await db.KeyExpireAsync(key, expiry);
        }

        /// <summary>
        /// 设置key 的 时间
        /// key只能是字符串
        /// </summary>
        public static async Task<bool> Expire(string key, TimeSpan expiry, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Sets a relative lifetime counted from now, replacing any earlier timeout.
            return await db.KeyExpireAsync(key, expiry);
        }

        /// <summary>
        /// 设置key 的 时间
        /// key只能是字符串
        /// </summary>
        public static bool ExpireSync(string key, DateTime expiry, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Blocking form with an absolute expiry time.
            return db.KeyExpire(key, expiry);
        }

        /// <summary>
        /// 设置key 的 时间
        /// key只能是字符串
        /// </summary>
        public static bool ExpireSync(string key, TimeSpan expiry, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            // Blocking form with a relative lifetime.
            return db.KeyExpire(key, expiry);
        }

        /// <summary>
        /// 判断某个数据是否已经被缓存
        /// </summary>
        public static async Task<bool> Exists(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;
            // EXISTS is true only when the key is present and has not expired.
            return await db.KeyExistsAsync(key);
        }

        /// <summary>
        /// 判断某个数据是否已经被缓存
        /// </summary>
        public static bool ExistsSync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return false;

            return db.KeyExists(key);
        }

        #endregion 基础方法

        #region 事务、批量任务

        /// <summary>
        /// 创建事务
        /// </summary>
        public static ITransaction CreateTransaction(int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Commands added to the transaction are queued locally and sent as MULTI/EXEC when
            // Execute is called. Returns null when GetDB fails.
            return db.CreateTransaction();
        }

        /// <summary>
        /// 创建批量处理任务
        /// redis的管道,效率非常高
        /// </summary>
        public static IBatch CreateBatch(int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Commands added to the batch are buffered and sent together on Execute. Unlike a
            // transaction, they are not applied as one atomic unit.
            return db.CreateBatch();
        }

        /// <summary>
        /// 传入通配符模式
        /// 批量删除zar_uermodel*
        /// </summary>
        public static async Task<int> DelKeyBatch(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // The Lua script collects every key matching the pattern with KEYS, deletes them one
            // by one, and returns how many it found. @pattern is filled from the anonymous object;
            // for example, "user*" matching three keys deletes them and returns 3.
            var result = await db.ScriptEvaluateAsync(LuaScript.Prepare(@"local t1=redis.call('KEYS',@pattern)
for k,v in pairs(t1) do
redis.call('del',v)
end
return table.getn(t1)"), new { pattern = key });
            // A nil script result is reported as -1.
            if (result == null || result.IsNull)
                return -1;

            int total;
            // If the result text is not an integer, TryParse leaves total at 0, which is what gets
            // returned.
            int.TryParse(result.ToString(), out total);
            return total;
        }

        /// <summary>
        /// 传入通配符模式
        /// 批量删除zar_uermodel*
        /// </summary>
        /// <param name="dbIndex">dbIndex</param>
        public static int DelKeyBatchSync(string key, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return -1;

            // Same KEYS-then-DEL script as DelKeyBatch, run with a blocking call.
            RedisResult result = db.ScriptEvaluate(LuaScript.Prepare(@"local t1=redis.call('KEYS',@pattern)
for k,v in pairs(t1) do
redis.call('del',v)
end
return table.getn(t1)"), new { pattern = key });
            if (result == null || result.IsNull)
                return -1;

            // A non-numeric result leaves total at 0.
            int total;
            int.TryParse(result.ToString(), out total);
            return total;
        }
        #endregion 事务、批量任务

        #region 脚本

        /// <summary>
        /// 使用lua脚本
        /// </summary>
        public static async Task<RedisResult> ScriptEvaluate(string script, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // No parameter object is passed, so the script is run without bound values.
            return await db.ScriptEvaluateAsync(LuaScript.Prepare(script));
        }

        /// <summary>
        /// 使用lua脚本
        /// </summary>
        public static RedisResult ScriptEvaluateSync(string script, int? dbIndex = null)
        {
            IDatabase db = GetDB(dbIndex);
            if (db == null)
                return null;

            // Blocking form of ScriptEvaluate. Returns null only when GetDB fails.
            return db.ScriptEvaluate(LuaScript.Prepare(script));
        }

        #endregion 脚本

        #region 分布式锁 协同工作

        /// <summary>
        /// 此方法会独占资源使用，方法执行完之前，别人不能获得资源。
        /// 如果已经被其它人占用资源，那你需要等待。
        /// 资源会在超时之后释放，如果资源超时停止操作可能会产生脏数据。
        /// 适合于要求先来后到的场景，如果是秒杀类活动，请使用下面的方法。
        /// </summary>
        /// <param name="resource">redis锁</param>
        /// <param name="expiryTime">锁持有时间</param>
        /// <param name="waitTime">锁等待时间</param>
        /// <param name="work">待执行方法</param>
        /// <param name="args">待执行方法参数</param>
        public static TResult BlockingWork<TInput, TResult>(string resource, TimeSpan expiryTime, TimeSpan waitTime, Func<TInput, TResult> work, TInput args)
        {
            // Prefixes the resource name, so "order" becomes "LOCK_order" in Redis.
            resource = CreateKey(resource);
            // Builds a new RedLock factory for each call from the single endpoint list below,
            // separate from the shared multiplexer. The using block disposes it when the call
            // ends.
            using (var redisLockFactory = RedLockFactory.Create(new List<RedLockEndPoint> { RedisLockEndPointManager }))
            {
                // Retries every second until the lock is acquired or waitTime runs out; for
                // example, a 5 s wait allows about five attempts. expiryTime caps how long the
                // lock is held.
                using (var mylock = redisLockFactory.CreateLock(resource, expiryTime, waitTime, TimeSpan.FromSeconds(1)))
                {
                    // work runs only while the lock is held. Leaving the inner using releases the
                    // lock, including when work throws.
                    if (mylock.IsAcquired)
                    {
                        return work(args);
                    }
                }
                // A lock that could not be taken returns default(TResult). Callers cannot tell
                // that apart from work itself returning the default.
                return default(TResult);
            }
        }

        /// <summary>
        /// 多个任务同时抢占一个资源的场景，执行时间少，但是同时执行比较多的时候。
        /// 在获得资源的时候，如果没有获得，继续抢，最终认为谁有资格使用资源。
        /// 抢到资源后，在超时时间内执行任务。如果中途超时，则任务直接失败。
        /// 最终只会有一个执行单元可以抢占并执行代码。
        /// </summary>
        /// <param name="resource">redis锁</param>
        /// <param name="expiryTime">锁持有时间</param>
        /// <param name="work">待执行方法</param>
        /// <param name="args">待执行方法参数</param>
        public static TResult OverlappingWork<TInput, TResult>(string resource, TimeSpan expiryTime, Func<TInput, TResult> work, TInput args)
        {
            resource = CreateKey(resource);
            using (var redisLockFactory = RedLockFactory.Create(new List<RedLockEndPoint> { RedisLockEndPointManager }))
            {
                // Makes one acquisition attempt with no waiting or retry. Under contention, only
                // the caller that wins runs work.
                using (var mylock = redisLockFactory.CreateLock(resource, expiryTime))
                {
                    if (mylock.IsAcquired)
                    {
                        return work(args);
                    }
                }
                // Losers get default(TResult) immediately.
                return default(TResult);
            }
        }

        /// <summary>
        /// Serializes building the RedLock endpoint, independently of _locker.
        /// </summary>
        static object _lockerRedisEndPoint = new object();
        /// <summary>
        /// Cached endpoint list for the lock helpers, filled on first use of the property below.
        /// </summary>
        private static RedLockEndPoint redisEndPoint = null;
        private static RedLockEndPoint RedisLockEndPointManager
        {
            get
            {
                // This check is outside the lock, and the inner block rebuilds the endpoint
                // unconditionally, so two first callers can both build it; the last assignment
                // wins. The endpoint is published only once its hosts are in.
                if (redisEndPoint != null)
                    return redisEndPoint;
                lock (_lockerRedisEndPoint)
                {
                    // A fresh endpoint is built and filled before being stored, so readers never
                    // see a half-filled list.
                    var endPoint = new RedLockEndPoint();
                    // The same host setting used for the main connection is split on ';', with
                    // each part in "host" or "host:port" form.
                    String[] redisHost = ConfigService.RedisHost.Split(';');
                    foreach (String host in redisHost)
                    {
                        string[] ipandport = host.Split(':');
                        // A part without a port defaults to 6379. For example, "hostA:6380;hostB"
                        // yields hostA on 6380 and hostB on 6379.
                        EndPoint ep = new DnsEndPoint(ipandport[0], Convert.ToInt16(ipandport.Length > 1 ? ipandport[1] : "6379"));
                        endPoint.EndPoints.Add(ep);
                    }
                    redisEndPoint = endPoint;
                }
                return redisEndPoint;
            }
        }

        private static string CreateKey(string key)
        {
            // Joins "LOCK" and the key with an underscore, so "order" gives "LOCK_order". A null
            // key gives "LOCK_".
            return string.Join("_", "LOCK", key);
        }
        #endregion 分布式锁 协同工作
    }
}
