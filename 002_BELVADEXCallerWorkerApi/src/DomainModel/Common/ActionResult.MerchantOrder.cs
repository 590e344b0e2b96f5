/*
 * Adds result-code constants and the conversion of an ActionResult into an API response envelope.
 */
using BELVADEX.Caller.Framework.Utils;
using DomainModel.Enum;
using WebApiCommon;

namespace DomainModel.Common
{
    public partial class ActionResult
    {
        /// <summary>成功的结果码</summary>
        public const int Success_Code = 0;

        public const ErrorCode SUCCESS = ErrorCode.Success;

        public const ErrorCode ERROR = ErrorCode.SystemError;

        /// <summary>结果码：成功为 0，否则为错误码</summary>
        public int Code => IsSuccess ? Success_Code : (int)ErrorCode;

        /// <summary>
        /// 转为接口返回
        /// </summary>
        public BaseResponse<T> Convert<T>()
        {
            // Sets only Meta. A failure with ErrorCode.OrderNotExist and Message "x" gives
            // ErrorCode "1104" and ErrorMsg "x". A success gives "0" and the text for
            // ErrorCode.Success.
            return new BaseResponse<T> { Meta = new Meta { ErrorCode = Code.ToString(), ErrorMsg = IsSuccess ? ErrorCode.Success.GetDescriptionFromEnumValue() : Message } };
        }
    }
}
