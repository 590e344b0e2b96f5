/*
 * Declares repositories for merchant and order settlements, reward-and-punishment money and
 * service servers, each only IRepository<T> for its aggregate.
 */
using DomainModel.Aggregate;

namespace DomainModel.Repository
{
    public interface IMerchantSettlementRepository : IRepository<MerchantSettlement> { }

    public interface IOrderSettlementRepository : IRepository<OrderSettlement> { }

    public interface IRewardAndPunishMoneyRepository : IRepository<RewardAndPunishMoney> { }

    public interface IServiceServerRepository : IRepository<ServiceServer> { }
}
