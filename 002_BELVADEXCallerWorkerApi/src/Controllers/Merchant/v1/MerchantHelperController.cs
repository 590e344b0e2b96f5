/*
 * Answers a merchant Android update request with a response envelope whose Meta holds an error
 * code and description and whose Body holds an update payload. The posted JSON is never read, and
 * any exception is logged and reported through Meta rather than thrown.
 */
using WebApiCommon;
using DomainModel.Enum;
using BELVADEX.Caller.WorkerApi.Models.Merchants;
using BELVADEX.Caller.Framework.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;
using EnumHelper = BELVADEX.Caller.Framework.Utils.EnumHelper;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public class MerchantHelperController : ApiController
    {
        /// <summary>
        /// Android版本升级
        /// </summary>
        /// <returns></returns>
        [System.Web.Mvc.Route("merchant/v1/helper/AndroidUpdate")]
        public BaseResponse<AndroidUpdateMerchantResponse> AndroidUpdate(Newtonsoft.Json.Linq.JObject obj)
        {
            BaseResponse<AndroidUpdateMerchantResponse> resultObj = new BaseResponse<AndroidUpdateMerchantResponse>();
            // Meta starts as Success and only the catch block overwrites it, so callers see
            // Success unless creating Body throws.
            Meta meta = new Meta()
            {
                ErrorCode = ErrorCode.Success.GetHashCode().ToString(),
                ErrorMsg =EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Success)
            };
            try
            {

                resultObj.Body = new AndroidUpdateMerchantResponse();
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                // The code is the enum value's GetHashCode as a string, encoded the same way as
                // Success above.
                meta.ErrorCode = ErrorCode.ServerException.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.ServerException);
            }
            // Meta is attached after the try/catch, so both paths return the same envelope.
            resultObj.Meta = meta;
            return resultObj;
        }
    }
}
