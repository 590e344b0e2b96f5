/*
 * Merchant-side operations on the workers a merchant owns: listing them, fetching one and
 * soft-deleting one. Each method first maps the merchant's login UserId to a live Merchant through
 * MerchantOfUser. It then queries the worker repository limited to that merchant, so a merchant
 * only reaches its own workers. Reads return an empty list or null when anything is missing. The
 * delete reports each failure through the ref Meta and stops at the first one.
 */
using System.Collections.Generic;
using System.Linq;
using BELVADEX.Caller.DI;
using BELVADEX.Caller.Framework.Utils;
using BELVADEX.Caller.WorkerApi.Framework.Common;
using BELVADEX.Caller.WorkerApi.Framework.QueryModel.Merchants;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;
using WebApiCommon;

namespace BELVADEX.Caller.WorkerApi.Framework.Merchant
{
    /// <summary>
    /// 商户的工人：列表、详情、删减
    /// </summary>
    public partial class MerchantInfo
    {
        /// <summary>
        /// 商户（按商户的 UserId）未删除的工人，先加入的在前；商户不存在时为空
        /// </summary>
        public List<MerchantWorker> GetMyWorkerListByMerchantId(int userId)
        {
            var merchant = MerchantOfUser(userId);
            if (merchant == null)
            {
                return new List<MerchantWorker>();
            }
            // Ordering by Id gives the order in which workers were added. Each row becomes a
            // MerchantWorker, whose constructor runs further repository queries for every worker.
            return Ioc.Kernel.Get<IWorkerRepository>().Find(x => x.MerchantId == merchant.Id && !x.IsDelete)
                .OrderBy(x => x.Id).Select(x => new MerchantWorker(x, merchant)).ToList();
        }

        /// <summary>
        /// 商户（按商户的 UserId）的一个工人（按工人编号），不存在时为 null
        /// </summary>
        public MerchantWorker GetWorkerById(int userId, string workerCode)
        {
            var merchant = MerchantOfUser(userId);
            // The code is matched only among this merchant's live workers, so a code that belongs
            // to another merchant's worker gives null.
            var worker = merchant == null ? null : Ioc.Kernel.Get<IWorkerRepository>().First(x => x.MerchantId == merchant.Id && !x.IsDelete && x.WorkerCode == workerCode);
            return worker == null ? null : new MerchantWorker(worker, merchant);
        }

        /// <summary>
        /// 商户删减工人（Token、WorkerId）：工人标记删除，登录名改为“登录名_UserId”以便再用
        /// </summary>
        public void DeleteMerchantWorker(dynamic acceptform, ref Meta meta)
        {
            string token = acceptform.Token?.ToString();
            if (string.IsNullOrWhiteSpace(token))
            {
                meta.ErrorCode = ErrorCode.System_AccessTokenIsInvalid.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.System_AccessTokenIsInvalid);
                return;
            }
            // A null result returns at once, leaving meta to whatever VerifyToken wrote.
            var t = new Helper().VerifyToken(token, ref meta);
            if (t == null)
            {
                return;
            }
            int workerId;
            // A missing or non-numeric WorkerId is a parameter error; the id must still name a
            // live worker of this merchant below.
            if (!int.TryParse(acceptform.WorkerId?.ToString(), out workerId))
            {
                meta.ErrorCode = ErrorCode.Params_Error.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.Params_Error);
                return;
            }
            var merchant = MerchantOfUser(t.UserId);
            if (merchant == null)
            {
                meta.ErrorCode = ErrorCode.MerchantNotExist.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.MerchantNotExist);
                return;
            }
            // The User navigation is loaded as well, so the login name can be changed in the same
            // edit.
            var worker = Ioc.Kernel.Get<IWorkerRepository>().First(x => x.Id == workerId && x.MerchantId == merchant.Id && !x.IsDelete, x => x.User);
            if (worker == null)
            {
                meta.ErrorCode = ErrorCode.WorkeridErr.GetHashCode().ToString();
                meta.ErrorMsg = EnumHelper.GetDescriptionFromEnumValue(ErrorCode.WorkeridErr);
                return;
            }
            worker.IsDelete = true;
            if (worker.User != null)
            {
                // Example: LoginName abc with UserId 42 becomes abc_42. A worker without a loaded
                // User keeps no renamed login.
                worker.User.LoginName = string.Format("{0}_{1}", worker.User.LoginName, worker.UserId);
            }
            // The deletion flag and the renamed login are handed together to WorkerProcessor.Edit.
            // On failure, its error code and message are copied into meta. On success, meta is
            // left untouched.
            var result = Ioc.Kernel.Get<WorkerProcessor>().Edit(worker);
            if (!result.IsSuccess)
            {
                meta.ErrorCode = result.ErrorCode.GetHashCode().ToString();
                meta.ErrorMsg = result.Message;
            }
        }

        /// <summary>
        /// Only a non-deleted merchant matches; null when the user has none.
        /// </summary>
        private static DomainModel.Aggregate.Merchant MerchantOfUser(int userId)
        {
            return Ioc.Kernel.Get<IMerchantRepository>().First(x => x.UserId == userId && !x.IsDelete);
        }
    }
}
