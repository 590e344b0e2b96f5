/*
 * Lets an individual worker or a merchant take an order from the scramble pool. Both IWANTYOU
 * overloads run the same CanScramble check against the taker's service type ids, then set the
 * provider fields and status. They then call Take, which stamps the accept time, attaches a valid
 * online reward, writes an operating record and saves the order. The outcome comes back as the
 * bool return plus the ref error code, which is set to SUCCESS only when the order is taken.
 */
using System;
using System.Linq;
using BELVADEX.Caller.Framework.BasicEnum;
using DomainModel.Aggregate;
using DomainModel.Aggregate.OrderAggregate;
using DomainModel.Enum;
using DomainModel.Repository;

namespace DomainModel.Service.ScrambleService
{
    /// <summary>
    /// 抢单：个人师傅或商户抢抢单池中的订单
    /// </summary>
    public class ScrambleOrderProcessor
    {
        private readonly IServiceOrderRepository orderRepository;
        private readonly IWorkerRepository workerRepository;
        private readonly IRewardConfigurationRepository rewardRepository;

        public ScrambleOrderProcessor(IServiceOrderRepository orderRepository, IWorkerRepository workerRepository, IRewardConfigurationRepository rewardRepository)
        {
            this.orderRepository = orderRepository;
            this.workerRepository = workerRepository;
            this.rewardRepository = rewardRepository;
        }

        /// <summary>
        /// 个人师傅抢单：须是抢单中的订单，且师傅开通了该工种
        /// </summary>
        public bool IWANTYOU(ServiceOrder order, Aggregate.Worker worker, string rewardId, ref ErrorCode code)
        {
            // On failure CanScramble has already set code, and nothing is changed or saved.
            if (!CanScramble(order, worker.Services.Select(x => x.ServiceTypeId).ToList(), ref code))
            {
                return false;
            }
            order.ServiceProviderType = UserTypeEnum.Worker;
            order.ServiceProviderId = worker.UserId;
            // A worker goes straight to ServicerAccepted. A merchant's order goes to Server
            // instead and still has no assigned worker.
            order.Status = OrderStatusEnum.ServicerAccepted;
            Take(order, rewardId, worker.User, worker.Name);
            // Only the worker path raises the taker's order count; the merchant overload changes
            // no counter.
            worker.OrderCount++;
            workerRepository.Save(worker);
            code = ErrorCode.SUCCESS;
            return true;
        }

        /// <summary>
        /// 商户抢单：订单归商户，等商户的骑士抢或商户派单
        /// </summary>
        public bool IWANTYOU(ServiceOrder order, Merchant merchant, string rewardId, ref ErrorCode code)
        {
            if (!CanScramble(order, merchant.Services.Select(x => x.ServiceTypeId).ToList(), ref code))
            {
                return false;
            }
            order.ServiceProviderType = UserTypeEnum.Merchant;
            order.ServiceProviderId = merchant.UserId;
            order.Status = OrderStatusEnum.Server;
            Take(order, rewardId, merchant.User, merchant.Name);
            code = ErrorCode.SUCCESS;
            return true;
        }

        private static bool CanScramble(ServiceOrder order, System.Collections.Generic.List<int> serviceTypeIds, ref ErrorCode code)
        {
            // Only orders still in ClosePayment status can be taken. Any other status is reported
            // as already scrambled.
            if (order.Status != OrderStatusEnum.ClosePayment)
            {
                code = ErrorCode.ORDER_HAS_SCRAMBLED;
                return false;
            }
            // An empty service list passes, so a taker with no service types can take any order.
            // The type id comes from the loaded ServiceType, else ServiceTypeId, else 0. For
            // example, ids [3,5] and an order of type 4 fail with NO_ORDER_ACCESS.
            if (serviceTypeIds.Count > 0 && !serviceTypeIds.Contains(order.ServiceType?.Id ?? order.ServiceTypeId ?? 0))
            {
                code = ErrorCode.NO_ORDER_ACCESS;
                return false;
            }
            return true;
        }

        private void Take(ServiceOrder order, string rewardId, User user, string name)
        {
            order.AcceptTime = DateTime.Now;
            // A reward id that is not a number, or that names a deleted or offline reward, is
            // ignored, and the order keeps its previous RewardId.
            if (int.TryParse(rewardId, out int id) && rewardRepository.First(x => x.ID == id && !x.IsDelete && x.Status == OnOffLineEnum.Online) != null)
            {
                order.RewardId = id;
            }
            order.AddOperatingRecord(user, name, $"{name}抢单", OrderOperatingEnum.Scramble);
            orderRepository.Save(order);
        }
    }
}
