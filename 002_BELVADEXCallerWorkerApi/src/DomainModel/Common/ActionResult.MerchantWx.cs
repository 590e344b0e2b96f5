/*
 * Adds constructors for ActionResult.
 */
using DomainModel.Enum;

namespace DomainModel.Common
{
    public partial class ActionResult
    {
        /// <summary>
        /// Leaves IsSuccess false and ErrorCode at Success (0).
        /// </summary>
        public ActionResult()
        {
        }

        /// <summary>
        /// 直接给出结果：成功或失败及说明
        /// </summary>
        public ActionResult(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
            // Failure always maps to OperationFailed, so new ActionResult(false, "x") has Code
            // 1102.
            ErrorCode = isSuccess ? ErrorCode.Success : ErrorCode.OperationFailed;
        }
    }
}
