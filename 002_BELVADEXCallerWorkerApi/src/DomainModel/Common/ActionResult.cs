/*
 * Models the outcome of a domain operation. Succeed and Fail fill in an existing result and return
 * it typed as the caller's own type, so ActionResult<T> callers keep ResultObject.
 */
using DomainModel.Enum;

namespace DomainModel.Common
{
    /// <summary>
    /// 领域操作结果
    /// </summary>
    public partial class ActionResult
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public ErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Leaves Message untouched; a null result throws on the first assignment.
        /// </summary>
        public static T Succeed<T>(T result) where T : ActionResult
        {
            result.IsSuccess = true;
            result.ErrorCode = ErrorCode.Success;
            return result;
        }

        /// <summary>
        /// Overwrites all three fields, whatever the result held before.
        /// </summary>
        public static T Fail<T>(T result, ErrorCode errorCode, string message) where T : ActionResult
        {
            result.IsSuccess = false;
            result.ErrorCode = errorCode;
            result.Message = message;
            return result;
        }
    }

    /// <summary>
    /// 带结果对象的领域操作结果
    /// </summary>
    public class ActionResult<T> : ActionResult
    {
        public T ResultObject { get; set; }
    }
}
