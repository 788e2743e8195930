// Stand-in for DevExpress XPO's Session and UnitOfWork: identity map, loading (references resolved in batches),
// writes (at once for a Session, at CommitChanges for a UnitOfWork, in one transaction, parents first), deletes
// with [Aggregated] cascade, queries and raw SQL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using MySqlConnector;

namespace DevExpress.Xpo {
    /// <summary>
    /// Keeps an identity map for each class and loads rows into objects, fetching referenced
    /// objects in batches of up to 500 keys per class; changes are written in one transaction, at
    /// once for a Session and at commit for a UnitOfWork.
    /// </summary>
    public class Session : IDisposable {
        readonly ThreadSafeDataLayer layer;
        readonly Dictionary<Type, Dictionary<object, XPLiteObject>> map = new Dictionary<Type, Dictionary<object, XPLiteObject>>();
        readonly List<XPLiteObject> pending = new List<XPLiteObject>(); // new, changed and deleted objects not yet written
        readonly HashSet<XPLiteObject> pendingSet = new HashSet<XPLiteObject>();

        public Session() : this(XpoDefault.DataLayer) { }
        public Session(IDataLayer layer) { this.layer = (ThreadSafeDataLayer)layer; }

        internal MariaDbStore Store => layer.Store;
        internal virtual bool Deferred => false; // a UnitOfWork writes at commit

        internal ClassMeta Meta(Type t) {
            ClassMeta c = ClassMeta.Get(t);
            Store.EnsureSchema(c);
            return c;
        }

        Dictionary<object, XPLiteObject> MapOf(Type t) {
            if(!map.TryGetValue(t, out var m)) map[t] = m = new Dictionary<object, XPLiteObject>();
            return m;
        }
        static object MapKey(ClassMeta c, object key) => c.Keys.Count == 1 ? Values.To(key, c.Key.StoredType) : key;

        internal void Track(XPLiteObject o) { if(pendingSet.Add(o)) pending.Add(o); }
        /// <summary>The new and changed objects of a class the session holds.</summary>
        internal IEnumerable<XPLiteObject> Tracked(Type t) => pending.Where(o => t.IsInstanceOfType(o) && !o.IsDeleted).ToList();

        // ---- loading ----

        internal List<XPLiteObject> GetObjects(Type t, CriteriaOperator criteria, SortProperty[] sorting, int top) {
            ClassMeta c = Meta(t);
            var q = new SqlBuilder(c);
            string where = q.Where(criteria) + (c.Deferred ? " AND N0.`GCRecord` IS NULL" : "");
            string order = sorting == null || sorting.Length == 0 ? "" : " ORDER BY " + string.Join(", ", sorting.Select(s => q.Column(s.PropertyName).Sql + (s.Direction == SortingDirection.Descending ? " DESC" : "")));
            string sql = "SELECT " + string.Join(", ", c.Columns.Select(m => "N0.`" + m.Column + "`")) + " FROM `" + c.Table + "` N0" + q.Joins + " WHERE " + where + order + (top > 0 ? " LIMIT " + top : "");
            return Materialize(c, Store.Rows(sql, q.Params)).Where(o => !o.IsDeleted).ToList();
        }

        List<XPLiteObject> Materialize(ClassMeta c, List<object[]> rows) {
            var result = new List<XPLiteObject>();
            var refs = new List<Tuple<XPLiteObject, MemberMeta, object>>();
            var keyIndexes = c.Keys.Select(k => c.Columns.IndexOf(k)).ToArray();
            foreach(object[] row in rows) {
                object key = MapKey(c, keyIndexes.Length == 1 ? row[keyIndexes[0]] : string.Join("|", keyIndexes.Select(i => row[i])));
                if(!MapOf(c.Type).TryGetValue(key, out XPLiteObject o)) {
                    XPLiteObject.Materializing = true;
                    try { o = (XPLiteObject)Activator.CreateInstance(c.Type, this); } finally { XPLiteObject.Materializing = false; }
                    Fill(o, c, row, refs);
                    MapOf(c.Type)[key] = o;
                }
                result.Add(o);
            }
            ResolveReferences(refs);
            return result;
        }

        static void Fill(XPLiteObject o, ClassMeta c, object[] row, List<Tuple<XPLiteObject, MemberMeta, object>> refs) {
            o.Loading = true;
            try {
                for(int i = 0; i < c.Columns.Count; i++) {
                    MemberMeta m = c.Columns[i];
                    if(m.IsReference) {
                        if(row[i] is DBNull) m.Set(o, null); else refs.Add(Tuple.Create(o, m, row[i]));
                    } else m.Set(o, Values.FromDb(row[i], m.Type));
                }
            } finally { o.Loading = false; }
        }

        /// <summary>Loads the referenced objects not yet in the identity map, one query per class, and sets the references.</summary>
        void ResolveReferences(List<Tuple<XPLiteObject, MemberMeta, object>> refs) {
            foreach(var g in refs.GroupBy(r => r.Item2.Type)) {
                ClassMeta c = Meta(g.Key);
                var missing = g.Select(r => MapKey(c, r.Item3)).Distinct().Where(k => !MapOf(c.Type).ContainsKey(k)).ToList();
                for(int i = 0; i < missing.Count; i += 500) {
                    var chunk = missing.Skip(i).Take(500).Select(k => (CriteriaOperator)new ValueNode { Value = k }).ToList();
                    GetObjects(c.Type, new InNode { Operand = new PropertyNode { Path = c.Key.Name }, Items = chunk }, null, 0);
                }
            }
            foreach(var r in refs) {
                MapOf(r.Item2.Type).TryGetValue(MapKey(ClassMeta.Get(r.Item2.Type), r.Item3), out XPLiteObject target);
                r.Item1.Loading = true;
                try { r.Item2.Set(r.Item1, target); } finally { r.Item1.Loading = false; }
            }
        }

        public T FindObject<T>(CriteriaOperator criteria) => (T)(object)GetObjects(typeof(T), criteria, null, 1).FirstOrDefault();

        public T GetObjectByKey<T>(object id) {
            ClassMeta c = Meta(typeof(T));
            if(MapOf(c.Type).TryGetValue(MapKey(c, id), out XPLiteObject o)) return (T)(object)o;
            return FindObject<T>(new BinaryNode { Op = "=", Left = new PropertyNode { Path = c.Key.Name }, Right = new ValueNode { Value = id } });
        }

        public XPQuery<T> Query<T>() => new XPQuery<T>(this);

        public object Evaluate(Type objType, CriteriaOperator expression, CriteriaOperator criteria) {
            ClassMeta c = Meta(objType);
            var q = new SqlBuilder(c);
            string where = q.Where(criteria), what = q.Expression(expression, out MemberMeta m);
            object v = Store.Rows("SELECT " + what + " FROM `" + c.Table + "` N0" + q.Joins + " WHERE " + where + (c.Deferred ? " AND N0.`GCRecord` IS NULL" : ""), q.Params)[0][0];
            return v is DBNull ? null : m != null && !m.IsReference ? Values.To(v, m.Type) : v;
        }

        // ---- writing ----

        public void Save(object theObject) {
            var o = (XPLiteObject)theObject;
            if(Deferred) Track(o); else Flush(new List<XPLiteObject> { o });
        }
        public Task SaveAsync(object theObject, CancellationToken cancellationToken = default(CancellationToken)) {
            Save(theObject);
            return Task.FromResult(0);
        }

        public void Delete(object theObject) {
            if(!(theObject is XPLiteObject o)) return;
            var deleted = new List<XPLiteObject>();
            MarkDeleted(o, deleted);
            if(Deferred) deleted.ForEach(Track); else Flush(deleted);
        }
        public void Delete(ICollection objects) {
            foreach(object o in objects.Cast<object>().ToList()) Delete(o);
        }

        void MarkDeleted(XPLiteObject o, List<XPLiteObject> deleted) {
            if(o.IsDeleted) return;
            o.IsDeleted = true;
            deleted.Add(o);
            ClassMeta c = Meta(o.GetType());
            foreach(MemberMeta coll in c.Collections.Where(m => m.Aggregated))
                foreach(XPLiteObject child in (XPBaseCollection)coll.Get(o)) MarkDeleted(child, deleted);
            o.DetachFromOwners();
        }

        /// <summary>Writes objects in one transaction: inserts (referenced new objects first), updates, deletes.</summary>
        void Flush(List<XPLiteObject> objects) {
            var done = new HashSet<XPLiteObject>();
            var inserted = new List<XPLiteObject>();
            using(MySqlConnection cn = Store.Open())
            using(MySqlTransaction tx = cn.BeginTransaction()) {
                try {
                    foreach(XPLiteObject o in objects) if(!o.IsDeleted) Write(cn, tx, o, done, inserted);
                    foreach(XPLiteObject o in objects.Where(o => o.IsDeleted && !o.IsNew)) {
                        ClassMeta c = Meta(o.GetType());
                        var q = new SqlBuilder(c);
                        string where = KeyWhere(c, o, q.Params);
                        MariaDbStore.Command(cn, tx, (c.Deferred ? "UPDATE `" + c.Table + "` SET `GCRecord` = 1" : "DELETE FROM `" + c.Table + "`") + " WHERE " + where, q.Params).ExecuteNonQuery();
                    }
                    tx.Commit();
                } catch {
                    foreach(XPLiteObject o in inserted) {
                        ClassMeta c = ClassMeta.Get(o.GetType());
                        MapOf(c.Type).Remove(MapKey(c, c.KeyOf(o)));
                        o.IsNew = true;
                        if(c.Identity) { o.Loading = true; c.Key.Set(o, Values.FromDb(DBNull.Value, c.Key.Type)); o.Loading = false; }
                    }
                    throw;
                }
            }
            var flushed = new HashSet<XPLiteObject>(objects.Concat(done));
            foreach(XPLiteObject o in flushed) {
                o.Changed.Clear();
                if(o.IsDeleted) { ClassMeta c = ClassMeta.Get(o.GetType()); MapOf(c.Type).Remove(MapKey(c, c.KeyOf(o))); }
                pendingSet.Remove(o);
            }
            pending.RemoveAll(flushed.Contains);
        }

        void Write(MySqlConnection cn, MySqlTransaction tx, XPLiteObject o, HashSet<XPLiteObject> done, List<XPLiteObject> inserted) {
            if(!done.Add(o) || o.IsDeleted) return;
            ClassMeta c = Meta(o.GetType());
            foreach(MemberMeta m in c.Columns.Where(m => m.IsReference))
                if(m.Get(o) is XPLiteObject r && r.IsNew && r.Session == this) Write(cn, tx, r, done, inserted);
            var args = new List<object>();
            if(o.IsNew) {
                var cols = c.Columns.Where(m => !m.Identity).ToList();
                foreach(MemberMeta m in cols) args.Add(Values.ToDb(m.Get(o)));
                MySqlCommand cmd = MariaDbStore.Command(cn, tx, "INSERT INTO `" + c.Table + "` (" + string.Join(", ", cols.Select(m => "`" + m.Column + "`"))
                    + ") VALUES (" + string.Join(", ", cols.Select((m, i) => "@p" + i)) + ")", args);
                cmd.ExecuteNonQuery();
                if(c.Identity) { o.Loading = true; c.Key.Set(o, Values.To(cmd.LastInsertedId, c.Key.Type)); o.Loading = false; }
                o.IsNew = false;
                inserted.Add(o);
                MapOf(c.Type)[MapKey(c, c.KeyOf(o))] = o;
            } else if(o.Changed.Count > 0) {
                var cols = c.Columns.Where(m => !m.IsKey && (o.Changed.Contains("*") || o.Changed.Contains(m.Name))).ToList();
                if(cols.Count == 0) return;
                foreach(MemberMeta m in cols) args.Add(Values.ToDb(m.Get(o)));
                string set = string.Join(", ", cols.Select((m, i) => "`" + m.Column + "` = @p" + i));
                MariaDbStore.Command(cn, tx, "UPDATE `" + c.Table + "` SET " + set + " WHERE " + KeyWhere(c, o, args), args).ExecuteNonQuery();
            }
        }

        static string KeyWhere(ClassMeta c, XPLiteObject o, List<object> args) =>
            string.Join(" AND ", c.Keys.Select(k => { args.Add(Values.ToDb(k.Get(o))); return "`" + k.Column + "` = @p" + (args.Count - 1); }));

        public virtual bool InTransaction => Deferred;
        public virtual void CommitTransaction() { if(Deferred) Flush(pending.ToList()); }
        /// <summary>Discards the pending changes: new objects are dropped, changed and deleted ones are read again.</summary>
        public virtual void RollbackTransaction() {
            foreach(XPLiteObject o in pending.ToList()) {
                ClassMeta c = Meta(o.GetType());
                if(o.IsNew) {
                    o.IsDeleted = true;
                    o.DetachFromOwners();
                } else {
                    o.IsDeleted = false;
                    o.Changed.Clear();
                    var q = new SqlBuilder(c);
                    string where = KeyWhere(c, o, q.Params);
                    var refs = new List<Tuple<XPLiteObject, MemberMeta, object>>();
                    foreach(object[] row in Store.Rows("SELECT " + string.Join(", ", c.Columns.Select(m => "`" + m.Column + "`")) + " FROM `" + c.Table + "` WHERE " + where, q.Params))
                        Fill(o, c, row, refs);
                    ResolveReferences(refs);
                }
            }
            pending.Clear(); pendingSet.Clear();
        }

        // ---- raw SQL (T-SQL adapted to MariaDB) ----

        public int ExecuteNonQuery(string sql) {
            // The SQL text passes through TSql.ToMariaDb before it runs, whereas DevExpress sends
            // the statement to the database unchanged.
            using(MySqlConnection cn = Store.Open()) return MariaDbStore.Command(cn, null, TSql.ToMariaDb(sql), null).ExecuteNonQuery();
        }
        public object ExecuteScalar(string sql) => ExecuteScalar(sql, null, null);
        public object ExecuteScalar(string sql, string[] parameterNames, object[] parameterValues) {
            SelectedData d = Select(sql, parameterNames, parameterValues);
            return d.ResultSet[1].Rows.Length == 0 ? null : d.ResultSet[1].Rows[0].Values[0];
        }
        public SelectedData ExecuteQuery(string sql) => new SelectedData(ExecuteQueryWithMetadata(sql).ResultSet[1]);
        public SelectedData ExecuteQueryWithMetadata(string sql) => Select(sql, null, null);

        /// <summary>The first result set of a batch: [0] the columns (Name, DbType, Type), [1] the rows; DBNull is null, a 1-bit/TINYINT(1) value a bool.</summary>
        SelectedData Select(string sql, string[] names, object[] values) {
            var meta = new List<SelectStatementResultRow>();
            var rows = new List<SelectStatementResultRow>();
            using(MySqlConnection cn = Store.Open()) {
                MySqlCommand cmd = MariaDbStore.Command(cn, null, TSql.ToMariaDb(sql), null);
                for(int i = 0; names != null && i < names.Length; i++)
                    cmd.Parameters.AddWithValue(names[i].StartsWith("@") ? names[i] : "@" + names[i], Values.ToDb(values[i]) ?? DBNull.Value);
                using(MySqlDataReader r = cmd.ExecuteReader()) {
                    while(r.FieldCount == 0 && r.NextResult()) { }
                    var schema = r.FieldCount == 0 ? null : r.GetColumnSchema();
                    for(int i = 0; i < r.FieldCount; i++)
                        meta.Add(new SelectStatementResultRow(new object[] { r.GetName(i), r.GetDataTypeName(i), r.GetFieldType(i).Name }));
                    while(r.FieldCount > 0 && r.Read()) {
                        var row = new object[r.FieldCount];
                        r.GetValues(row);
                        for(int i = 0; i < row.Length; i++) {
                            if(row[i] is DBNull) row[i] = null;
                            else if(schema[i].ColumnSize == 1 && (schema[i].DataTypeName == "BIT" || schema[i].DataTypeName == "TINYINT") && !(row[i] is bool))
                                row[i] = Convert.ToInt64(row[i]) != 0;
                        }
                        rows.Add(new SelectStatementResultRow(row));
                    }
                }
            }
            return new SelectedData(new SelectStatementResult(meta.ToArray()), new SelectStatementResult(rows.ToArray()));
        }

        public void Dispose() {
            lock(map) { map.Clear(); pending.Clear(); pendingSet.Clear(); }
        }
    }

    public class UnitOfWork : Session {
        public UnitOfWork() { }
        public UnitOfWork(IDataLayer layer) : base(layer) { }
        internal override bool Deferred => true;
        public void CommitChanges() => CommitTransaction();
    }
}
