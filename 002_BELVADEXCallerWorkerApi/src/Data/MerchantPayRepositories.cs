/*
 * Gives each settlement, reward-and-punishment and service-server entity a repository class that
 * implements its domain interface, inheriting everything from Repository<T>.
 */
using DomainModel.Aggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class MerchantSettlementRepository : Repository<MerchantSettlement>, IMerchantSettlementRepository { }

    public class OrderSettlementRepository : Repository<OrderSettlement>, IOrderSettlementRepository { }

    public class RewardAndPunishMoneyRepository : Repository<RewardAndPunishMoney>, IRewardAndPunishMoneyRepository { }

    public class ServiceServerRepository : Repository<ServiceServer>, IServiceServerRepository { }
}
