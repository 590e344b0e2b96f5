/*
 * Declares the repository contracts for user accounts, service providers, audit steps,
 * registration and service catalogue data, each an empty narrowing of the generic IRepository.
 */
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.QRCodeAggregate;

namespace DomainModel.Repository
{
    public interface IUserRepository : IRepository<User> { }

    public interface IClientRepository : IRepository<Client> { }

    /// <summary>
    /// WorkerRegisterApplicationFormsProcessor queries this for an undeleted worker with the
    /// applicant's phone number and UserId 0 before building a new one.
    /// </summary>
    public interface IWorkerRepository : IRepository<Worker> { }

    public interface IMerchantRepository : IRepository<Merchant> { }

    public interface ITagRepository : IRepository<Tag> { }

    /// <summary>
    /// The register processors look up step No 1 of a template here as the first step of a new
    /// audit flow.
    /// </summary>
    public interface IAuditStepRepository : IRepository<AuditStep> { }

    public interface IWorkerRegisterApplicationFormsRepository : IRepository<WorkerRegisterApplicationForms> { }

    public interface ITempQRCodeSceneRepository : IRepository<TempQRCodeScene> { }

    public interface IDescriptionDictionariesItemRepository : IRepository<DescriptionDictionariesItem> { }

    public interface INewDescriptionDictionariesItemRepository : IRepository<NewDescriptionDictionariesItem> { }

    public interface IServiceTypeRepository : IRepository<ServiceType> { }

    public interface IServiceConfigurationRepository : IRepository<ServiceConfiguration> { }

    public interface IUOMRepository : IRepository<UOM> { }

    public interface IServiceDeafaultPriceRepository : IRepository<ServiceDefaultPrice> { }
}
