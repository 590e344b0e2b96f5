/*
 * Provides helper POST actions: sending a captcha, checking a token, and an Android update check.
 * SendCaptcha and VerifyToken hand the work to Helper, which reports its outcome through a Meta
 * passed by ref. AndroidUpdate does not read the request and always reports success with a newly
 * built, empty AndroidUpdateResponse.
 */
using System.Web.Http;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Models.Common;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    /// <summary>
    /// 帮助Controller
    /// </summary>
    public class HelperController : ApiController
    {
        /// <summary>
        /// 发送手机请求
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> SendCaptcha(JObject obj)
        {
            // The whole body is handed to Helper.SendCaptcha as dynamic, so that method decides
            // which fields it reads. Whatever it writes into thisMeta is returned, and Body is
            // always null.
            dynamic t = obj;
            var thisMeta = new Meta();
            new Helper().SendCaptcha(t, ref thisMeta);
            return new BaseResponse<object> { Meta = thisMeta, Body = null };
        }
        /// <summary>
        /// 验证Token
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> VerifyToken(JObject obj)
        {
            var thisResponse = new BaseResponse<object>();
            var thisMeta = new Meta();

            Helper myTokenHelper = new Helper();

            var myToken = myTokenHelper.VerifyToken(obj["Token"]?.ToString(), ref thisMeta); //验证Token

            // On failure, the Meta that VerifyToken filled is discarded and replaced with the
            // generic Fial_Token code and description.
            if (myToken == null)
            {
                // For an int-based enum, GetHashCode returns the member's integer value, so this
                // gives the same string that Convert.ToInt32 gives in other controllers.
                thisResponse.Meta = new Meta { ErrorCode = ErrorCode.Fial_Token.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Fial_Token) };
                return thisResponse;
            }

            thisResponse.Meta = new Meta { ErrorCode = ErrorCode.Success.GetHashCode().ToString(), ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success) };
            return thisResponse;
        }
        /// <summary>
        /// Andriod 更新检测
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<AndroidUpdateResponse> AndroidUpdate(JObject obj)
        {
            var thisMeta = new Meta();
            thisMeta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            thisMeta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success);
            // No fields of the update response are set here, and obj is never read.
            var baseResponse = new AndroidUpdateResponse();

            return new BaseResponse<AndroidUpdateResponse> { Meta = thisMeta, Body = baseResponse };
        }
    }
}
