// Stand-in for Entity Framework 6 (System.Data.Entity) with SQL Server, which can't be had here.
// Only the members PELBENEX calls, backed by MariaDB through MySqlConnector: every query reads its
// tables afresh and runs as LINQ to Objects over them (string comparisons ignore case, as the
// database collation does); loaded rows go through an identity map and get their navigation
// properties filled from the EF6 annotations; SaveChanges writes adds and removes in the order
// they were made, then the changes of tracked entities, inside the open transaction, or else in
// one of its own (as EF6 does), so that a failed SaveChanges writes nothing.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MySqlConnector;

namespace System.Data.Entity
{
    public class DbContext : IDisposable
    {
        readonly string _connectionString;
        internal MySqlConnection TxConnection;
        internal MySqlTransaction Transaction;
        readonly Dictionary<string, object> _identity = new Dictionary<string, object>();
        readonly Dictionary<object, object[]> _snapshots = new Dictionary<object, object[]>();
        readonly List<KeyValuePair<object, bool>> _pending = new List<KeyValuePair<object, bool>>();
        internal readonly EntityQueryProvider Provider;

        protected DbContext(string nameOrConnectionString)
        {
            // A name= string that is missing from the config falls back here to AppSettings and
            // then to the text itself, where EF6 throws.
            var name = nameOrConnectionString.StartsWith("name=") ? nameOrConnectionString.Substring(5) : nameOrConnectionString;
            _connectionString = ConfigurationManager.ConnectionStrings[name]?.ConnectionString
                ?? ConfigurationManager.AppSettings[name] ?? nameOrConnectionString;
            Provider = new EntityQueryProvider(this);
            Database = new Database(this);
            foreach (var p in GetType().GetProperties().Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
                p.SetValue(this, Activator.CreateInstance(p.PropertyType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null));
        }

        public Database Database { get; }

        internal T WithConnection<T>(Func<MySqlConnection, MySqlTransaction, T> work)
        {
            if (Transaction != null)
                return work(TxConnection, Transaction);
            using (var conn = Open())
                return work(conn, null);
        }

        internal MySqlConnection Open()
        {
            var conn = new MySqlConnection(_connectionString);
            conn.Open();
            return conn;
        }

        internal static MySqlCommand Command(MySqlConnection conn, MySqlTransaction tx, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            var cmd = new MySqlCommand(sql, conn, tx);
            foreach (var p in parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }

        // Raw SQL parameters: any DbParameter by its own name, a plain value as @p0, @p1...
        internal static IEnumerable<KeyValuePair<string, object>> Named(object[] parameters) =>
            parameters.Select((p, i) => p is DbParameter d
                ? new KeyValuePair<string, object>(d.ParameterName, d.Value)
                : new KeyValuePair<string, object>("@p" + i, p));

        internal void Track(object entity, bool added) => _pending.Add(new KeyValuePair<object, bool>(entity, added));

        internal object Tracked(EntityType type, object[] key)
        {
            _identity.TryGetValue(type.IdentityKey(key), out var entity);
            return entity;
        }

        // Materializes the current row of the reader, returning the tracked instance for a known key.
        internal object Materialize(EntityType type, DbDataReader reader)
        {
            var values = type.Columns.Select(c => EntityType.ToClr(reader[c.Name], c.PropertyType)).ToArray();
            var key = type.Keys.Select(k => values[Array.IndexOf(type.Columns, k)]).ToArray();
            var id = type.IdentityKey(key);
            // A row for a key that is already tracked refreshes an unchanged entity with the
            // database values, whereas EF6's default AppendOnly merge never overwrites a tracked
            // entity.
            if (_identity.TryGetValue(id, out var known))
            {
                // An unchanged tracked entity takes the database's current values; a changed one keeps its own.
                if (type.Columns.Select(c => c.GetValue(known)).SequenceEqual(_snapshots[known]))
                {
                    for (int i = 0; i < values.Length; i++)
                        type.Columns[i].SetValue(known, values[i]);
                    _snapshots[known] = values;
                }
                return known;
            }
            var entity = Activator.CreateInstance(type.Clr);
            for (int i = 0; i < values.Length; i++)
                type.Columns[i].SetValue(entity, values[i]);
            _identity[id] = entity;
            _snapshots[entity] = values;
            return entity;
        }

        /// <summary>
        /// EF6 orders commands by the relations between entities and throws
        /// DbUpdateConcurrencyException when an update or delete affects no row; here queued adds
        /// and removes run in call order and only the affected rows are summed.
        /// </summary>
        public virtual int SaveChanges()
        {
            return WithConnection((conn, open) =>
            {
                var own = open == null ? conn.BeginTransaction() : null;
                var tx = open ?? own;
                int count = 0;
                var pending = _pending.ToList();
                // The queue is emptied before any command runs, so after a failed SaveChanges the
                // adds and removes are gone, while EF6 keeps them pending.
                _pending.Clear();
                foreach (var op in pending)
                {
                    var type = EntityType.Of(op.Key.GetType());
                    var values = type.Columns.Select(c => c.GetValue(op.Key)).ToArray();
                    if (op.Value)
                    {
                        var cols = type.Columns.Where(c => !(type.Identity && type.Keys[0] == c)).ToList();
                        var sql = $"INSERT INTO `{type.Table}` ({string.Join(", ", cols.Select(c => "`" + c.Name + "`"))}) VALUES ({string.Join(", ", cols.Select((c, i) => "@v" + i))})";
                        using (var cmd = Command(conn, tx, sql, cols.Select((c, i) => new KeyValuePair<string, object>("@v" + i, c.GetValue(op.Key)))))
                        {
                            count += cmd.ExecuteNonQuery();
                            if (type.Identity)
                                type.Keys[0].SetValue(op.Key, Convert.ToInt32(cmd.LastInsertedId));
                        }
                        values = type.Columns.Select(c => c.GetValue(op.Key)).ToArray();
                        _identity[type.IdentityKey(type.KeyOf(op.Key))] = op.Key;
                        _snapshots[op.Key] = values;
                    }
                    else
                    {
                        using (var cmd = Command(conn, tx, $"DELETE FROM `{type.Table}` WHERE {type.KeyWhere()}", type.KeyParameters(op.Key)))
                            count += cmd.ExecuteNonQuery();
                        _identity.Remove(type.IdentityKey(type.KeyOf(op.Key)));
                        _snapshots.Remove(op.Key);
                    }
                }
                foreach (var entry in _snapshots.ToList())
                {
                    var type = EntityType.Of(entry.Key.GetType());
                    var current = type.Columns.Select(c => c.GetValue(entry.Key)).ToArray();
                    var changed = Enumerable.Range(0, current.Length).Where(i => !Equals(current[i], entry.Value[i])).ToList();
                    if (changed.Count == 0)
                        continue;
                    var sql = $"UPDATE `{type.Table}` SET {string.Join(", ", changed.Select(i => $"`{type.Columns[i].Name}` = @v{i}"))} WHERE {type.KeyWhere()}";
                    var parameters = changed.Select(i => new KeyValuePair<string, object>("@v" + i, current[i])).Concat(type.KeyParameters(entry.Key, entry.Value));
                    using (var cmd = Command(conn, tx, sql, parameters))
                        count += cmd.ExecuteNonQuery();
                    _snapshots[entry.Key] = current;
                }
                own?.Commit();
                return count;
            });
        }

        public void Dispose()
        {
            Transaction?.Dispose();
            TxConnection?.Dispose();
            Transaction = null;
            TxConnection = null;
        }
    }

    public class Database
    {
        readonly DbContext _context;

        internal Database(DbContext context) { _context = context; }

        public DbContextTransaction BeginTransaction()
        {
            _context.TxConnection = _context.Open();
            _context.Transaction = _context.TxConnection.BeginTransaction();
            return new DbContextTransaction(_context);
        }

        /// <summary>
        /// When no transaction is open, EF6 wraps this command in one of its own; here it runs
        /// without one.
        /// </summary>
        public int ExecuteSqlCommand(string sql, params object[] parameters)
        {
            var named = DbContext.Named(parameters);
            return _context.WithConnection((conn, tx) =>
            {
                using (var cmd = DbContext.Command(conn, tx, sql, named))
                    return cmd.ExecuteNonQuery();
            });
        }
    }

    public class DbContextTransaction : IDisposable
    {
        readonly DbContext _context;

        internal DbContextTransaction(DbContext context) { _context = context; }

        public void Commit() { _context.Transaction?.Commit(); End(); }

        public void Rollback() { _context.Transaction?.Rollback(); End(); }

        public void Dispose() { if (_context.Transaction != null) Rollback(); }

        void End()
        {
            _context.Transaction.Dispose();
            _context.TxConnection.Dispose();
            _context.Transaction = null;
            _context.TxConnection = null;
        }
    }

    internal interface IDbSet
    {
        DbContext Context { get; }
        Type ElementType { get; }
    }

    public class DbSet<TEntity> : IOrderedQueryable<TEntity>, IDbSet where TEntity : class
    {
        readonly DbContext _context;

        internal DbSet(DbContext context) { _context = context; }

        DbContext IDbSet.Context => _context;
        public Type ElementType => typeof(TEntity);
        public Expression Expression => Expression.Constant(this);
        public IQueryProvider Provider => _context.Provider;
        public IEnumerator<TEntity> GetEnumerator() => _context.Provider.Execute<IEnumerable<TEntity>>(Expression).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Only loaded or saved entities are in the identity map, so an entity passed to Add but
        /// not yet saved is not found, unlike EF6's Find.
        /// </summary>
        public TEntity Find(params object[] keyValues)
        {
            var type = EntityType.Of(typeof(TEntity));
            var key = keyValues.Select((v, i) => Convert.ChangeType(v, type.Keys[i].PropertyType)).ToArray();
            return (TEntity)_context.Tracked(type, key)
                ?? this.AsEnumerable().FirstOrDefault(e => type.KeyOf(e).SequenceEqual(key));
        }

        /// <summary>
        /// Only this entity is queued; EF6 also adds untracked entities reachable through its
        /// navigation properties.
        /// </summary>
        public TEntity Add(TEntity entity) { _context.Track(entity, true); return entity; }

        /// <summary>
        /// EF6 throws for an entity the context does not track and detaches one in the Added state;
        /// here any entity is queued for a DELETE by its key.
        /// </summary>
        public TEntity Remove(TEntity entity) { _context.Track(entity, false); return entity; }

        public IEnumerable<TEntity> RemoveRange(IEnumerable<TEntity> entities)
        {
            var list = entities.ToList();
            list.ForEach(e => Remove(e));
            return list;
        }

        // Navigation properties are always filled, so Include has nothing to add.
        public DbSet<TEntity> Include(string path) => this;

        /// <summary>
        /// EF6 returns a DbSqlQuery that runs when enumerated; this runs the SQL at once.
        /// </summary>
        public List<TEntity> SqlQuery(string sql, params object[] parameters)
        {
            var loader = new Loader(_context);
            var named = DbContext.Named(parameters);
            var rows = loader.Load(EntityType.Of(typeof(TEntity)), sql, named);
            loader.FillNavigations();
            return rows.Cast<TEntity>().ToList();
        }
    }

    public static class QueryableExtensions
    {
        public static IQueryable<T> Include<T, TProperty>(this IQueryable<T> source, Expression<Func<T, TProperty>> path) => source;
    }

    internal class EntityQuery<T> : IOrderedQueryable<T>
    {
        readonly EntityQueryProvider _provider;

        public EntityQuery(EntityQueryProvider provider, Expression expression) { _provider = provider; Expression = expression; }

        public Type ElementType => typeof(T);
        public Expression Expression { get; }
        public IQueryProvider Provider => _provider;
        public IEnumerator<T> GetEnumerator() => _provider.Execute<IEnumerable<T>>(Expression).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal class EntityQueryProvider : IQueryProvider
    {
        readonly DbContext _context;

        public EntityQueryProvider(DbContext context) { _context = context; }

        public IQueryable<T> CreateQuery<T>(Expression expression) => new EntityQuery<T>(this, expression);

        public IQueryable CreateQuery(Expression expression) =>
            (IQueryable)Activator.CreateInstance(typeof(EntityQuery<>).MakeGenericType(expression.Type.GetGenericArguments().Last()), this, expression);

        public object Execute(Expression expression) => Execute<object>(expression);

        public TResult Execute<TResult>(Expression expression)
        {
            var loader = new Loader(_context);
            var rewritten = new QueryRewriter(loader).Visit(expression);
            loader.FillNavigations();
            IQueryProvider linq = new EnumerableQuery<int>(Enumerable.Empty<int>());
            if (typeof(TResult).IsGenericType && typeof(TResult).GetGenericTypeDefinition() == typeof(IEnumerable<>))
                return (TResult)GetType().GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(typeof(TResult).GetGenericArguments()).Invoke(null, new object[] { linq, rewritten });
            return linq.Execute<TResult>(rewritten);
        }

        static object Run<T>(IQueryProvider linq, Expression expression) => linq.CreateQuery<T>(expression).ToList();
    }

    // Replaces each DbSet in a query with its freshly read rows, and string comparisons with case-insensitive ones.
    internal class QueryRewriter : ExpressionVisitor
    {
        readonly Loader _loader;

        public QueryRewriter(Loader loader) { _loader = loader; }

        protected override Expression VisitConstant(ConstantExpression node) =>
            node.Value is IDbSet set ? Rows(set) : node;

        protected override Expression VisitMember(MemberExpression node)
        {
            if (typeof(IDbSet).IsAssignableFrom(node.Type) && TryEvaluate(node, out var value) && value is IDbSet set)
                return Rows(set);
            return base.VisitMember(node);
        }

        Expression Rows(IDbSet set)
        {
            var rows = _loader.Load(EntityType.Of(set.ElementType));
            var typed = typeof(Enumerable).GetMethod("Cast").MakeGenericMethod(set.ElementType).Invoke(null, new object[] { rows });
            var queryable = Queryable.AsQueryable((IEnumerable)typed);
            return Expression.Constant(queryable, typeof(IQueryable<>).MakeGenericType(set.ElementType));
        }

        static bool TryEvaluate(Expression node, out object value)
        {
            value = null;
            switch (node)
            {
                case ConstantExpression c:
                    value = c.Value;
                    return true;
                case MemberExpression m when m.Expression == null || TryEvaluate(m.Expression, out value):
                    value = m.Member is FieldInfo f ? f.GetValue(value) : ((PropertyInfo)m.Member).GetValue(value);
                    return true;
            }
            return false;
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            if ((node.NodeType == ExpressionType.Equal || node.NodeType == ExpressionType.NotEqual) && node.Left.Type == typeof(string) && node.Right.Type == typeof(string))
            {
                Expression equal = Expression.Call(typeof(IgnoreCase).GetMethod("Equal"), Visit(node.Left), Visit(node.Right));
                return node.NodeType == ExpressionType.Equal ? equal : Expression.Not(equal);
            }
            return base.VisitBinary(node);
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var m = node.Method;
            if (m.DeclaringType == typeof(string) && node.Arguments.Count == 1 && node.Arguments[0].Type == typeof(string) && node.Object != null
                && (m.Name == "Equals" || m.Name == "Contains" || m.Name == "StartsWith" || m.Name == "EndsWith"))
                return Expression.Call(typeof(IgnoreCase).GetMethod(m.Name == "Equals" ? "Equal" : m.Name), Visit(node.Object), Visit(node.Arguments[0]));
            if (m.DeclaringType == typeof(string) && m.IsStatic && m.Name == "Equals" && node.Arguments.Count == 2)
                return Expression.Call(typeof(IgnoreCase).GetMethod("Equal"), Visit(node.Arguments[0]), Visit(node.Arguments[1]));
            return base.VisitMethodCall(node);
        }
    }

    public static class IgnoreCase
    {
        public static bool Equal(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        public static bool Contains(string a, string b) => a != null && b != null && a.IndexOf(b, StringComparison.OrdinalIgnoreCase) >= 0;
        public static bool StartsWith(string a, string b) => a != null && b != null && a.StartsWith(b, StringComparison.OrdinalIgnoreCase);
        public static bool EndsWith(string a, string b) => a != null && b != null && a.EndsWith(b, StringComparison.OrdinalIgnoreCase);
    }

    // Reads the tables one query execution needs (its sets and all they reach by navigation) and links them.
    internal class Loader
    {
        readonly DbContext _context;
        readonly Dictionary<EntityType, List<object>> _rows = new Dictionary<EntityType, List<object>>();

        public Loader(DbContext context) { _context = context; }

        public List<object> Load(EntityType type, string sql = null, IEnumerable<KeyValuePair<string, object>> parameters = null)
        {
            if (sql == null && _rows.TryGetValue(type, out var known))
                return known;
            var rows = _context.WithConnection((conn, tx) =>
            {
                var list = new List<object>();
                using (var cmd = DbContext.Command(conn, tx, sql ?? $"SELECT * FROM `{type.Table}`", parameters ?? Enumerable.Empty<KeyValuePair<string, object>>()))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        list.Add(_context.Materialize(type, reader));
                return list;
            });
            if (!_rows.ContainsKey(type))
                _rows[type] = rows;
            foreach (var nav in type.Navigations)
                Load(nav.Target);
            return rows;
        }

        public void FillNavigations()
        {
            foreach (var table in _rows.ToList())
                foreach (var nav in table.Key.Navigations)
                {
                    var targets = _rows[nav.Target];
                    if (nav.IsCollection)
                    {
                        var byOwner = targets.ToLookup(t => nav.ForeignKey.GetValue(t));
                        foreach (var owner in table.Value)
                        {
                            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(nav.Target.Clr));
                            foreach (var t in byOwner[table.Key.Keys[0].GetValue(owner)])
                                list.Add(t);
                            nav.Property.SetValue(owner, list);
                        }
                    }
                    else
                    {
                        var byKey = targets.ToDictionary(t => nav.Target.Keys[0].GetValue(t));
                        foreach (var owner in table.Value)
                        {
                            var fk = nav.ForeignKey.GetValue(owner);
                            nav.Property.SetValue(owner, fk != null && byKey.TryGetValue(fk, out var target) ? target : null);
                        }
                    }
                }
        }
    }

    internal class Navigation
    {
        public PropertyInfo Property;
        public EntityType Target;
        public bool IsCollection;
        public PropertyInfo ForeignKey; // on the owner for a reference, on the target for a collection
    }

    internal class EntityType
    {
        static readonly Dictionary<Type, EntityType> Cache = new Dictionary<Type, EntityType>();

        public Type Clr;
        public string Table;
        public PropertyInfo[] Columns;
        public PropertyInfo[] Keys;
        public bool Identity;
        List<Navigation> _navigations;

        public static EntityType Of(Type clr)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(clr, out var known))
                    return known;
                var props = clr.GetProperties().Where(p => p.GetCustomAttribute<NotMappedAttribute>() == null && p.CanWrite).ToArray();
                var columns = props.Where(p => IsScalar(p.PropertyType)).ToArray();
                var keys = columns.Where(p => p.GetCustomAttribute<KeyAttribute>() != null)
                    .OrderBy(p => p.GetCustomAttribute<ColumnAttribute>()?.Order ?? 0).ToArray();
                if (keys.Length == 0)
                    keys = columns.Where(p => p.Name == "Id").ToArray();
                // By EF6 convention, TypeName plus Id is also a key, the table name is pluralized,
                // and a single long or short key is also an identity column; here only Id, the
                // class name and int count.
                var type = Cache[clr] = new EntityType
                {
                    Clr = clr,
                    Table = clr.GetCustomAttribute<TableAttribute>()?.Name ?? clr.Name,
                    Columns = columns,
                    Keys = keys,
                    Identity = keys.Length == 1 && keys[0].PropertyType == typeof(int)
                        && keys[0].GetCustomAttribute<DatabaseGeneratedAttribute>()?.DatabaseGeneratedOption != DatabaseGeneratedOption.None,
                };
                return type;
            }
        }

        public List<Navigation> Navigations
        {
            get
            {
                if (_navigations != null)
                    return _navigations;
                var navs = new List<Navigation>();
                // EF6 also finds relations by convention without attributes; here only ForeignKey
                // or InverseProperty properties become navigations.
                foreach (var p in Clr.GetProperties().Where(p => !IsScalar(p.PropertyType) && p.GetCustomAttribute<NotMappedAttribute>() == null))
                {
                    var fk = p.GetCustomAttribute<ForeignKeyAttribute>();
                    var inverse = p.GetCustomAttribute<InversePropertyAttribute>();
                    if (fk != null)
                        navs.Add(new Navigation { Property = p, Target = Of(p.PropertyType), ForeignKey = Clr.GetProperty(fk.Name) });
                    else if (inverse != null)
                    {
                        var target = p.PropertyType.GetGenericArguments()[0];
                        var back = target.GetProperty(inverse.Property).GetCustomAttribute<ForeignKeyAttribute>();
                        navs.Add(new Navigation { Property = p, Target = Of(target), IsCollection = true, ForeignKey = target.GetProperty(back.Name) });
                    }
                }
                return _navigations = navs;
            }
        }

        static bool IsScalar(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            // Enums, Guid and byte[] properties, which EF6 maps as columns, are not columns here.
            return t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        public static object ToClr(object value, Type type)
        {
            if (value == null || value is DBNull)
                return null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            return target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target);
        }

        public object[] KeyOf(object entity) => Keys.Select(k => k.GetValue(entity)).ToArray();

        public string IdentityKey(object[] key) => Table + ":" + string.Join("|", key);

        public string KeyWhere() => string.Join(" AND ", Keys.Select((k, i) => $"`{k.Name}` = @k{i}"));

        public IEnumerable<KeyValuePair<string, object>> KeyParameters(object entity, object[] snapshot = null) =>
            Keys.Select((k, i) => new KeyValuePair<string, object>("@k" + i, snapshot == null ? k.GetValue(entity) : snapshot[Array.IndexOf(Columns, k)]));
    }
}
