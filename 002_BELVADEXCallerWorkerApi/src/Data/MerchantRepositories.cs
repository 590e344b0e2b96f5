/*
 * Repositories for merchant accounting, audit, registration and service-property entities. Also
 * defines a transaction wrapper whose context exposes the worker-service table on the shared
 * in-memory database.
 */
using System;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.EvaluationAggregate;
using DomainModel.Aggregate.NewServiceAggregate;
using DomainModel.Repository;
using DomainModel.Repository.NewService;
using SqlServerStandIn;

namespace BELVADEX.Caller.Data
{
    public class AccountPeriodRepository : Repository<AccountPeriod>, IAccountPeriodRepository { }

    public class AuditLogRepository : Repository<AuditLog>, IAuditLogRepository { }

    public class MerchantRegisterApplicationFormsRepository : Repository<MerchantRegisterApplicationForms>, IMerchantRegisterApplicationFormsRepository { }

    public class ServicePropertyRepository : Repository<ServiceProperty>, IServicePropertyRepository { }

    /// <summary>
    /// 存储过程式事务：在一个数据库事务里直接写表
    /// </summary>
    public class SPTRANSACTION : IDisposable
    {
        /// <summary>
        /// The transaction opens when SPTRANSACTION is constructed. Call Commit or Rollback, then
        /// Dispose, typically via using.
        /// </summary>
        private readonly InMemoryDatabase.Transaction transaction = InMemoryDatabase.Instance.BeginTransaction();

        public SPContext Context { get; } = new SPContext();

        public void Commit() => transaction.Commit();

        public void Rollback() => transaction.Rollback();

        public void Dispose() => transaction.Dispose();
    }

    /// <summary>
    /// 事务中的表
    /// </summary>
    public class SPContext
    {
        /// <summary>
        /// Writes through this repository go to the shared in-memory database and save there.
        /// </summary>
        public Repository<WorkerService> WorkerService { get; } = new Repository<WorkerService>();

        public void SaveChanges() => InMemoryDatabase.Instance.SaveChanges();
    }
}
