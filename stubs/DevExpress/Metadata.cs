// Stand-in for DevExpress XPO's metadata (XPDictionary): classes, columns, keys and associations read by reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DevExpress.Xpo.Metadata {
    /// <summary>
    /// Builds and caches the persistent columns, association collections and key members of each
    /// type by reflection, and the SQL builder, evaluator, report export and session all read this
    /// metadata.
    /// </summary>
    public abstract class XPDictionary {
        internal readonly List<ClassMeta> Classes = new List<ClassMeta>();
        public void GetDataStoreSchema(params Assembly[] assemblies) {
            GetDataStoreSchema(assemblies.SelectMany(a => a.GetTypes()).ToArray());
        }
        public void GetDataStoreSchema(params Type[] types) {
            foreach(Type t in types)
                if(ClassMeta.IsPersistent(t) && !t.IsAbstract) Classes.Add(ClassMeta.Get(t));
        }
    }
    public class ReflectionDictionary : XPDictionary { }

    /// <summary>One persistent class: table = class name.</summary>
    internal sealed class ClassMeta {
        static readonly ConcurrentDictionary<Type, ClassMeta> cache = new ConcurrentDictionary<Type, ClassMeta>();
        public Type Type;
        public string Table;
        public bool Deferred; // [DeferredDeletion]: soft delete through a GCRecord column
        public List<MemberMeta> Columns = new List<MemberMeta>(), Collections = new List<MemberMeta>(), Keys = new List<MemberMeta>();
        public MemberMeta Key => Keys[0];
        public bool Identity => Keys.Count == 1 && Keys[0].Identity;

        public static bool IsPersistent(Type t) => typeof(XPLiteObject).IsAssignableFrom(t) && t != typeof(XPLiteObject);
        public static ClassMeta Get(Type t) => cache.GetOrAdd(t, Build);

        public MemberMeta Find(string name) =>
            Columns.FirstOrDefault(m => m.Name == name) ?? Collections.FirstOrDefault(m => m.Name == name)
            ?? Columns.Concat(Collections).FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The key value of an object, as the identity map and the WHERE clauses use it.</summary>
        public object KeyOf(object o) => Keys.Count == 1 ? Key.Get(o) : string.Join("|", Keys.Select(k => k.Get(o)));

        static ClassMeta Build(Type t) {
            // The table is always the bare class name here, and a [Persistent] name on the class
            // is not read, whereas DevExpress maps such a class to the table that attribute names.
            var c = new ClassMeta { Type = t, Table = t.Name, Deferred = t.GetCustomAttribute<DeferredDeletionAttribute>()?.Enabled == true };
            foreach(PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                if(p.DeclaringType == typeof(XPLiteObject) || p.GetIndexParameters().Length > 0 || p.IsDefined(typeof(NonPersistentAttribute))) continue;
                if(typeof(XPBaseCollection).IsAssignableFrom(p.PropertyType)) {
                    if(p.IsDefined(typeof(AssociationAttribute)))
                        c.Collections.Add(new MemberMeta(c, p, p.PropertyType, o => p.GetValue(o), null) { ItemType = p.PropertyType.GetGenericArguments()[0], Aggregated = p.IsDefined(typeof(AggregatedAttribute)) });
                } else if(p.SetMethod != null && p.SetMethod.IsPublic || p.IsDefined(typeof(PersistentAttribute)))
                    c.Columns.Add(new MemberMeta(c, p, p.PropertyType, o => p.GetValue(o), (o, v) => p.SetValue(o, v)));
            }
            foreach(FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.IsDefined(typeof(PersistentAttribute)) || f.IsDefined(typeof(KeyAttribute)))) {
                bool key = f.IsDefined(typeof(KeyAttribute));
                if(f.FieldType.IsValueType && !f.FieldType.IsPrimitive && f.FieldType.Namespace != "System") {
                    // a compound key struct: one column per member of the struct
                    foreach(PropertyInfo p in f.FieldType.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
                        var m = new MemberMeta(c, p, p.PropertyType, o => p.GetValue(f.GetValue(o)), (o, v) => { object s = f.GetValue(o); p.SetValue(s, v); f.SetValue(o, s); });
                        c.Columns.Add(m);
                        if(key) c.Keys.Add(m);
                    }
                } else c.Columns.Add(new MemberMeta(c, f, f.FieldType, f.GetValue, f.SetValue));
            }
            c.Keys.AddRange(c.Columns.Where(m => m.IsKey && !c.Keys.Contains(m)));
            if(c.Keys.Count == 0) throw new InvalidOperationException("No key member in " + t.Name);
            return c;
        }
    }

    /// <summary>One persistent member: a column (scalar or reference) or an association collection.</summary>
    internal sealed class MemberMeta {
        public readonly ClassMeta Owner;
        public readonly string Name, Column, Association;
        public readonly Type Type;
        public readonly bool IsKey, Identity;
        public readonly int Size;
        public readonly Func<object, object> Get;
        public readonly Action<object, object> Set;
        public Type ItemType;   // collections: the child class
        public bool Aggregated; // collections: children deleted with the owner

        public MemberMeta(ClassMeta owner, MemberInfo mi, Type type, Func<object, object> get, Action<object, object> set) {
            Owner = owner; Name = mi.Name; Type = type; Get = get; Set = set;
            Column = mi.GetCustomAttribute<PersistentAttribute>()?.MapTo ?? mi.Name;
            Association = mi.GetCustomAttribute<AssociationAttribute>()?.Name;
            var key = mi.GetCustomAttribute<KeyAttribute>();
            IsKey = key != null; Identity = key?.AutoGenerate == true;
            Size = mi.GetCustomAttribute<SizeAttribute>()?.Size ?? 100;
        }
        public bool IsReference => ClassMeta.IsPersistent(Type);
        public ClassMeta Ref => ClassMeta.Get(Type);
        /// <summary>The CLR type of the stored value (a reference stores the target's key).</summary>
        public Type StoredType => IsReference ? Ref.Key.StoredType : Nullable.GetUnderlyingType(Type) ?? Type;

        /// <summary>For a reference: the collection of the same association in the target class.</summary>
        public MemberMeta Opposite => Association == null ? null
            : (IsReference ? ClassMeta.Get(Type).Collections.FirstOrDefault(m => m.Association == Association && m.ItemType.IsAssignableFrom(Owner.Type))
                           : ClassMeta.Get(ItemType).Columns.FirstOrDefault(m => m.Association == Association && m.Type.IsAssignableFrom(Owner.Type)));
    }
}
