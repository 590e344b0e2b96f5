/*
 * Adds a tag for the calling merchant. The JSON body supplies a token and a tag name. The token is
 * verified, the caller's undeleted merchant record is loaded, and a new tag is saved in the 审核中
 * state, linked to the first step of the MerchantTagAudit template. Every response carries a Meta
 * whose ErrorCode is an ErrorCode member's numeric value as a string, alongside a message.
 */
using DomainModel.Aggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Newtonsoft.Json.Linq;
using Ninject;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Framework.Merchant;

namespace BELVADEX.Caller.WorkerApi.Controllers.Merchant.v1
{
    public partial class MerchantController : ApiController
    {
        /// <summary>
        /// 添加我的标签
        /// </summary>
        [HttpPost]
        [Route("api/Merchant/v1/tag")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async System.Threading.Tasks.Task<BaseResponse<object>> PostAddTag(JObject obj)
        {
            var response = new BaseResponse<object>();
            // A missing body is rejected before any field is read, using a fresh Meta rather than
            // the one built below.
            if (obj == null)
            {
                response.Meta = new Meta()
                {
                    ErrorCode = ErrorCode.缺少额必填参数.GetHashCode().ToString(),
                    ErrorMsg = ErrorCode.缺少额必填参数.GetDescriptionFromEnumValue()
                };
                return response;
            }
            // Dynamic member access on a JObject yields null for an absent property, so the ?.
            // calls below turn a missing Token or TagName into null instead of throwing.
            dynamic json = obj;
            // Meta starts as success. Each failure branch overwrites it before returning, and the
            // success path returns it unchanged.
            var meta = new Meta()
            {
                ErrorCode = ErrorCode.操作成功.GetHashCode().ToString(),
                ErrorMsg = ErrorCode.操作成功.GetDescriptionFromEnumValue()
            };
            try
            {
                var sign = (string)json.Token?.ToString();
                var tagName = (string)json.TagName?.ToString();
                if (string.IsNullOrEmpty(sign))
                {
                    meta.ErrorCode = ErrorCode.不能为空.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.不能为空.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                var helper = new Helper();
                // On failure VerifyToken returns null after writing its own code and message into
                // meta through ref, so the branch below only attaches meta.
                var token = helper.VerifyToken(sign, ref meta);
                if (token == null)
                {
                    response.Meta = meta;
                    return response;
                }
                // TagName is checked after the token, so an invalid token is reported even when
                // TagName is also empty.
                if (string.IsNullOrEmpty(tagName))
                {
                    meta.ErrorCode = ErrorCode.缺少额必填参数.GetHashCode().ToString();
                    meta.ErrorMsg = string.Format("{0},不能为空", "TagName");
                    response.Meta = meta;
                    return response;
                }
                // Soft-deleted merchants are skipped, so a deleted merchant gets the 商户不存在 error.
                var merchant = await Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(a => !a.IsDelete && a.UserId == token.UserId);
                if (merchant == null)
                {
                    meta.ErrorCode = ErrorCode.商户不存在.GetHashCode().ToString();
                    meta.ErrorMsg = ErrorCode.商户不存在.GetDescriptionFromEnumValue();
                    response.Meta = meta;
                    return response;
                }
                // Only this owner's undeleted tags in 审核中 or 审核通过 count toward the cap. Tags in
                // any other status are ignored.
                var merchantTags = Ioc.Kernel.Get<ITagRepository>().Count(item=> item.OwnerId ==  merchant.UserId && item.OwnerType == merchant.UserType && !item.IsDelete && (item.ApplicationFormsStatus == ApplicationFormsStatusEnum.审核中 || item.ApplicationFormsStatus == ApplicationFormsStatusEnum.审核通过));
                // With 19 counted tags this request goes through and becomes the 20th. With 20 it
                // is refused.
                if (merchantTags>=20)
                {
                    meta.ErrorCode = ErrorCode.操作失败.GetHashCode().ToString();
                    meta.ErrorMsg = "最多设置20个标签哦";
                    response.Meta = meta;
                    return response;
                }
                // The new tag starts in 审核中, so it counts toward the cap as soon as it is saved.
                var tag = new Tag()
                {
                    TagName = tagName,
                    OwnerId = merchant.UserId,
                    OwnerType = merchant.UserType,
                    ApplicationFormsCreateDate = DateTime.Now,
                    ApplicationFormsStatus = ApplicationFormsStatusEnum.审核中,
                    IsDelete = false
                };
                // The audit flow begins at step No 1 of the MerchantTagAudit template.
                var auditStep = Ioc.Kernel.Get<IAuditStepRepository>().First(a => a.AuditTemplateId == AuditTemplateEnum.MerchantTagAudit && a.No == 1);
                if (auditStep == null)
                {
                    meta.ErrorCode = ErrorCode.操作失败.GetHashCode().ToString();
                    meta.ErrorMsg = "商户标签审核模板不存在";
                    response.Meta = meta;
                    return response;
                }
                tag.AuditFlow = new DomainModel.Aggregate.AuditAggregate.AuditFlow()
                {
                    AuditStepNow = auditStep,
                    AuditTemplate = auditStep.AuditTemplateId
                };
                // Saving is the last step, so every check above must pass before a tag is stored.
                Ioc.Kernel.Get<ITagRepository>().Add(tag);
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or the save is logged, and meta is replaced with
                // the 操作失败 code and its description.
                LoggerHelper.Error(ex.Message, ex);
                meta.ErrorCode = ErrorCode.操作失败.GetHashCode().ToString();
                meta.ErrorMsg = ErrorCode.操作失败.GetDescriptionFromEnumValue();
            }
            response.Meta = meta;
            return response;
        }
    }
}
