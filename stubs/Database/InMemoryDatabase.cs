// Stand-in for SQL Server (reached through Entity Framework 6 in the original): no SQL Server or EF6 provider runs here.
// An in-memory store, one table per entity type: keys, navigation fix-up, transactions, raw selects and the seed file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace SqlServerStandIn
{
    public class InMemoryDatabase
    {
        public static InMemoryDatabase Instance { get; } = new InMemoryDatabase();

        private readonly object gate = new object();
        private Dictionary<Type, List<object>> tables = new Dictionary<Type, List<object>>();
        private HashSet<object> stored = new HashSet<object>(RefEq.Default);
        private HashSet<object> deleted = new HashSet<object>(RefEq.Default);
        private readonly Dictionary<Type, Dictionary<object, object>> byKey = new Dictionary<Type, Dictionary<object, object>>();
        private readonly Dictionary<Type, long> identity = new Dictionary<Type, long>();
        // Foreign key values seen at the last SaveChanges, so that a changed id wins over a stale navigation reference.
        private readonly Dictionary<object, Dictionary<string, object>> seenFks = new Dictionary<object, Dictionary<string, object>>(RefEq.Default);

        public IQueryable<T> Set<T>() where T : class
        {
            lock (gate)
                return new AsyncQueryable<T>(tables.Where(t => typeof(T).IsAssignableFrom(t.Key)).SelectMany(t => t.Value).Cast<T>().ToList());
        }

        public T Add<T>(T entity)
        {
            lock (gate) { deleted.Remove(entity); AddRow(entity); }
            return entity;
        }

        public void Remove<T>(T entity)
        {
            lock (gate)
            {
                var row = stored.Contains(entity) ? entity : FindExact(entity.GetType(), KeyOf(entity));
                if (row == null) return;
                Table(row.GetType()).RemoveAll(r => ReferenceEquals(r, row));
                stored.Remove(row);
                seenFks.Remove(row);
                deleted.Add(row);
                Index(row.GetType()).Remove(KeyOf(row) ?? new object());
            }
        }

        /// <summary>No-op for a stored row; otherwise replaces the stored row with the same key (or adds it if there is none).</summary>
        public void Update<T>(T entity)
        {
            lock (gate)
            {
                if (stored.Contains(entity)) return;
                var old = FindExact(entity.GetType(), KeyOf(entity));
                if (old != null)
                {
                    var table = Table(old.GetType());
                    table[table.FindIndex(r => ReferenceEquals(r, old))] = entity;
                    stored.Remove(old);
                    stored.Add(entity);
                    Index(entity.GetType())[KeyOf(entity)] = entity;
                }
                else AddRow(entity);
                deleted.Remove(entity);
            }
        }

        public void SaveChanges()
        {
            lock (gate) { Discover(); LinkCollections(); LinkReferences(); FillCollections(); }
        }

        public Transaction BeginTransaction()
        {
            lock (gate) return new Transaction(this, tables.ToDictionary(t => t.Key, t => t.Value.ToList()), new HashSet<object>(deleted, RefEq.Default));
        }

        public void Clear()
        {
            lock (gate) { tables.Clear(); stored.Clear(); deleted.Clear(); byKey.Clear(); identity.Clear(); seenFks.Clear(); }
        }

        public class Transaction : IDisposable
        {
            private readonly InMemoryDatabase db;
            private Dictionary<Type, List<object>> tables;
            private readonly HashSet<object> deleted;
            internal Transaction(InMemoryDatabase db, Dictionary<Type, List<object>> tables, HashSet<object> deleted) { this.db = db; this.tables = tables; this.deleted = deleted; }
            public void Commit() { tables = null; }
            public void Rollback()
            {
                if (tables == null) return;
                lock (db.gate)
                {
                    db.tables = tables;
                    db.deleted = deleted;
                    db.stored = new HashSet<object>(tables.Values.SelectMany(v => v), RefEq.Default);
                    db.byKey.Clear();
                }
                tables = null;
            }
            public void Dispose() => Rollback();
        }

        // ---- raw statements: select * from [Table] [where col = @p [and col2 = @q ...]] ----
        private static readonly Regex SelectRx = new Regex(@"^\s*select\s+\*\s+from\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(?:\s+where\s+(.+?))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex CondRx = new Regex(@"^\s*\[?(\w+)\]?\s*=\s*(@\w+|N?'(?:[^']|'')*'|[-\w.]+)\s*$", RegexOptions.IgnoreCase);

        public IEnumerable<T> SqlQuery<T>(string sql, params object[] parameters)
        {
            var m = SelectRx.Match(sql ?? "");
            if (!m.Success) throw new NotSupportedException("The in-memory database does not run this statement: " + sql);
            var conds = new List<Tuple<string, string>>();
            if (m.Groups[2].Success)
                foreach (var part in Regex.Split(m.Groups[2].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    var c = CondRx.Match(part);
                    if (!c.Success) throw new NotSupportedException("The in-memory database does not run this statement: " + sql);
                    conds.Add(Tuple.Create(c.Groups[1].Value, ConditionValue(c.Groups[2].Value, parameters, sql)));
                }
            lock (gate)
            {
                var name = m.Groups[1].Value;
                var names = new[] { name, name.EndsWith("ies", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 3) + "y" : null,
                    name.EndsWith("es", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 2) : null,
                    name.EndsWith("s", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 1) : null };
                var type = names.Where(n => n != null).Select(n => tables.Keys.Concat(new[] { typeof(T) }).FirstOrDefault(t => string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(t => t != null)
                    ?? throw new NotSupportedException("No table " + name + " in the in-memory database: " + sql);
                var result = new List<T>();
                foreach (var row in tables.Where(t => type.IsAssignableFrom(t.Key)).SelectMany(t => t.Value))
                {
                    var ok = conds.All(c =>
                    {
                        var p = Meta(row.GetType()).Props.FirstOrDefault(x => string.Equals(x.Name, c.Item1, StringComparison.OrdinalIgnoreCase))
                            ?? throw new NotSupportedException("No column " + c.Item1 + " in " + type.Name + ": " + sql);
                        return string.Equals(Str(p.GetValue(row)), c.Item2, StringComparison.OrdinalIgnoreCase);
                    });
                    if (ok) result.Add(Detached<T>(row));
                }
                return result;
            }
        }

        private static string ConditionValue(string token, object[] parameters, string sql)
        {
            if (token.StartsWith("'") || token.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
                return token.Substring(token.IndexOf('\'') + 1, token.Length - token.IndexOf('\'') - 2).Replace("''", "'");
            if (!token.StartsWith("@")) return token;
            foreach (var p in parameters ?? new object[0])
            {
                var pn = p?.GetType().GetProperty("ParameterName")?.GetValue(p) as string;
                if (pn != null && string.Equals(pn.TrimStart('@'), token.Substring(1), StringComparison.OrdinalIgnoreCase))
                    return Str(p.GetType().GetProperty("Value").GetValue(p));
            }
            throw new NotSupportedException("No value for parameter " + token + ": " + sql);
        }

        private static string Str(object v) => v == null || v is DBNull ? null : v is bool b ? (b ? "1" : "0") : Convert.ToString(v, CultureInfo.InvariantCulture);

        // Raw queries hand back unattached copies, as Database.SqlQuery does.
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static T Detached<T>(object row)
        {
            if (row is T) return (T)CloneMethod.Invoke(row, null);
            var copy = Activator.CreateInstance<T>();
            foreach (var p in Props(typeof(T)).Where(p => p.CanWrite))
            {
                var src = Meta(row.GetType()).Props.FirstOrDefault(x => x.Name == p.Name && p.PropertyType.IsAssignableFrom(x.PropertyType));
                if (src != null) p.SetValue(copy, src.GetValue(row));
            }
            return copy;
        }

        // ---- seed file: { "TypeName": [ {row}, ... ], ... } (TypeName simple or full) ----
        public void LoadSeed(string jsonPath, Assembly entityAssembly)
        {
            Type[] types;
            try { types = entityAssembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ContractResolver = new PrivateSetterResolver(),
            });
            var rows = new List<object>();
            foreach (var table in JObject.Parse(File.ReadAllText(jsonPath)).Properties())
            {
                if (table.Name.StartsWith("_") || table.Name.StartsWith("$")) continue; // comments
                var type = types.Where(t => (t.Name == table.Name || t.FullName == table.Name) && t.IsClass && !t.IsAbstract).ToList();
                if (type.Count != 1) throw new InvalidOperationException("Seed table " + table.Name + " matches " + type.Count + " classes in " + entityAssembly.GetName().Name);
                rows.AddRange(((JArray)table.Value).Select(r => r.ToObject(type[0], serializer)));
            }
            lock (gate)
            {
                // rows with keys in the file first, so that generated keys come after them
                foreach (var row in rows.Where(r => !IsDefault(KeyOf(r)))) AddRow(row);
                foreach (var row in rows.Where(r => IsDefault(KeyOf(r)))) AddRow(row);
            }
            SaveChanges();
        }

        private class PrivateSetterResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                if (!p.Writable && member is PropertyInfo pi && pi.GetSetMethod(true) != null) p.Writable = true;
                return p;
            }
        }

        // ---- rows and keys ----
        private List<object> Table(Type t) { if (!tables.TryGetValue(t, out var l)) tables[t] = l = new List<object>(); return l; }

        private Dictionary<object, object> Index(Type t)
        {
            if (!byKey.TryGetValue(t, out var d))
            {
                byKey[t] = d = new Dictionary<object, object>();
                foreach (var r in Table(t)) { var k = KeyOf(r); if (!IsDefault(k)) d[k] = r; }
            }
            return d;
        }

        private void AddRow(object row)
        {
            if (stored.Contains(row)) return;
            var type = row.GetType();
            var key = Meta(type).Key ?? throw new InvalidOperationException(type.Name + " has no key property (Id or [Key]).");
            var k = key.GetValue(row);
            var kt = Nullable.GetUnderlyingType(key.PropertyType) ?? key.PropertyType;
            identity.TryGetValue(type, out var last);
            if (kt == typeof(Guid) && (Guid)(k ?? Guid.Empty) == Guid.Empty) key.SetValue(row, k = Guid.NewGuid());
            else if ((kt == typeof(int) || kt == typeof(long) || kt == typeof(short)) && IsDefault(k)) key.SetValue(row, k = Convert.ChangeType(++last, kt));
            else if (kt == typeof(int) || kt == typeof(long) || kt == typeof(short)) last = Math.Max(last, Convert.ToInt64(k));
            identity[type] = last;
            if (!IsDefault(k) && Index(type).ContainsKey(k)) throw new InvalidOperationException("Violation of PRIMARY KEY: " + type.Name + " " + k + " already exists.");
            Table(type).Add(row);
            stored.Add(row);
            if (!IsDefault(k)) Index(type)[k] = row;
        }

        private object KeyOf(object row) => Meta(row.GetType()).Key?.GetValue(row);

        private object FindExact(Type t, object key) => IsDefault(key) ? null : Index(t).TryGetValue(key, out var r) ? r : null;

        /// <summary>The stored row of type t (or a subtype) with that key value.</summary>
        private object Find(Type t, object key)
        {
            if (IsDefault(key)) return null;
            foreach (var tt in tables.Keys.Where(t.IsAssignableFrom).ToList())
            {
                object k;
                try { k = ToKey(key, Meta(tt).Key.PropertyType); } catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { continue; }
                var r = FindExact(tt, k);
                if (r != null) return r;
            }
            return null;
        }

        private static object ToKey(object v, Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || t.IsInstanceOfType(v)) return v;
            return t == typeof(Guid) ? Guid.Parse(v.ToString()) : Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        private static bool IsDefault(object v) => v == null || v.Equals(0) || v.Equals(0L) || v.Equals((short)0) || v.Equals(Guid.Empty) || v as string == "";

        // ---- SaveChanges ----
        /// <summary>Adds every entity reachable from a stored row; a new object whose key is already stored is replaced by the stored row.</summary>
        private void Discover()
        {
            var work = new Queue<object>(tables.Values.SelectMany(v => v));
            while (work.Count > 0)
            {
                var row = work.Dequeue();
                var m = Meta(row.GetType());
                foreach (var r in m.Refs)
                {
                    var v = r.Nav.GetValue(row);
                    if (v == null) continue;
                    var c = Canonical(v, work);
                    if (ReferenceEquals(c, v)) continue;
                    r.Nav.SetValue(row, c);
                    if (c == null && r.Fk != null && (!r.Fk.PropertyType.IsValueType || Nullable.GetUnderlyingType(r.Fk.PropertyType) != null)) r.Fk.SetValue(row, null);
                }
                foreach (var col in m.Colls)
                {
                    var coll = col.Prop.GetValue(row);
                    if (coll == null) continue;
                    foreach (var item in ((IEnumerable)coll).Cast<object>().ToList())
                    {
                        var c = Canonical(item, work);
                        if (ReferenceEquals(c, item)) continue;
                        col.Remove.Invoke(coll, new[] { item });
                        if (c != null && !(bool)col.Contains.Invoke(coll, new[] { c })) col.Add.Invoke(coll, new[] { c });
                    }
                }
            }
        }

        private object Canonical(object v, Queue<object> work)
        {
            if (stored.Contains(v)) return v;
            if (deleted.Contains(v)) return null;
            var existing = FindExact(v.GetType(), KeyOf(v));
            if (existing != null) return existing;
            AddRow(v);
            work.Enqueue(v);
            return v;
        }

        /// <summary>Items of a collection navigation get the owner's id and a reference to the owner, where they have none yet.</summary>
        private void LinkCollections()
        {
            foreach (var owner in tables.Values.SelectMany(v => v).ToList())
                foreach (var col in Meta(owner.GetType()).Colls)
                {
                    var coll = col.Prop.GetValue(owner) as IEnumerable;
                    if (coll == null) continue;
                    var fk = Meta(col.Item).Props.FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, owner.GetType().Name + "Id", StringComparison.OrdinalIgnoreCase));
                    foreach (var item in coll.Cast<object>())
                    {
                        var nav = OwnerNav(item.GetType(), owner.GetType());
                        var itemFk = fk != null && fk.DeclaringType.IsInstanceOfType(item) ? fk : null;
                        if (nav != null && nav.GetValue(item) == null && (itemFk == null || IsDefault(itemFk.GetValue(item)) || Equals(Str(itemFk.GetValue(item)), Str(KeyOf(owner)))))
                            nav.SetValue(item, owner);
                        if (itemFk != null && IsDefault(itemFk.GetValue(item)) && (nav == null || ReferenceEquals(nav.GetValue(item), owner)))
                            itemFk.SetValue(item, ToKey(KeyOf(owner), itemFk.PropertyType));
                    }
                }
        }

        /// <summary>Reference X and id XId agree: a changed id wins, else the reference sets the id, else the id finds the reference.</summary>
        private void LinkReferences()
        {
            foreach (var row in tables.Values.SelectMany(v => v))
                foreach (var r in Meta(row.GetType()).Refs.Where(x => x.Fk != null))
                {
                    var nav = r.Nav.GetValue(row);
                    var id = r.Fk.GetValue(row);
                    if (!seenFks.TryGetValue(row, out var seen)) seenFks[row] = seen = new Dictionary<string, object>();
                    var fkChanged = seen.TryGetValue(r.Nav.Name, out var last) && !Equals(last, id);
                    if (nav != null && !fkChanged)
                        r.Fk.SetValue(row, ToKey(KeyOf(nav), r.Fk.PropertyType));
                    else if (nav == null || fkChanged)
                    {
                        var target = Find(r.Nav.PropertyType, id);
                        if (target != null || fkChanged) r.Nav.SetValue(row, target);
                    }
                    seen[r.Nav.Name] = r.Fk.GetValue(row);
                }
        }

        /// <summary>A non-null collection of the owner gets the stored rows that point at the owner (when the owner has one collection of that type).</summary>
        private void FillCollections()
        {
            foreach (var ownerType in tables.Keys.ToList())
                foreach (var col in Meta(ownerType).Colls.Where(c => Meta(ownerType).Colls.Count(o => o.Item == c.Item) == 1))
                {
                    var byOwner = new Dictionary<object, List<object>>(RefEq.Default);
                    foreach (var item in tables.Where(t => col.Item.IsAssignableFrom(t.Key)).SelectMany(t => t.Value))
                    {
                        var nav = OwnerNav(item.GetType(), ownerType);
                        var fk = Meta(item.GetType()).Props.FirstOrDefault(p => string.Equals(p.Name, ownerType.Name + "Id", StringComparison.OrdinalIgnoreCase));
                        var owner = nav?.GetValue(item) ?? (fk != null ? Find(ownerType, fk.GetValue(item)) : null);
                        if (!ownerType.IsInstanceOfType(owner)) continue;
                        if (!byOwner.TryGetValue(owner, out var l)) byOwner[owner] = l = new List<object>();
                        l.Add(item);
                    }
                    foreach (var pair in byOwner)
                    {
                        var coll = col.Prop.GetValue(pair.Key);
                        if (coll == null) continue;
                        foreach (var item in pair.Value)
                            if (!(bool)col.Contains.Invoke(coll, new[] { item })) col.Add.Invoke(coll, new[] { item });
                    }
                }
        }

        /// <summary>The item's reference to its owner: the property named after the owner type, else the only property of the owner's type.</summary>
        private PropertyInfo OwnerNav(Type itemType, Type ownerType)
        {
            var refs = Meta(itemType).Refs.Select(r => r.Nav).Where(p => p.PropertyType.IsAssignableFrom(ownerType)).ToList();
            return refs.FirstOrDefault(p => p.Name == ownerType.Name) ?? (refs.Count == 1 ? refs[0] : null);
        }

        // ---- entity metadata ----
        private class RefNav { public PropertyInfo Nav, Fk; }
        private class CollNav { public PropertyInfo Prop; public Type Item; public MethodInfo Add, Remove, Contains; }
        private class EntityMeta { public PropertyInfo Key; public List<PropertyInfo> Props; public List<RefNav> Refs = new List<RefNav>(); public List<CollNav> Colls = new List<CollNav>(); }

        private static readonly ConditionalWeakTable<Type, EntityMeta> metas = new ConditionalWeakTable<Type, EntityMeta>();
        private static readonly Type[] KeyTypes = { typeof(int), typeof(long), typeof(short), typeof(Guid), typeof(string) };

        private static List<PropertyInfo> Props(Type t) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0 && p.CanRead)
             .GroupBy(p => p.Name).Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First()).ToList();
        private static int Depth(Type t) { var d = 0; for (; t != null; t = t.BaseType) d++; return d; }

        private static PropertyInfo KeyProp(Type t)
        {
            if (!t.IsClass || t == typeof(string) || t.IsArray || typeof(IEnumerable).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System") || (t.Namespace ?? "").StartsWith("Newtonsoft")) return null;
            var props = Props(t).Where(p => KeyTypes.Contains(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType) && p.GetSetMethod(true) != null).ToList();
            return props.FirstOrDefault(p => p.GetCustomAttributes(true).Any(a => a.GetType().Name == "KeyAttribute"))
                ?? props.FirstOrDefault(p => string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase))
                ?? props.FirstOrDefault(p => string.Equals(p.Name, t.Name + "Id", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsEntity(Type t) => KeyProp(t) != null;

        private static EntityMeta Meta(Type t) => metas.GetValue(t, type =>
        {
            var m = new EntityMeta { Key = KeyProp(type), Props = Props(type) };
            foreach (var p in m.Props.Where(p => p.CanWrite && IsEntity(p.PropertyType)))
            {
                var fk = m.Props.FirstOrDefault(f => f.CanWrite && string.Equals(f.Name, p.Name + "Id", StringComparison.OrdinalIgnoreCase)
                                                   && KeyTypes.Contains(Nullable.GetUnderlyingType(f.PropertyType) ?? f.PropertyType));
                m.Refs.Add(new RefNav { Nav = p, Fk = fk });
            }
            foreach (var p in m.Props)
            {
                var ic = p.PropertyType.GetInterfaces().Concat(new[] { p.PropertyType })
                    .FirstOrDefault(i => i.IsInterface && i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
                if (ic == null || p.PropertyType.IsArray || !IsEntity(ic.GetGenericArguments()[0])) continue;
                m.Colls.Add(new CollNav { Prop = p, Item = ic.GetGenericArguments()[0], Add = ic.GetMethod("Add"), Remove = ic.GetMethod("Remove"), Contains = ic.GetMethod("Contains") });
            }
            return m;
        });

        private class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Default = new RefEq();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }
    }
}
