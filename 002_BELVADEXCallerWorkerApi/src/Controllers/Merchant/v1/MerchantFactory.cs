/*
 * Extension methods that read request parameters from JSON tokens without throwing.
 */
using Newtonsoft.Json.Linq;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商户接口的参数读取
    /// </summary>
    public static class MerchantFactory
    {
        /// <summary>
        /// 参数的文本，没有时为 null
        /// </summary>
        public static string ParseToString(this JToken token)
        {
            return token?.ToString();
        }

        /// <summary>
        /// 参数的整数值，没有或不是整数时为 0
        /// </summary>
        public static int ParseToInt(this JToken token)
        {
            // For example, "12" gives 12, while "abc", "3.5" or a missing token give 0, because a
            // failed TryParse leaves value at 0.
            int.TryParse(token?.ToString(), out int value);
            return value;
        }
    }
}
