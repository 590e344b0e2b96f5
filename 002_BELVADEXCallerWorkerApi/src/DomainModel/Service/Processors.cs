/*
 * Holds two small domain services. WorkerProcessor switches a worker's order-taking and calling on
 * or off and saves the worker through one shared Set helper. UserProcessor records who recommended
 * a user, saving the change at once.
 */
using DomainModel.Aggregate;
using DomainModel.Common;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service
{
    /// <summary>
    /// 师傅
    /// </summary>
    public partial class WorkerProcessor
    {
        private readonly IWorkerRepository workerRepository;

        public WorkerProcessor(IWorkerRepository workerRepository)
        {
            this.workerRepository = workerRepository;
        }

        /// <summary>开始接单</summary>
        public void AllowAcceptOrder(Aggregate.Worker worker) => Set(worker, () => worker.AllowAcceptOrder = true);

        /// <summary>暂停接单</summary>
        public void NotAllowAcceptOrder(Aggregate.Worker worker) => Set(worker, () => worker.AllowAcceptOrder = false);

        /// <summary>开启呼叫</summary>
        public void AllowCall(Aggregate.Worker worker) => Set(worker, () => worker.CanCall = true);

        /// <summary>关闭呼叫</summary>
        public void NotAllowCall(Aggregate.Worker worker) => Set(worker, () => worker.CanCall = false);

        /// <summary>
        /// Runs the change on the worker first and then saves, so the saved state always includes
        /// the change.
        /// </summary>
        private void Set(Aggregate.Worker worker, System.Action change)
        {
            change();
            workerRepository.Save(worker);
        }
    }

    /// <summary>
    /// 用户
    /// </summary>
    public class UserProcessor
    {
        private readonly IUserRepository userRepository;

        public UserProcessor(IUserRepository userRepository)
        {
            this.userRepository = userRepository;
        }

        /// <summary>
        /// 设置推荐人
        /// </summary>
        public ActionResult SetRecommendInfo(User owner, User user)
        {
            // A missing owner or a user recommending themselves is refused, and nothing is saved.
            if (owner == null || owner.UserId == user.UserId)
            {
                return ActionResult.Fail(new ActionResult(), ErrorCode.WorkerRecommendedWorkerStatusError, "推荐人无效");
            }
            // An existing recommender is overwritten without a check.
            user.RecommendUserId = owner.UserId;
            userRepository.Save(user);
            return ActionResult.Succeed(new ActionResult());
        }
    }
}
