/*
 * Adds Status, Msg and Data to BaseResponse. Each is left out of the JSON while null, so one type
 * can carry either the Meta/Body shape or this one.
 */
using Newtonsoft.Json;

namespace WebApiCommon
{
    /// <summary>
    /// 接口返回数据：Status/Msg/Data 形式（只在设置时输出）
    /// </summary>
    public partial class BaseResponse<T>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public StatusCodeEnum? Status { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Msg { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public T Data { get; set; }
    }

    /// <summary>
    /// 返回状态码（Status/Msg/Data 形式）
    /// </summary>
    public enum StatusCodeEnum
    {
        Success = 200,
        ParameterError = 400,
        Unauthorized = 401,
        /// <summary>
        /// Fail below shares the value 500 with ServerError, so the two compare equal.
        /// </summary>
        ServerError = 500,
        // 商家下单（MerchantOrder 部分）的叫法
        Fail = ServerError,
    }
}
