/*
 * Query helpers over repositories resolved from the Ninject kernel. RepositoryQuery holds a
 * factory rather than a query, so each First or FirstAsync call starts from a fresh IQueryable.
 * Include wraps that factory instead of changing it. Three subclasses fix the factory to a
 * repository's All set with the navigations they need. ServiceServerQuery instead fills each
 * item's child list before it filters.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using BELVADEX.Caller.DI;
using DomainModel.Aggregate;
using DomainModel.Aggregate.PaymentsAggregate;
using DomainModel.Repository;
using Ninject;

namespace BELVADEX.Caller.WorkerApi.Framework.QueryModel.Merchants
{
    /// <summary>
    /// 仓储上的查询：每次取用时读取仓储
    /// </summary>
    public class RepositoryQuery<T> where T : class
    {
        /// <summary>
        /// Called anew on every query, so nothing is cached between calls.
        /// </summary>
        private readonly Func<IQueryable<T>> source;

        public RepositoryQuery(Func<IQueryable<T>> source)
        {
            this.source = source;
        }

        /// <summary>同时载入导航属性</summary>
        public RepositoryQuery<T> Include<TProperty>(Expression<Func<T, TProperty>> path)
        {
            // Returns a new query and leaves this one without the include, so includes can be
            // chained.
            return new RepositoryQuery<T>(() => source().Include(path));
        }

        /// <summary>第一个符合条件的实体，没有时为 null</summary>
        public T First(Expression<Func<T, bool>> predicate)
        {
            return source().FirstOrDefault(predicate);
        }

        /// <summary>第一个符合条件的实体，没有时抛出异常</summary>
        public Task<T> FirstAsync(Expression<Func<T, bool>> predicate)
        {
            // Entity Framework's async FirstAsync needs a source that supports async queries.
            return source().FirstAsync(predicate);
        }
    }

    /// <summary>
    /// 商户结算记录（含订单、工人）
    /// </summary>
    public class MerchantSettlementListQuery : RepositoryQuery<MerchantSettlement>
    {
        /// <summary>
        /// Each query loads the settlement's Order and Worker with it.
        /// </summary>
        public MerchantSettlementListQuery() : base(() => Ioc.Kernel.Get<IMerchantSettlementRepository>().All.Include(x => x.Order).Include(x => x.Worker))
        {
        }
    }

    /// <summary>
    /// 提现申请
    /// </summary>
    public class AccountWithdrawalsQuery : RepositoryQuery<AccountWithdrawals>
    {
        public AccountWithdrawalsQuery() : base(() => Ioc.Kernel.Get<IAccountWithdrawalsRepository>().All)
        {
        }
    }

    /// <summary>
    /// 订单支付记录（含各笔支付）
    /// </summary>
    public class PaymentRecordQuery : RepositoryQuery<PaymentRecord>
    {
        public PaymentRecordQuery() : base(() => Ioc.Kernel.Get<IPaymentRecordRepository>().All.Include(x => x.Payments))
        {
        }
    }

    /// <summary>
    /// 按服务等级开放的服务项目（带子项目）
    /// </summary>
    public class ServiceServerQuery
    {
        /// <summary>符合条件的服务项目，各项目的 ChildServices 为其子项目</summary>
        public IQueryable<ServiceServer> FindAll(Expression<Func<ServiceServer, bool>> predicate)
        {
            var all = Ioc.Kernel.Get<IServiceServerRepository>().All;
            // Every row is loaded, and each one runs an extra query for its children. The children
            // are set on those loaded instances before the predicate is applied.
            foreach (var row in all)
            {
                row.ChildServices = all.Where(x => x.ParentId == row.Id).ToList();
            }
            // The predicate is applied to a fresh query of All, not to the list just filled.
            return all.Where(predicate);
        }
    }
}
