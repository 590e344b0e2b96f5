/*
 * Resolves a verified token to a merchant-side account: the merchant that owns the user, or else a
 * worker linked to a live merchant. It first runs the shared VerifyToken and keeps its failure
 * meta. It then queries repositories from the Ninject kernel in that order, so a user who is both
 * a merchant and a worker is treated as the merchant.
 */
using DomainModel.Enum;
using DomainModel.Repository;
using Ninject;
using WebApiCommon;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Token;
using BELVADEX.Caller.Framework.Utils;

namespace BELVADEX.Caller.WorkerApi.Framework.Common
{
    public partial class Helper
    {
        /// <summary>
        /// 验证商户端账号的 token：商户本人，或属于某个商户的员工（骑士）
        /// </summary>
        public AccountToken VerifyAccountToken(string token, ref Meta meta)
        {
            var found = VerifyToken(token, ref meta);
            if (found == null)
            {
                return null;
            }
            // Only a non-deleted merchant whose UserId is the token's user matches; AccountId is
            // the merchant's own Id.
            var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => x.UserId == found.UserId && !x.IsDelete);
            if (merchant != null)
            {
                return new AccountToken { Key = found.Key, UserId = found.UserId, ExType = AccountTypeEnum.Merchant, AccountId = merchant.Id, ParentUserId = merchant.UserId };
            }
            // A deleted or unlinked worker, or one whose merchant is deleted or missing, falls
            // through to the MerchantNotExists error. For staff, AccountId is the worker's Id and
            // ParentUserId is the owning merchant's user.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(x => x.UserId == found.UserId && !x.IsDelete && x.MerchantId != null);
            var owner = worker == null ? null : Ioc.Kernel.Get<IMerchantRepository>().First(x => x.Id == worker.MerchantId && !x.IsDelete);
            if (owner != null)
            {
                return new AccountToken { Key = found.Key, UserId = found.UserId, ExType = AccountTypeEnum.Staff, AccountId = worker.Id, ParentUserId = owner.UserId };
            }
            // Meta carries the numeric enum value as text along with its description.
            meta.ErrorCode = ((int)ErrorCode.MerchantNotExists).ToString();
            meta.ErrorMsg = ErrorCode.MerchantNotExists.GetDescriptionFromEnumValue();
            return null;
        }
    }
}
