/*
 * Caches objects in Redis as JSON text, and both methods use the ConfigService.IndexEx2DBNum
 * database. Reads come back as dynamic objects, not as the type that was stored.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Runtime.Caching;
using BELVADEX.Caller.Framework.BasicModels;
using BELVADEX.Caller.Framework.Cache;
using BELVADEX.Caller.Framework.Json;


namespace BELVADEX.Caller.Framework
{
    public class CacheHelper
    {
        public static object GetCache(string CacheKey)
        {
            string content = RedisHelper.GetStringSync(CacheKey, ConfigService.IndexEx2DBNum);
            // A missing key yields null, not an exception.
            if (content == null)
                return null;
            return JsonUtility.Instance.ConvertToDynamic(content);

        }
        /// <summary>
        /// 设置缓存
        /// </summary>
        /// <param name="CacheKey">键</param>
        /// <param name="objObject">值</param>
        public static void SetCache(string CacheKey, object objObject, TimeSpan Timeout)
        {
            // A null value writes nothing, so any earlier entry under the key stays in place.
            if (objObject != null)
            {
                var data = JsonUtility.Instance.ToJsonString(objObject);
                // Expiry goes in as whole milliseconds: TimeSpan.FromMinutes(5) becomes 300000.
                RedisHelper.InsertStringSync(CacheKey, data, (long)Timeout.TotalMilliseconds, ConfigService.IndexEx2DBNum);
            }
        }
    }
}
