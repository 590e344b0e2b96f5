/*
 * Adds constructors, Result and List to BaseResponse. Code is an alias for Status. Meta gains
 * numeric Code and Message aliases and an ErrorMessages list that is written only when it has
 * entries. ErrorResponse builds a SystemError reply.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiCommon
{
    /// <summary>
    /// 接口返回数据：旧版接口的 Result、列表结果与构造方式（只在设置时输出）
    /// </summary>
    public partial class BaseResponse<T>
    {
        public BaseResponse()
        {
        }

        /// <summary>状态与数据</summary>
        public BaseResponse(Meta meta, object data)
        {
            Meta = meta;
            // Data that is not a T, including null, leaves Body at default.
            Body = data is T body ? body : default(T);
        }

        /// <summary>数据与状态</summary>
        public BaseResponse(JObject data, Meta meta)
        {
            Meta = meta;
            // A null object leaves Body at default; otherwise Json.NET's ToObject converts it to
            // T.
            Body = data == null ? default(T) : data.ToObject<T>();
        }

        /// <summary>列表结果</summary>
        public BaseResponse(List<T> list)
        {
            // Only List is set; Meta keeps its fresh default instance.
            List = list;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public T Result { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<T> List { get; set; }

        /// <summary>同 Status</summary>
        [JsonIgnore]
        public StatusCodeEnum? Code
        {
            get => Status;
            set => Status = value;
        }
    }

    /// <summary>
    /// 返回状态：数值码与消息（即 ErrorCode 与 ErrorMsg），以及多条提示
    /// </summary>
    public partial class Meta
    {
        [JsonIgnore]
        public int Code
        {
            // A null or non-numeric ErrorCode reads as 0.
            get => int.TryParse(ErrorCode, out int code) ? code : 0;
            set => ErrorCode = value.ToString();
        }

        [JsonIgnore]
        public string Message
        {
            get => ErrorMsg;
            set => ErrorMsg = value;
        }

        public List<string> ErrorMessages { get; } = new List<string>();

        /// <summary>
        /// Json.NET calls this by naming convention and omits ErrorMessages while the list is
        /// empty.
        /// </summary>
        public bool ShouldSerializeErrorMessages() => ErrorMessages.Count > 0;
    }

    /// <summary>
    /// 出错时的返回
    /// </summary>
    public static class ErrorResponse
    {
        public static BaseResponse<T> GetErrorResponse<T>(string message, string innerMessage, T data)
        {
            return new BaseResponse<T>
            {
                Meta = new Meta { ErrorCode = ((int)DomainModel.Enum.ErrorCode.SystemError).ToString(), ErrorMsg = innerMessage == null ? message : message + "：" + innerMessage },
                Data = data
            };
        }
    }
}
