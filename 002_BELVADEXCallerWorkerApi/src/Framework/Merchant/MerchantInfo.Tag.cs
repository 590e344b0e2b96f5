/*
 * Merchant tag operations in the Status/Msg/Data style, each returning an already completed task.
 * Merchants are looked up by their Id, but tags are owned by the merchant's UserId and UserType,
 * so every query goes through FindMerchant first. Listing filters by approval status, and deletion
 * soft-deletes one owned tag. Adding copies platform tags into new merchant tags that start in the
 * merchant tag audit flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.WorkerApi.Models.Tag;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    /// <summary>
    /// 商户标签（Status/Msg/Data 形式接口使用）
    /// </summary>
    public partial class MerchantInfo
    {
        /// <summary>
        /// 商户已通过审核的标签
        /// </summary>
        public Task<TagListResponse> GetMerchantTag(int merchantId)
        {
            // An unknown or deleted merchant yields an empty list rather than an error status.
            return Task.FromResult(new TagListResponse(MerchantTags(merchantId, ApplicationFormsStatusEnum.审核通过)));
        }

        /// <summary>
        /// 商户审核中的标签
        /// </summary>
        public Task<TagListResponse> GetMerchantAuditTags(int merchantId)
        {
            return Task.FromResult(new TagListResponse(MerchantTags(merchantId, ApplicationFormsStatusEnum.审核中)));
        }

        /// <summary>
        /// 删除商户的一个标签
        /// </summary>
        public Task<BaseResponse<object>> DelTags(int tagId, int merchantId)
        {
            var result = new BaseResponse<object> { Status = StatusCodeEnum.Success };
            DomainModel.Aggregate.Merchant merchant = FindMerchant(merchantId);
            var repository = Ioc.Kernel.Get<ITagRepository>();
            // The owner check makes a tag id of another owner read as not found, the same as a
            // missing or deleted tag or an unknown merchant.
            Tag tag = merchant == null ? null : repository.First(a => a.Id == tagId && a.OwnerId == merchant.UserId && a.OwnerType == merchant.UserType && !a.IsDelete);
            if (tag == null)
            {
                result.Status = StatusCodeEnum.ParameterError;
                result.Msg = "标签不存在";
                return Task.FromResult(result);
            }
            tag.IsDelete = true;
            // Soft delete: the row stays and is only flagged.
            repository.Save(tag);
            return Task.FromResult(result);
        }

        /// <summary>
        /// 给商户批量增加标签：TagIds 为平台标签的 Id（逗号分隔或 JSON 数组），新标签进入商户标签审核；userId 为操作人
        /// </summary>
        public Task<BaseResponse<object>> AddTags(string tagIds, int merchantId, int userId)
        {
            var result = new BaseResponse<object> { Status = StatusCodeEnum.Success };
            DomainModel.Aggregate.Merchant merchant = FindMerchant(merchantId);
            var repository = Ioc.Kernel.Get<ITagRepository>();
            // Example: 3,5 and ["3", "5"] both give [3, 5]. An entry that is not a number becomes
            // 0 instead of being dropped, and duplicates are kept, so 3,3 adds two copies.
            List<int> ids = (tagIds ?? "").Split(new[] { ',', '[', ']', '"', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.TryParse(s, out int id) ? id : 0).ToList();
            // Each id costs one repository lookup. A missing id leaves null in the list, which the
            // next check turns into an error before anything is written.
            List<Tag> sources = ids.Select(id => repository.First(a => a.Id == id && !a.IsDelete)).ToList();
            // Validation is all-or-nothing: one unknown id rejects the whole batch. When both are
            // wrong, the message names the merchant.
            if (merchant == null || ids.Count == 0 || sources.Contains(null))
            {
                result.Status = StatusCodeEnum.ParameterError;
                result.Msg = merchant == null ? "商户不存在" : "标签不存在";
                return Task.FromResult(result);
            }
            // New tags enter the audit at step No 1 of the merchant tag template; without that
            // step nothing is added.
            AuditStep auditStep = Ioc.Kernel.Get<IAuditStepRepository>().First(a => a.AuditTemplateId == AuditTemplateEnum.MerchantTagAudit && a.No == 1);
            if (auditStep == null)
            {
                result.Status = StatusCodeEnum.ServerError;
                result.Msg = "商户标签审核模板不存在";
                return Task.FromResult(result);
            }
            foreach (Tag source in sources)
            {
                // Only the name comes from the source tag. The owner becomes the merchant's user,
                // and the status starts as under audit at the step found above.
                repository.Add(new Tag
                {
                    TagName = source.TagName,
                    OwnerId = merchant.UserId,
                    OwnerType = merchant.UserType,
                    ApplicationFormsCreateDate = DateTime.Now,
                    ApplicationFormsStatus = ApplicationFormsStatusEnum.审核中,
                    IsDelete = false,
                    AuditFlow = new AuditFlow { AuditStepNow = auditStep, AuditTemplate = auditStep.AuditTemplateId }
                });
            }
            return Task.FromResult(result);
        }

        private static DomainModel.Aggregate.Merchant FindMerchant(int merchantId)
        {
            return Ioc.Kernel.Get<IMerchantRepository>().First(a => a.Id == merchantId && !a.IsDelete);
        }

        /// <summary>
        /// Returns an empty list for an unknown merchant. Otherwise it returns the live tags owned
        /// by that merchant's user that have exactly the given status.
        /// </summary>
        private static IList<Tag> MerchantTags(int merchantId, ApplicationFormsStatusEnum status)
        {
            DomainModel.Aggregate.Merchant merchant = FindMerchant(merchantId);
            return merchant == null
                ? new List<Tag>()
                : Ioc.Kernel.Get<ITagRepository>().Find(a => a.OwnerId == merchant.UserId && a.OwnerType == merchant.UserType && a.ApplicationFormsStatus == status && !a.IsDelete);
        }
    }
}
