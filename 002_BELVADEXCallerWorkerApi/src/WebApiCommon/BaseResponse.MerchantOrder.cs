using Newtonsoft.Json;

namespace WebApiCommon
{
    /// <summary>
    /// 接口返回数据：旧版接口的 Result（只在设置时输出）
    /// </summary>
    public partial class BaseResponse<T>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public T Result { get; set; }
    }
}
