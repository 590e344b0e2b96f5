/*
 * Declares one repository interface for each account-side aggregate: worker types, certifications,
 * agents, accounts, account details, withdrawal accounts, withdrawals and settlements. Each adds
 * nothing to IRepository<T>.
 */
using DomainModel.Aggregate;

namespace DomainModel.Repository
{
    public interface IWorkerSystemTypeRepository : IRepository<WorkerSystemType> { }

    public interface IWorkerCertificationRepository : IRepository<WorkerCertification> { }

    public interface IAgentRepository : IRepository<Agent> { }

    public interface IAccountRepository : IRepository<Account> { }

    public interface IAccountDetailRepository : IRepository<AccountDetail> { }

    public interface IUserAccountInfoRepository : IRepository<UserAccountInfo> { }

    public interface IAccountWithdrawalsRepository : IRepository<AccountWithdrawals> { }

    public interface IWorkerSettlementRepository : IRepository<WorkerSettlement> { }
}
