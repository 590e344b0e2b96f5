/*
 * Gives each account, worker and settlement entity an empty repository class that implements its
 * domain repository interface. All storage work is inherited from Repository<T>, and Ioc binds
 * each interface to these classes by scanning this namespace.
 */
using DomainModel.Aggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class WorkerSystemTypeRepository : Repository<WorkerSystemType>, IWorkerSystemTypeRepository { }

    public class WorkerCertificationRepository : Repository<WorkerCertification>, IWorkerCertificationRepository { }

    public class AgentRepository : Repository<Agent>, IAgentRepository { }

    public class AccountRepository : Repository<Account>, IAccountRepository { }

    public class AccountDetailRepository : Repository<AccountDetail>, IAccountDetailRepository { }

    public class UserAccountInfoRepository : Repository<UserAccountInfo>, IUserAccountInfoRepository { }

    public class AccountWithdrawalsRepository : Repository<AccountWithdrawals>, IAccountWithdrawalsRepository { }

    public class WorkerSettlementRepository : Repository<WorkerSettlement>, IWorkerSettlementRepository { }
}
