/*
 * Stores verification codes in Redis as JSON under CAPTCHA_ plus the code's Key, and lets Redis
 * expire them. Add writes with a time-to-live equal to the time left until DateTime, First reads
 * the entry back and deserializes it, and Delete removes the key before it expires.
 */
using System;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Json;

namespace BELVADEX.Caller.Framework.CAPTCHA
{
    /// <summary>
    /// 验证码
    /// </summary>
    public interface ICAPTCHA
    {
        string Key { get; set; }

        string Value { get; set; }

        /// <summary>过期时间</summary>
        DateTimeOffset DateTime { get; set; }
    }

    public class CAPTCHA : ICAPTCHA
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public DateTimeOffset DateTime { get; set; }
    }

    /// <summary>
    /// 验证码仓储
    /// </summary>
    public interface ICAPTCHARepository
    {
        bool Add(ICAPTCHA captcha);

        ICAPTCHA First(string key);

        void Delete(ICAPTCHA captcha);
    }

    /// <summary>
    /// 验证码存于 Redis，到过期时间自动删除
    /// </summary>
    public class CAPTCHARepository : ICAPTCHARepository
    {
        private const string KeyPrefix = "CAPTCHA_";

        public bool Add(ICAPTCHA captcha)
        {
            //写入不等待应答（FireAndForget），读回确认已保存
            RedisHelper.InsertStringSync(KeyPrefix + captcha.Key, JsonUtility.Instance.ToJsonString(captcha), captcha.DateTime - DateTimeOffset.Now);
            // Success means the read-back found the entry under the same prefixed key.
            return First(captcha.Key) != null;
        }

        public ICAPTCHA First(string key)
        {
            string json = RedisHelper.GetStringSync(KeyPrefix + key);
            // Missing or expired keys come back as null. The JSON always rebuilds as the concrete
            // CAPTCHA class, whatever ICAPTCHA type was passed to Add.
            return string.IsNullOrEmpty(json) ? null : JsonUtility.Instance.ToObject<CAPTCHA>(json);
        }

        public void Delete(ICAPTCHA captcha)
        {
            RedisHelper.DeleteKeySync(KeyPrefix + captcha.Key);
        }
    }
}
