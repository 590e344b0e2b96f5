using DomainModel.Aggregate;

namespace DomainModel.Repository
{
    public interface IMerchantSettlementRepository : IRepository<MerchantSettlement> { }
}
