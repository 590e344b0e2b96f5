/*
 * Defines the generic data-access contract that the shown repository interfaces extend, plus
 * unit-of-work and transaction interfaces for grouping changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace DomainModel.Repository
{
    /// <summary>
    /// 仓储
    /// </summary>
    public interface IRepository<T> where T : class
    {
        IQueryable<T> All { get; }

        /// <summary>
        /// Predicates are expression trees, so a query provider can translate them. Find returns a
        /// list rather than a query, while All stays composable.
        /// </summary>
        T First(Expression<Func<T, bool>> predicate);

        IList<T> Find(Expression<Func<T, bool>> predicate);

        int Count(Expression<Func<T, bool>> predicate);

        void Add(T entity);

        void Save(T entity);

        void Delete(T entity);
    }

    /// <summary>
    /// 工作单元
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        ITransaction BeginTransaction();

        void Save();
    }

    /// <summary>
    /// 事务
    /// </summary>
    public interface ITransaction : IDisposable
    {
        void Commit();

        void RollBack();
    }
}
