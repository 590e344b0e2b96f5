using DomainModel.Aggregate;

namespace DomainModel.Repository
{
    public interface IWorkerRepository : IRepository<Worker> { }

    public interface IMerchantRepository : IRepository<Merchant> { }

    public interface IServiceTypeRepository : IRepository<ServiceType> { }

    public interface IServiceConfigurationRepository : IRepository<ServiceConfiguration> { }

    public interface IUOMRepository : IRepository<UOM> { }

    public interface IServiceDeafaultPriceRepository : IRepository<ServiceDefaultPrice> { }
}
