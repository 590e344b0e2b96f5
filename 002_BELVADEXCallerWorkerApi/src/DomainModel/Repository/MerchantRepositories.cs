/*
 * Declares repository contracts for account periods, audit logs, merchant register application
 * forms and, in a nested namespace, service properties. Each is an empty narrowing of the generic
 * IRepository. An extension method finds the first match with navigation properties loaded.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using DomainModel.Aggregate;
using DomainModel.Aggregate.AuditAggregate;
using DomainModel.Aggregate.EvaluationAggregate;

namespace DomainModel.Repository
{
    public interface IAccountPeriodRepository : IRepository<AccountPeriod> { }

    public interface IAuditLogRepository : IRepository<AuditLog> { }

    public interface IMerchantRegisterApplicationFormsRepository : IRepository<MerchantRegisterApplicationForms> { }

    /// <summary>
    /// 仓储查询：带导航属性的 First
    /// </summary>
    public static class RepositoryIncludeExtensions
    {
        /// <summary>
        /// 第一个符合条件的实体（同时载入 includes 指定的导航属性），没有时为 null
        /// </summary>
        public static T First<T>(this IRepository<T> repository, Expression<Func<T, bool>> predicate, params Expression<Func<T, object>>[] includes) where T : class
        {
            // The includes are folded onto repository.All one by one, so passing x => x.A and x =>
            // x.B queries All.Include(A).Include(B). With no includes the plain All is used, and
            // FirstOrDefault gives null when nothing matches.
            return includes.Aggregate(repository.All, (query, include) => query.Include(include)).FirstOrDefault(predicate);
        }
    }
}

namespace DomainModel.Repository.NewService
{
    public interface IServicePropertyRepository : IRepository<Aggregate.NewServiceAggregate.ServiceProperty> { }
}
