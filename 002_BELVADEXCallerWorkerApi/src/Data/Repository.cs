/*
 * Generic table access over the shared in-memory database, with a unit of work that opens
 * transactions on it. Every Repository<T> instance reads the same set, and each Add, Save or
 * Delete saves immediately, so repositories need no shared context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DomainModel.Repository;
using SqlServerStandIn;

namespace BELVADEX.Caller.Data
{
    /// <summary>
    /// 仓储：数据库的表
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class
    {
        protected InMemoryDatabase Db => InMemoryDatabase.Instance;

        /// <summary>
        /// Re-read on each access, so every query sees the current rows.
        /// </summary>
        public IQueryable<T> All => Db.Set<T>();

        public T First(Expression<Func<T, bool>> predicate)
        {
            // Returns null when nothing matches.
            return All.FirstOrDefault(predicate);
        }

        public IList<T> Find(Expression<Func<T, bool>> predicate)
        {
            return All.Where(predicate).ToList();
        }

        public int Count(Expression<Func<T, bool>> predicate)
        {
            return All.Count(predicate);
        }

        public void Add(T entity)
        {
            Db.Add(entity);
            // Saving on each call makes every write visible at once to all other repositories.
            Db.SaveChanges();
        }

        public void Save(T entity)
        {
            Db.Update(entity);
            Db.SaveChanges();
        }

        public void Delete(T entity)
        {
            Db.Remove(entity);
            Db.SaveChanges();
        }
    }

    /// <summary>
    /// 工作单元
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        public ITransaction BeginTransaction()
        {
            return new Transaction(InMemoryDatabase.Instance.BeginTransaction());
        }

        public void Save()
        {
            InMemoryDatabase.Instance.SaveChanges();
        }

        /// <summary>
        /// Nothing to release, because the unit of work holds no state of its own.
        /// </summary>
        public void Dispose()
        {
        }

        private class Transaction : ITransaction
        {
            private readonly InMemoryDatabase.Transaction transaction;

            public Transaction(InMemoryDatabase.Transaction transaction)
            {
                this.transaction = transaction;
            }

            public void Commit() => transaction.Commit();

            /// <summary>
            /// Adapts the domain's RollBack name to the database's Rollback.
            /// </summary>
            public void RollBack() => transaction.Rollback();

            public void Dispose() => transaction.Dispose();
        }
    }
}
