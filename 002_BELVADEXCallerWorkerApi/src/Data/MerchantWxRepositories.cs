using DomainModel.Aggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class MerchantSettlementRepository : Repository<MerchantSettlement>, IMerchantSettlementRepository { }
}
