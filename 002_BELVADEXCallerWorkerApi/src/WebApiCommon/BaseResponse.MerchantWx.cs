/*
 * Adds a lowercase data alias for Body that is kept out of the JSON.
 */
using Newtonsoft.Json;

namespace WebApiCommon
{
    public partial class BaseResponse<T>
    {
        /// <summary>
        /// 应答数据（即 Body，微信读单的查询按此名读取）
        /// </summary>
        [JsonIgnore]
        public T data
        {
            get { return Body; }
            set { Body = value; }
        }
    }
}
