/*
 * Manages a client's marks on service providers, favorites and praises, through one generic base
 * class. The two public classes only map their worker and merchant overloads onto the base's Mark
 * and Unmark with the matching owner type, passing a null id when the provider is null. Mark and
 * Unmark both run Check first, then look up the existing mark for the same client, owner id and
 * owner type. Mark refuses a second mark and otherwise adds a new row; Unmark refuses when there
 * is none and otherwise deletes it.
 */
using System;
using DomainModel.Aggregate;
using DomainModel.Common;
using DomainModel.Contract;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 客户收藏
    /// </summary>
    public class CollectorProcessor : ClientMarkProcessor<Favorite>
    {
        public CollectorProcessor(IFavoriteRepository favoriteRepository) : base(favoriteRepository, "收藏")
        {
        }

        /// <summary>收藏师傅</summary>
        public ActionResult Collect(IClient client, IWorker worker) => Mark(client, worker?.Id, UserType.Worker);

        /// <summary>收藏商户</summary>
        public ActionResult Collect(IClient client, IMerchant merchant) => Mark(client, merchant?.Id, UserType.Merchant);

        /// <summary>取消收藏师傅</summary>
        public ActionResult CancelCollect(IClient client, IWorker worker) => Unmark(client, worker?.Id, UserType.Worker);

        /// <summary>取消收藏商户</summary>
        public ActionResult CancelCollect(IClient client, IMerchant merchant) => Unmark(client, merchant?.Id, UserType.Merchant);
    }

    /// <summary>
    /// 客户点赞
    /// </summary>
    public class PraiseProcessor : ClientMarkProcessor<Praise>
    {
        public PraiseProcessor(IPraiseRepository praiseRepository) : base(praiseRepository, "点赞")
        {
        }

        /// <summary>给师傅点赞</summary>
        public ActionResult Praise(IClient client, IWorker worker) => Mark(client, worker?.Id, UserType.Worker);

        /// <summary>给商户点赞</summary>
        public ActionResult Praise(IClient client, IMerchant merchant) => Mark(client, merchant?.Id, UserType.Merchant);

        /// <summary>取消师傅点赞</summary>
        public ActionResult CancelPraise(IClient client, IWorker worker) => Unmark(client, worker?.Id, UserType.Worker);

        /// <summary>取消商户点赞</summary>
        public ActionResult CancelPraise(IClient client, IMerchant merchant) => Unmark(client, merchant?.Id, UserType.Merchant);
    }

    /// <summary>
    /// 客户对服务商的标记：每个客户对每个服务商至多一条
    /// </summary>
    public abstract class ClientMarkProcessor<T> where T : ClientMark, new()
    {
        private readonly IRepository<T> repository;
        /// <summary>
        /// Word appended to the duplicate-mark and missing-mark failure messages, set by each
        /// subclass.
        /// </summary>
        private readonly string name;

        protected ClientMarkProcessor(IRepository<T> repository, string name)
        {
            this.repository = repository;
            this.name = name;
        }

        protected ActionResult Mark(IClient client, int? ownerId, UserType ownerType)
        {
            var result = Check(client, ownerId, ownerType);
            if (result != null)
            {
                return result;
            }
            if (Find(client, ownerId.Value, ownerType) != null)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.BizError, "已" + name);
            }
            // ownerId.Value cannot fail here, because Check returns null only when ownerId has a
            // value. The new mark takes the current time.
            repository.Add(new T { ClientId = client.Id, OwnerId = ownerId.Value, OwnerType = ownerType, CreateTime = DateTime.Now });
            return ActionResult.Succeed(new ActionResult());
        }

        protected ActionResult Unmark(IClient client, int? ownerId, UserType ownerType)
        {
            var result = Check(client, ownerId, ownerType);
            if (result != null)
            {
                return result;
            }
            var mark = Find(client, ownerId.Value, ownerType);
            if (mark == null)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.BizError, "未" + name);
            }
            // Unmark removes the row returned by Find. A second call then finds nothing and fails
            // with the missing-mark message.
            repository.Delete(mark);
            return ActionResult.Succeed(new ActionResult());
        }

        private ActionResult Check(IClient client, int? ownerId, UserType ownerType)
        {
            if (client == null)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.UserNotFound, "客户不存在");
            }
            if (ownerId == null)
            {
                // The owner type picks the error: Worker gives the worker error, and any other
                // type gives the merchant error.
                return ownerType == UserType.Worker
                    ? ActionResult.Fail(new ActionResult(), ErrorCode.Error_Get_WorkerIsNotExist, "师傅不存在")
                    : ActionResult.Fail(new ActionResult(), ErrorCode.MerchantNotExist, "商户不存在");
            }
            // Null means the input passed; Mark and Unmark return any non-null result unchanged.
            return null;
        }

        private T Find(IClient client, int ownerId, UserType ownerType)
        {
            // Matches on client id, owner id and owner type together, so a client may mark a
            // worker and a merchant with the same id separately. Returns null when there is no
            // match.
            return repository.First(a => a.ClientId == client.Id && a.OwnerId == ownerId && a.OwnerType == ownerType);
        }
    }
}
