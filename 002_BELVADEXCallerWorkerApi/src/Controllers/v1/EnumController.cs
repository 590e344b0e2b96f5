/*
 * Returns blood-type and education option lists over POST. Each list is built by a shared
 * EnumService from the JSON body and wrapped with its Meta in a BaseResponse.
 */
using System.Web.Http;
using Newtonsoft.Json.Linq;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v1
{
    public class EnumController : System.Web.Http.ApiController
    {
        /// <summary>
        /// One static EnumService serves every request.
        /// </summary>
        private static readonly EnumService enumService = new EnumService();

        /// <summary>
        /// 获取血型枚举
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> GetBloodTypeEnum(JObject obj)
        {
            dynamic data = obj;
            var meta = new Meta();
            // The body is typed object, so whatever shape the service returns is serialized as it
            // is; Meta holds whatever the service left in it.
            object resultResponse = enumService.GetBloodTypeEnum(data, ref meta);
            var rtResult = new BaseResponse<object>();
            rtResult.Meta = meta;
            rtResult.Body = resultResponse;
            return rtResult;
        }

        /// <summary>
        /// 获取教育程度枚举
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<object> GetEducationEnum(JObject obj)
        {
            dynamic data = obj;
            var meta = new Meta();
            // Follows the same flow as the blood-type action; the result is returned without being
            // checked.
            object resultResponse = enumService.GetEducationEnum(data, ref meta);
            var rtResult = new BaseResponse<object>();
            rtResult.Meta = meta;
            rtResult.Body = resultResponse;
            return rtResult;
        }
    }
}
