using DomainModel.Aggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class WorkerRepository : Repository<Worker>, IWorkerRepository { }

    public class MerchantRepository : Repository<Merchant>, IMerchantRepository { }

    public class ServiceTypeRepository : Repository<ServiceType>, IServiceTypeRepository { }

    public class ServiceConfigurationRepository : Repository<ServiceConfiguration>, IServiceConfigurationRepository { }

    public class UOMRepository : Repository<UOM>, IUOMRepository { }

    public class ServiceDeafaultPriceRepository : Repository<ServiceDefaultPrice>, IServiceDeafaultPriceRepository { }
}
