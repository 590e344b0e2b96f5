/*
 * Repository classes for users, clients, workers, merchants, audits, QR scenes and the
 * service-type and dictionary entities. Each one adds nothing to Repository<T> beyond a concrete
 * type for its domain interface, which Ioc finds by scanning this namespace.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.QRCodeAggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class UserRepository : Repository<User>, IUserRepository { }

    public class ClientRepository : Repository<Client>, IClientRepository { }

    public class WorkerRepository : Repository<Worker>, IWorkerRepository { }

    /// <summary>
    /// Resolved as IMerchantRepository by the merchant token check, and also created directly by
    /// ScrambleOrderRepository, bypassing the container.
    /// </summary>
    public class MerchantRepository : Repository<Merchant>, IMerchantRepository { }

    public class TagRepository : Repository<Tag>, ITagRepository { }

    public class AuditStepRepository : Repository<AuditStep>, IAuditStepRepository { }

    public class WorkerRegisterApplicationFormsRepository : Repository<WorkerRegisterApplicationForms>, IWorkerRegisterApplicationFormsRepository { }

    public class TempQRCodeSceneRepository : Repository<TempQRCodeScene>, ITempQRCodeSceneRepository { }

    public class DescriptionDictionariesItemRepository : Repository<DescriptionDictionariesItem>, IDescriptionDictionariesItemRepository { }

    public class NewDescriptionDictionariesItemRepository : Repository<NewDescriptionDictionariesItem>, INewDescriptionDictionariesItemRepository { }

    public class ServiceTypeRepository : Repository<ServiceType>, IServiceTypeRepository { }

    public class ServiceConfigurationRepository : Repository<ServiceConfiguration>, IServiceConfigurationRepository { }

    public class UOMRepository : Repository<UOM>, IUOMRepository { }

    public class ServiceDeafaultPriceRepository : Repository<ServiceDefaultPrice>, IServiceDeafaultPriceRepository { }
}
