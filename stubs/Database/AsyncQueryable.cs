// Stand-in for SQL Server (reached through Entity Framework 6 in the original): no SQL Server or EF6 provider runs here.
// This file gives the in-memory tables a queryable that EF6's QueryableExtensions accept (async and Include).
// As in SQL, a query does not fail on a missing navigation: x.Order.Id reads as the default when x.Order is null.
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SqlServerStandIn
{
    /// <summary>A LINQ-to-objects query that EF6's async extension methods (ToListAsync, FirstOrDefaultAsync...) accept.</summary>
    public class AsyncQueryable<T> : EnumerableQuery<T>, IDbAsyncEnumerable<T>, IOrderedQueryable<T>, IEnumerable<T>
    {
        private readonly IEnumerable<T> rows;

        public AsyncQueryable(IEnumerable<T> rows) : base(rows) { this.rows = rows; }
        public AsyncQueryable(Expression expression) : base(expression) { }

        IQueryProvider IQueryable.Provider => new AsyncQueryProvider(this);

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => rows != null ? rows.GetEnumerator()
            : ((IEnumerable<T>)new EnumerableQuery<T>(NullSafeNavigation.Rewrite(((IQueryable)this).Expression))).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => ((IEnumerable<T>)this).GetEnumerator();

        public IDbAsyncEnumerator<T> GetAsyncEnumerator() => new AsyncEnumerator<T>(((IEnumerable<T>)this).GetEnumerator());
        IDbAsyncEnumerator IDbAsyncEnumerable.GetAsyncEnumerator() => GetAsyncEnumerator();

        /// <summary>Navigation properties are plain references here, so Include loads nothing.</summary>
        public IQueryable<T> Include(string path) => this;
        public IQueryable<T> AsNoTracking() => this;
    }

    /// <summary>Wraps LINQ-to-objects so that derived queries stay async-capable.</summary>
    public class AsyncQueryProvider : IDbAsyncQueryProvider
    {
        private readonly IQueryProvider inner;
        public AsyncQueryProvider(IQueryProvider inner) { this.inner = inner; }

        public IQueryable CreateQuery(Expression expression)
        {
            var element = expression.Type.GetInterfaces().Concat(new[] { expression.Type })
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)).GetGenericArguments()[0];
            return (IQueryable)Activator.CreateInstance(typeof(AsyncQueryable<>).MakeGenericType(element), expression);
        }
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new AsyncQueryable<TElement>(expression);
        public object Execute(Expression expression) => inner.Execute(NullSafeNavigation.Rewrite(expression));
        public TResult Execute<TResult>(Expression expression) => inner.Execute<TResult>(NullSafeNavigation.Rewrite(expression));
        public Task<object> ExecuteAsync(Expression expression, CancellationToken cancellationToken) => Task.FromResult(Execute(expression));
        public Task<TResult> ExecuteAsync<TResult>(Expression expression, CancellationToken cancellationToken) => Task.FromResult(Execute<TResult>(expression));
    }

    /// <summary>Reads a member of a navigation (or captured object) as its default when the object is null, as SQL joins do.</summary>
    internal class NullSafeNavigation : ExpressionVisitor
    {
        public static Expression Rewrite(Expression expression) => new NullSafeNavigation().Visit(expression);

        protected override Expression VisitMember(MemberExpression node)
        {
            var target = Visit(node.Expression);
            if (target == null || target.Type.IsValueType || !(target is MemberExpression))
                return node.Update(target);
            return Expression.Condition(Expression.Equal(target, Expression.Constant(null, target.Type)),
                Expression.Default(node.Type), node.Update(target));
        }
    }

    public class AsyncEnumerator<T> : IDbAsyncEnumerator<T>
    {
        private readonly IEnumerator<T> inner;
        public AsyncEnumerator(IEnumerator<T> inner) { this.inner = inner; }
        public T Current => inner.Current;
        object IDbAsyncEnumerator.Current => inner.Current;
        public Task<bool> MoveNextAsync(CancellationToken cancellationToken) => Task.FromResult(inner.MoveNext());
        public void Dispose() => inner.Dispose();
    }
}
