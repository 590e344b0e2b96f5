/*
 * Thin singleton wrapper over Newtonsoft.Json with default settings.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELVADEX.Caller.Framework.Json
{
    /// <summary>
    /// Json 工具（Newtonsoft.Json）
    /// </summary>
    public class JsonUtility
    {
        public static JsonUtility Instance { get; } = new JsonUtility();

        public string ToJsonString(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>转成 dynamic（JObject / JArray / JValue）</summary>
        public object ConvertToDynamic(string json)
        {
            // Null or empty text gives null instead of an exception; any other malformed text
            // makes JToken.Parse throw.
            return string.IsNullOrEmpty(json) ? null : JToken.Parse(json);
        }
    }
}
