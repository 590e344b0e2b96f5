/*
 * Lookups and one worker-assignment step for the merchant order endpoints. MerchantWorkerQuery
 * reads merchants and their verified workers, and MerchantServiceOrderQuery reads one service
 * order. MasterMerchant turns a merchant's int Id into a Guid key and back.
 * MerchantAssignWorkerService takes such a key, resolves the merchant, worker and order, and hands
 * them to ServiceOrderProcessor.MerchantAssignWorker. Several methods wrap synchronous repository
 * calls in Task.FromResult.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;
using DomainModel.Service;
using Ninject;

namespace Queries
{
    namespace Query
    {
        /// <summary>
        /// 商户与其骑士的查询（商户订单接口）
        /// </summary>
        public class MerchantWorkerQuery
        {
            /// <summary>用户的商户</summary>
            public Task<Merchant> QueryTaolifeMByUserIdAsync(int userId)
            {
                // Returns null when the user has no undeleted merchant.
                return Ioc.Kernel.Get<IMerchantRepository>().All.FirstOrDefaultAsync(x => !x.IsDelete && x.UserId == userId);
            }

            /// <summary>商户已审核的骑士，新的在前</summary>
            public Task<List<Worker>> QueryWorkersByMerchantIdAsync(int merchantId)
            {
                // Only undeleted workers in Verified status are returned; pending or other
                // statuses are left out.
                return Ioc.Kernel.Get<IWorkerRepository>().All.Where(x => !x.IsDelete && x.MerchantId == merchantId && x.Status == WorkerStatus.Verified)
                    .OrderByDescending(x => x.CreateTime).ToListAsync();
            }

            /// <summary>总部编号对应的商户；没有时为 null</summary>
            public Task<MasterMerchant> GetMerchantByMasterIdAsync(long masterId)
            {
                var merchant = Ioc.Kernel.Get<IMerchantRepository>().First(x => !x.IsDelete && x.MasterMerchantID == masterId);
                // The Guid is built from the merchant's own Id, not from masterId, so
                // MerchantAssignWorkerService can recover the merchant from it.
                return Task.FromResult(merchant == null ? null : new MasterMerchant { Id = MasterMerchant.KeyOf(merchant.Id), Name = merchant.Name });
            }

            /// <summary>用户的商户</summary>
            public Task<Merchant> GetAsync(int userId) => QueryTaolifeMByUserIdAsync(userId);

            /// <summary>商户中符合条件的已审核骑士（项目不分）</summary>
            public async Task<List<DispatchWorker>> GetWorkersAsync(int merchantId, int projectId, Func<Worker, bool> predicate)
            {
                // The predicate runs in memory on the loaded list.
                var workers = await QueryWorkersByMerchantIdAsync(merchantId);
                return workers.Where(predicate).Select(x => new DispatchWorker(x)).ToList();
            }
        }

        /// <summary>
        /// 订单查询（商户订单接口）
        /// </summary>
        public class MerchantServiceOrderQuery
        {
            public Task<ServiceOrder> GetAsync(Guid orderId)
            {
                return Ioc.Kernel.Get<IServiceOrderRepository>().All.FirstOrDefaultAsync(x => x.Id == orderId);
            }
        }

        /// <summary>
        /// 总部编号找到的商户：Guid 标识由商户 Id 生成
        /// </summary>
        public class MasterMerchant
        {
            public Guid Id { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// The merchant id fills the first four bytes and every other part is zero, so merchant
            /// 5 becomes 00000005-0000-0000-0000-000000000000.
            /// </summary>
            public static Guid KeyOf(int merchantId) => new Guid(merchantId, 0, 0, new byte[8]);

            /// <summary>
            /// ToByteArray writes the first field little-endian, so reading an Int32 at offset 0 on
            /// little-endian hardware returns KeyOf's input: KeyOf(5) gives back 5. The remaining
            /// bytes are ignored.
            /// </summary>
            public static int MerchantIdOf(Guid key) => BitConverter.ToInt32(key.ToByteArray(), 0);
        }

        /// <summary>
        /// 派单用的骑士信息
        /// </summary>
        public class DispatchWorker
        {
            public DispatchWorker(Worker worker)
            {
                Id = worker.Id;
                // Name falls back to the phone number when the worker has no user or no login
                // name.
                User = new DispatchWorkerUser { Name = worker.User?.LoginName ?? worker.PhoneNumber, DisplayName = worker.Name, Mobile = worker.PhoneNumber };
                // The status text depends only on AllowAcceptOrder.
                CurrentStatus = worker.AllowAcceptOrder ? "接单中" : "休息中";
                // Credit points are the worker's accumulated order count.
                CreditPoints = worker.OrderCount;
                City = worker.Location;
                // Null when there is no head portrait; otherwise the stored name is appended to
                // the 1x1 head picture path.
                HeadImgUrl = string.IsNullOrEmpty(worker.HeadPortrait) ? null : WebApiCommon.PicturePath.HeadPicturePathFor1x1 + worker.HeadPortrait;
            }

            public int Id { get; set; }

            public DispatchWorkerUser User { get; set; }

            public string CurrentStatus { get; set; }

            /// <summary>
            /// The constructor leaves this null.
            /// </summary>
            public decimal? ServicePrice { get; set; }

            /// <summary>信用分（累计接单数）</summary>
            public int CreditPoints { get; set; }

            public string City { get; set; }

            public string HeadImgUrl { get; set; }
        }

        /// <summary>
        /// 派单用的骑士账号
        /// </summary>
        public class DispatchWorkerUser
        {
            public string Name { get; set; }

            public string DisplayName { get; set; }

            public string Mobile { get; set; }

            /// <summary>
            /// DispatchWorker does not set this, so it stays null.
            /// </summary>
            public DateTime? LastLoginTime { get; set; }
        }

        /// <summary>
        /// 按商户的 Guid 标识给订单指派骑士
        /// </summary>
        public class MerchantAssignWorkerService
        {
            public Task<AssignResult> AssignWorkerToMerchant(Guid merchantKey, int workerId, Guid orderId)
            {
                // Expects a key made by MasterMerchant.KeyOf.
                int merchantId = MasterMerchant.MerchantIdOf(merchantKey);
                // User is included because it is passed as the acting user to
                // MerchantAssignWorker.
                var merchant = Ioc.Kernel.Get<IMerchantRepository>().All.Include(x => x.User).FirstOrDefault(x => !x.IsDelete && x.Id == merchantId);
                // The worker must belong to this merchant; a worker of another merchant counts as
                // missing.
                var worker = Ioc.Kernel.Get<IWorkerRepository>().First(x => !x.IsDelete && x.MerchantId == merchantId && x.Id == workerId);
                var order = Ioc.Kernel.Get<IServiceOrderRepository>().First(x => x.Id == orderId);
                if (merchant == null || worker == null || order == null)
                {
                    // The message names the first missing entity, checked in the order merchant,
                    // worker, order.
                    return Task.FromResult(new AssignResult { Action = ErrorCode.EntityNotFound, Message = merchant == null ? "商户不存在" : worker == null ? "师傅不存在" : "订单不存在" });
                }
                var result = Ioc.Kernel.Get<ServiceOrderProcessor>().MerchantAssignWorker(order, worker, merchant.User);
                // On success Action is ActionResult.SUCCESS; otherwise the processor's error code
                // and message are passed through.
                return Task.FromResult(new AssignResult { Action = result.IsSuccess ? ActionResult.SUCCESS : result.ErrorCode, Message = result.IsSuccess ? "指派成功" : result.Message });
            }
        }

        /// <summary>
        /// 指派结果
        /// </summary>
        public class AssignResult
        {
            public ErrorCode Action { get; set; }

            public string Message { get; set; }
        }
    }
}
