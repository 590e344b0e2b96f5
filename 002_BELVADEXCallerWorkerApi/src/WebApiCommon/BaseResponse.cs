/*
 * Core response shape: a Meta carrying a string error code and message, plus a typed Body.
 */
namespace WebApiCommon
{
    /// <summary>
    /// 接口返回数据
    /// </summary>
    public partial class BaseResponse<T>
    {
        /// <summary>
        /// Starts as a new instance, so callers such as Reply can set Meta fields directly.
        /// </summary>
        public Meta Meta { get; set; } = new Meta();

        public T Body { get; set; }
    }

    /// <summary>
    /// 返回状态
    /// </summary>
    public partial class Meta
    {
        public string ErrorCode { get; set; }

        public string ErrorMsg { get; set; }
    }
}
