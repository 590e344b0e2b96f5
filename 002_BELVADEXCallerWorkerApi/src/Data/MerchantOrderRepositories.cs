/*
 * Holds the merchant-service repository plus a thin data context over the shared in-memory
 * database. DataContext hands out EntitySet wrappers that pass LINQ queries straight to the
 * database's sets. It saves through the shared instance and writes before-and-after snapshots to
 * the log.
 */
using DomainModel.Aggregate;
using DomainModel.Repository;

namespace BELVADEX.Caller.Data
{
    public class MerchantServiceRepository : Repository<MerchantService>, IMerchantServiceRepository { }
}

namespace BELVADEX.Caller.Data
{
    /// <summary>
    /// 数据上下文：实体集合、保存与运行日志
    /// </summary>
    public class DataContext
    {
        /// <summary>
        /// Each call returns a new wrapper over the same underlying set.
        /// </summary>
        public EntitySet<T> Set<T>() where T : class => new EntitySet<T>(SqlServerStandIn.InMemoryDatabase.Instance.Set<T>());

        /// <summary>
        /// Acts on the shared InMemoryDatabase.Instance, not on anything held by this context.
        /// </summary>
        public void SaveChanges() => SqlServerStandIn.InMemoryDatabase.Instance.SaveChanges();

        /// <summary>
        /// 记一条运行日志：谁做了什么，改前与改后的数据
        /// </summary>
        public void RuntimeLog<T>(string actionName, string actionKey, object before, object after)
        {
            // Ignoring reference loops stops Json.NET from throwing on entities whose navigation
            // properties point back at each other.
            var settings = new Newtonsoft.Json.JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore };
            WebApiCommon.LoggerHelper.Info($"{typeof(T).Name} {actionName} {actionKey} before:{Newtonsoft.Json.JsonConvert.SerializeObject(before, settings)} after:{Newtonsoft.Json.JsonConvert.SerializeObject(after, settings)}");
        }
    }

    /// <summary>
    /// 实体集合：可查询，可按主键查找
    /// </summary>
    public class EntitySet<T> : System.Linq.IQueryable<T> where T : class
    {
        private readonly System.Linq.IQueryable<T> rows;

        public EntitySet(System.Linq.IQueryable<T> rows)
        {
            this.rows = rows;
        }

        public System.Type ElementType => rows.ElementType;

        /// <summary>
        /// Expression and Provider come from the wrapped set, so queries written against EntitySet
        /// run on the database's own provider.
        /// </summary>
        public System.Linq.Expressions.Expression Expression => rows.Expression;

        public System.Linq.IQueryProvider Provider => rows.Provider;

        public System.Collections.Generic.IEnumerator<T> GetEnumerator() => rows.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => rows.GetEnumerator();

        /// <summary>按主键（Id）查找；没有时为 null</summary>
        public T Find(params object[] keys)
        {
            // T must have an Id or ID property, and only keys[0] is used.
            var key = typeof(T).GetProperty("Id") ?? typeof(T).GetProperty("ID");
            // Runs in memory over all rows and compares boxed values with object.Equals, so the
            // types must match: an int key 5 finds Id 5, but a long 5 does not.
            return System.Linq.Enumerable.FirstOrDefault(rows, x => Equals(key.GetValue(x), keys[0]));
        }
    }
}
