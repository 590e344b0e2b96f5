/*
 * Serves enum value lists by passing each request to one shared EnumService, which fills meta by
 * ref and returns the values; meta then becomes the reply's Meta.
 */
using Newtonsoft.Json.Linq;
using System.Web.Http;
using WebApiCommon;
using BELVADEX.Caller.WorkerApi.Controllers.v1;
using BELVADEX.Caller.WorkerApi.Framework.Common;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    /// 枚举值 - 新版本
    /// </summary>
    public class EnumController : ApiController
    {
        private static readonly EnumService enumService = new EnumService();

        /// <summary>
        /// 血型枚举
        /// </summary>
        [HttpPost]
        public WebApiCommon.BaseResponse<object> GetBloodTypeEnum(JObject obj)
        {
            var meta = new WebApiCommon.Meta();
            var result = enumService.GetBloodTypeEnum(obj, ref meta);

            // Blood types are wrapped in an anonymous object, so the body carries them under a
            // BloodTypeEnum property.
            return new WebApiCommon.BaseResponse<object>
            {
                Meta = meta,
                Body = new
                {
                    BloodTypeEnum = result
                }
            };
        }

        /// <summary>
        /// 学历枚举
        /// </summary>
        [HttpPost]
        public WebApiCommon.BaseResponse<object> GetEducationEnum(JObject obj)
        {
            var meta = new WebApiCommon.Meta();
            var result = enumService.GetEducationEnum(obj, ref meta);

            // Education values, by contrast, become the Body directly, with no wrapping property,
            // so clients read the two endpoints differently.
            return new WebApiCommon.BaseResponse<object>
            {
                Meta = meta,
                Body = result
            };
        }
    }
}
