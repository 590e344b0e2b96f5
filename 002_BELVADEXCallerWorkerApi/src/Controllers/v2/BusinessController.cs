/*
 * Handles a POST that reads BusinessId from a JSON body, checks it, looks up that merchant and
 * returns the merchant's approved, non-deleted tags inside a BaseResponse envelope. Both
 * repositories are resolved from the Ninject kernel on each call. Every failure path sets only the
 * Meta error code and message, then returns early.
 */
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Models.Tag;
using System.Web;

namespace BELVADEX.Caller.WorkerApi.Controllers.v2
{
    /// <summary>
    ///  商户信息相关
    /// </summary>
    public class BusinessController : ApiController
    {

        /// <summary>
        /// 获取商户已添加的标签
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public BaseResponse<TagListResponse> GetMerchantTags(JObject obj)
        {
            var meta = new Meta();
            BaseResponse<TagListResponse> result = new BaseResponse<TagListResponse>();
            var bizIdStr = obj["BusinessId"]?.ToString();//商户Id
            if (string.IsNullOrWhiteSpace(bizIdStr))
            {
                // The error code is the enum value's GetHashCode rendered as a string, and the
                // same form is used for every outcome below.
                result.Meta.ErrorCode = ErrorCode.APIParamError.GetHashCode().ToString();
                result.Meta.ErrorMsg = ErrorCode.APIParamError.GetDescriptionFromEnumValue();
                return result;
            }
            int bizId = 0;
            // TryParse rejects values such as "12a" or "3000000000", which is beyond int range,
            // without throwing, so they get this parameter error.
            if (!int.TryParse(bizIdStr, out bizId))
            {
                result.Meta.ErrorCode = ErrorCode.APIParamError.GetHashCode().ToString();
                result.Meta.ErrorMsg = "商户标识格式不正确";
                result.Body = null;
                return result;
            }
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(item => item.Id == bizId);
            if (merchant == null)
            {
                result.Meta.ErrorCode = ErrorCode.MerchantItemNotFound.GetHashCode().ToString();
                result.Meta.ErrorMsg = ErrorCode.MerchantItemNotFound.GetDescriptionFromEnumValue();
                return result;
            }
            // Tags are matched on the merchant's UserId and UserType rather than its own Id, so
            // tag ownership follows the merchant's user account.
            var tagList = Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == merchant.UserId && a.OwnerType == merchant.UserType && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success && a.IsDelete == false); //查找商户已审核通过的标签
            var tagListResponse = new TagListResponse(tagList);
            // The success path is the only one that sets Body to the tag list.
            result.Meta.ErrorCode = ErrorCode.Success.GetHashCode().ToString();
            result.Meta.ErrorMsg = ErrorCode.Success.GetDescriptionFromEnumValue();
            result.Body = tagListResponse;
            return result;

        }
    }
}
