/*
 * Two merchant endpoints return the calling merchant's tags that have a given review status:
 * refused tags from PostRefusedTags and approved tags (status Success) from GetPassedTags. Each
 * one reads a Token from the JSON body, verifies it, and loads the merchant that is not deleted
 * and whose UserId is the token's user. It then lists the non-deleted tags owned by that
 * merchant's UserId and UserType. Every outcome goes back in a BaseResponse whose Meta holds a
 * numeric error code string and the enum's description text.
 */
using DomainModel.Aggregate;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Models.Tag;
using WebApiCommon;
using DomainModel.Enum;
using BELVADEX.Caller.Framework.Utils;
namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantController : ApiController
    {
        /// <summary>
        /// 获取审核被拒绝的标签
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public async Task<BaseResponse<TagListResponse>> PostRefusedTags([FromBody]JObject obj)
        {
            BaseResponse<TagListResponse> res = new BaseResponse<TagListResponse>();
            // A missing or unparsable body arrives as null, and the method returns straight away
            // with JSON_ERROR and no Body.
            if (obj == null) { res.Meta = new Meta { ErrorCode = ErrorCode.JSON_ERROR.GetHashCode().ToString(), ErrorMsg = ErrorCode.JSON_ERROR.GetDescriptionFromEnumValue() }; return res; }
            dynamic body = obj;
            // Meta starts as SUCCESS and is changed only by an early return or by the catch block,
            // so reaching the end without an exception reports success.
            Meta meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue() };
            try
            {
                string strToken = body.Token?.ToString();
                // The token is read through dynamic access, so an absent Token property gives null
                // here instead of throwing, and an empty string is treated the same way.
                if (string.IsNullOrEmpty(strToken)) { meta.ErrorCode = ErrorCode.PARAM_ERROR.GetHashCode().ToString(); meta.ErrorMsg = ErrorCode.PARAM_ERROR.GetDescriptionFromEnumValue(); res.Meta = meta; return res; }
                IToken token = new Helper().VerifyToken(strToken, ref meta);
                // Meta is passed by ref and returned unchanged, so whatever error code VerifyToken
                // wrote into it reaches the caller.
                if (token == null) { res.Meta = meta; return res; }
                // FirstOrDefaultAsync takes the first matching row, so if several undeleted
                // merchants share a UserId, only one of them is used.
                DomainModel.Aggregate.Merchant merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Where(x => !x.IsDelete && x.UserId == token.UserId).FirstOrDefaultAsync();
                if (merchant == null) { meta.ErrorCode = ErrorCode.ERROR_MERCHANT_USER.GetHashCode().ToString(); meta.ErrorMsg = ErrorCode.ERROR_MERCHANT_USER.GetDescriptionFromEnumValue(); res.Meta = meta; return res; }
                // Tags match on both OwnerId and OwnerType, so another owner type with the same
                // numeric id is excluded. When no tags match, the response still succeeds with an
                // empty list.
                IList<Tag> Tags = Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == merchant.UserId && a.OwnerType == merchant.UserType && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Refused && !a.IsDelete);
                res.Body = new TagListResponse(Tags);
            }
            catch (Exception ex)
            {
                // Any exception, including one from a repository call, is logged and turned into
                // INTERNAL_SERVER_ERROR instead of propagating.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.INTERNAL_SERVER_ERROR.GetHashCode().ToString(); meta.ErrorMsg = ErrorCode.INTERNAL_SERVER_ERROR.GetDescriptionFromEnumValue();
            }
            // Only the success path and the catch path reach this assignment, because every early
            // return sets Meta itself.
            res.Meta = meta;
            return res;
        }

 


        /// <summary>
        /// 获取已通过审核的标签
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpGet, HttpPost]
        public async Task<BaseResponse<TagListResponse>> GetPassedTags([FromBody]JObject obj)
        {
            BaseResponse<TagListResponse> res = new BaseResponse<TagListResponse>();
            if (obj == null) { res.Meta = new Meta { ErrorCode = ErrorCode.JSON_ERROR.GetHashCode().ToString(), ErrorMsg = ErrorCode.JSON_ERROR.GetDescriptionFromEnumValue() }; return res; }
            dynamic body = obj;
            Meta meta = new Meta { ErrorCode = ErrorCode.SUCCESS.GetHashCode().ToString(), ErrorMsg = ErrorCode.SUCCESS.GetDescriptionFromEnumValue() };
            try
            {
                string strToken = body.Token?.ToString();
                if (string.IsNullOrEmpty(strToken)) { meta.ErrorCode = ErrorCode.PARAM_ERROR.GetHashCode().ToString(); meta.ErrorMsg = ErrorCode.PARAM_ERROR.GetDescriptionFromEnumValue(); res.Meta = meta; return res; }
                IToken token = new Helper().VerifyToken(strToken, ref meta);
                if (token == null) { res.Meta = meta; return res; }
                DomainModel.Aggregate.Merchant merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.Where(x => !x.IsDelete && x.UserId == token.UserId).FirstOrDefaultAsync();
                if (merchant == null) { meta.ErrorCode = ErrorCode.ERROR_MERCHANT_USER.GetHashCode().ToString(); meta.ErrorMsg = ErrorCode.ERROR_MERCHANT_USER.GetDescriptionFromEnumValue(); res.Meta = meta; return res; }
                // This is the same query as the refused endpoint, except that it filters on
                // ApplicationFormsStatusEnum.Success.
                IList<Tag> Tags = Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == merchant.UserId && a.OwnerType == merchant.UserType && a.ApplicationFormsStatus == ApplicationFormsStatusEnum.Success && !a.IsDelete);
                res.Body = new TagListResponse(Tags);
            }
            catch (Exception ex)
            {
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.INTERNAL_SERVER_ERROR.GetHashCode().ToString(); meta.ErrorMsg = ErrorCode.INTERNAL_SERVER_ERROR.GetDescriptionFromEnumValue();
            }
            res.Meta = meta;
            return res;

        }
    }
}
