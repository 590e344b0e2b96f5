/*
 * Typed access to appSettings for Redis, token lifetime, pinyin search, CORS, the environment
 * prefix and the Quartz store. Every property reads the configuration again on each access and
 * supplies its own default; for example, TokenExpirationTime defaults to 2592000 seconds, which is
 * 30 days. The int and bool values go through Convert, so a non-numeric or non-boolean setting
 * throws when it is read.
 */
using System;
using System.Configuration;

namespace BELVADEX.Caller.Framework.BasicModels
{
    /// <summary>
    /// 系统配置（读取 appSettings）
    /// </summary>
    public static class ConfigService
    {
        /// <summary>
        /// Falls back only when the key is absent; a key that is present but empty returns the
        /// empty string, which the Convert calls reject.
        /// </summary>
        private static string Get(string key, string defaultValue = null)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        /// <summary>Redis 连接（host:port，多个用 ; 分隔）</summary>
        public static string RedisHost => Get("RedisHost", "127.0.0.1:6379");

        /// <summary>Redis 默认库</summary>
        public static int RedisDbNum => Convert.ToInt32(Get("RedisDbNum", "0"));

        /// <summary>WAP 登录 Token 所在库</summary>
        public static int RedisWapLoginDbNum => Convert.ToInt32(Get("RedisWapLoginDbNum", "1"));

        /// <summary>接口缓存所在库</summary>
        public static int IndexEx2DBNum => Convert.ToInt32(Get("IndexEx2DBNum", "2"));

        /// <summary>Token 有效期（秒）</summary>
        public static int TokenExpirationTime => Convert.ToInt32(Get("TokenExpirationTime", "2592000"));

        /// <summary>拼音是否保留声调</summary>
        public static bool SearchTextPinYinPhoneticSymbol => Convert.ToBoolean(Get("SearchTextPinYinPhoneticSymbol", "false"));

        /// <summary>允许跨域的域名（逗号分隔，或 *）</summary>
        public static string CorsDomain => Get("CorsDomain", "*");

        /// <summary>运行环境（缓存键前缀）</summary>
        public static string Env => Get("Env", "dev");

        /// <summary>Quartz 作业存储：RAM（内存）或 SqlServer（连接串 CallerEntities_QuartzSchedule）</summary>
        public static string QuartzJobStore => Get("QuartzJobStore", "RAM");
    }
}
