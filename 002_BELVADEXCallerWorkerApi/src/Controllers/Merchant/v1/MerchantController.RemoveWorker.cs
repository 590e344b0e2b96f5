/*
 * Two merchant endpoints share one request pipeline: check the JSON body, read and verify the
 * token, then load the non-deleted merchant whose UserId matches the token's user before doing any
 * work. WorkerRemove soft-deletes one of that merchant's workers, renames the worker user's login
 * name and saves the change through WorkerProcessor.Edit. GetTags returns the id and name of each
 * non-deleted tag owned by the merchant's user. Each method presets a success Meta, overwrites it
 * at the first failed check and returns at once, so only one error is reported. Exceptions inside
 * the try are logged and turned into a system error.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using Ninject;
using BELVADEX.Caller.WorkerApi.Models;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.Framework.Token;
using DomainModel.Enum;
using DomainModel.Aggregate;
using DomainModel.Service;
using DomainModel.Repository;
using WebApiCommon;
using Newtonsoft.Json.Linq;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using Swashbuckle.Swagger.Annotations;
using Hangfire;
using BELVADEX.Caller.WorkerApi.Models.Tag;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    /// <summary>
    /// 商家服务
    /// </summary>
    [BaseAuthenticationFilter]
    public partial class MerchantController : ApiController
    {
        /// <summary>
        /// 删除工人
        /// </summary>
        [Route("{version}/merchant/worker-remove")]
        [MetaValueFilter]
        [Authorization]
        [HttpPost]
        public async Task<BaseResponse<object>> WorkerRemove(JObject obj)
        {
            // result.Meta stays unset until a return path assigns it, and every return below
            // assigns it first.
            BaseResponse<object> result = new BaseResponse<object>();

            // A null body means no JSON reached the action, so the method replies with a parameter
            // error before any token check.
            if (obj == null)
            {
                result.Meta = new Meta()
                {
                    ErrorCode = ((int)ErrorCode.参数错误).ToString(),
                    ErrorMsg = ErrorCode.参数错误.GetDescriptionFromEnumValue()
                };

                return result;
            }

            // Starts as success; each failing check below replaces both the code and the message.
            Meta meta = new Meta()
            {
                ErrorCode = ((int)ErrorCode.操作成功).ToString(),
                ErrorMsg = ErrorCode.操作成功.GetDescriptionFromEnumValue()
            };

            try
            {
                // The null-conditional gives null for absent keys, so missing and empty values
                // both fall into the IsNullOrEmpty checks below.
                string requestToken = obj["Token"]?.ToString();
                string workerId = obj["WorkerId"]?.ToString();

                if (string.IsNullOrEmpty(requestToken))
                {
                    meta.ErrorCode = ((int)ErrorCode.登陆信息验证失败_非法操作).ToString();
                    meta.ErrorMsg = ErrorCode.登陆信息验证失败_非法操作.GetDescriptionFromEnumValue();

                    result.Meta = meta;

                    return result;
                }

                // A missing WorkerId reports the login-failure code, but with its own "cannot be
                // empty" message instead of that code's description.
                if (string.IsNullOrEmpty(workerId))
                {
                    meta.ErrorCode = ((int)ErrorCode.登陆信息验证失败_非法操作).ToString();
                    meta.ErrorMsg = string.Format("{0}不能为空", "WorkerId");

                    result.Meta = meta;

                    return result;
                }

                // VerifyToken receives meta by ref. When it returns null, meta is sent back as
                // VerifyToken left it, so the error content comes from there.
                var token = new Helper().VerifyToken(requestToken, ref meta);

                if (token == null)
                {
                    result.Meta = meta;

                    return result;
                }

                // The merchant is found from the token's user, not from any id in the request, so
                // the caller can only act on the merchant tied to its own token.
                DomainModel.Aggregate.Merchant merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);

                if (merchant == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.商家Id不存在).ToString();
                    meta.ErrorMsg = ErrorCode.商家Id不存在.GetDescriptionFromEnumValue();

                    result.Meta = meta;

                    return result;
                }

                int id = 0;

                // An id such as "12" parses to 12. A non-numeric id such as "12a" fails TryParse
                // and goes to the else branch with a parameter error.
                if (int.TryParse(workerId, out id))
                {
                    // Filtering on MerchantId as well as Id means another merchant's worker yields
                    // null, just like a missing or already deleted one. The x => x.User argument
                    // is passed so that worker.User can be read below.
                    DomainModel.Aggregate.Worker worker = Ioc.Kernel.Get<IWorkerRepository>().First(x => !x.IsDelete && x.MerchantId == merchant.Id && x.Id == id, x => x.User);

                    if (worker == null)
                    {
                        meta.ErrorCode = ((int)ErrorCode.工人Id不存或不属于当前商家).ToString();
                        meta.ErrorMsg = ErrorCode.工人Id不存或不属于当前商家.GetDescriptionFromEnumValue();

                        result.Meta = meta;

                        return result;
                    }

                    // Removal is a soft delete: the row keeps existing with IsDelete set, and
                    // queries that filter on !IsDelete, like the one above, no longer find it.
                    worker.IsDelete = true;

                    if (worker.User != null)
                    {
                        // Appends an underscore and the UserId. For example, login "alice" with
                        // UserId 42 becomes "alice_42", so the old name no longer matches this
                        // user. This step is skipped when no user is loaded.
                        worker.User.LoginName = string.Format("{0}_{1}", worker.User.LoginName, worker.UserId);
                    }

                    // Nothing is saved until Edit runs. If it fails, its code and message replace
                    // the success meta.
                    var actionResult = Ioc.Kernel.Get<WorkerProcessor>().Edit(worker);

                    if (!actionResult.IsSuccess)
                    {
                        meta.ErrorCode = actionResult.ErrorCode.GetHashCode().ToString();
                        meta.ErrorMsg = actionResult.Message;
                    }
                }
                else
                {
                    meta.ErrorCode = ((int)ErrorCode.参数错误).ToString();
                    meta.ErrorMsg = "工人Id必须为数字";

                    result.Meta = meta;

                    return result;
                }
            }
            catch (Exception exp)
            {
                // The exception text only goes to the log; the client receives the generic system
                // error.
                LoggerHelper.Error(exp.Message, exp);

                meta.ErrorCode = ((int)ErrorCode.系统错误).ToString();
                meta.ErrorMsg = ErrorCode.系统错误.GetDescriptionFromEnumValue();
            }

            result.Meta = meta;

            return result;
        }

        /// <summary>
        /// 获取服务信息列表(不建议调用此方法 使用公共方法api/v1/merchant/get-tag)
        /// </summary>
        [Route("{version}/worker/get-tag")]
        [HttpPost]
        public async Task<BaseResponse<TagListResponse>> GetTags(JObject obj)
        {
            BaseResponse<TagListResponse> result = new BaseResponse<TagListResponse>();

            if (obj == null)
            {
                result.Meta = new Meta()
                {
                    ErrorCode = ((int)ErrorCode.参数错误).ToString(),
                    ErrorMsg = ErrorCode.参数错误.GetDescriptionFromEnumValue()
                };

                return result;
            }

            Meta meta = new Meta()
            {
                ErrorCode = ((int)ErrorCode.操作成功).ToString(),
                ErrorMsg = ErrorCode.操作成功.GetDescriptionFromEnumValue()
            };

            try
            {
                string requestToken = obj["Token"]?.ToString();

                if (string.IsNullOrEmpty(requestToken))
                {
                    meta.ErrorCode = ((int)ErrorCode.登陆信息验证失败_非法操作).ToString();
                    meta.ErrorMsg = ErrorCode.登陆信息验证失败_非法操作.GetDescriptionFromEnumValue();

                    result.Meta = meta;

                    return result;
                }

                var token = new Helper().VerifyToken(requestToken, ref meta);

                if (token == null)
                {
                    result.Meta = meta;

                    return result;
                }


                DomainModel.Aggregate.Merchant merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == token.UserId);

                if (merchant == null)
                {
                    meta.ErrorCode = ((int)ErrorCode.商家Id不存在).ToString();
                    meta.ErrorMsg = ErrorCode.商家Id不存在.GetDescriptionFromEnumValue();

                    result.Meta = meta;

                    return result;
                }

                // This empty list is replaced at once by the query result on the next line.
                IList<Tag> tags = new List<Tag>();

                // Tags are matched by OwnerId against the merchant's UserId, not against the
                // merchant's Id.
                tags = Ioc.Kernel.Get<ITagRepository>().All.Where(x => !x.IsDelete && x.OwnerId == merchant.UserId).ToList();

                // Tags starts as an empty list, so a merchant with no tags gets an empty array
                // rather than null.
                TagListResponse tagListResponse = new TagListResponse()
                {
                    Tags = new List<TagResponse>()
                };

                if (tags != null && tags.Count > 0)
                {
                    tags.ToList().ForEach(tag =>
                    {
                        tagListResponse.Tags.Add(new TagResponse() {
                          Id=tag.Id,
                          TagName=tag.TagName
                        });
                    });
                }

                // Body is set only here; every early return sends a Meta with no Body.
                result.Body = tagListResponse;
            }
            catch (Exception exp)
            {
                LoggerHelper.Error(exp.Message, exp);

                meta.ErrorCode = ((int)ErrorCode.系统错误).ToString();
                meta.ErrorMsg = ErrorCode.系统错误.GetDescriptionFromEnumValue();
            }

            result.Meta = meta;

            return result;
        }
    }
}
