// Stand-in for DevExpress XPO's XPBaseCollection, XPCollection, XPCollection<T> and SortProperty: objects loaded lazily
// by criteria, sorting and TopReturnedObjects, association collections, and the in-memory filter of a loaded collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    public class SortProperty {
        public SortProperty(string propertyName, SortingDirection direction) { PropertyName = propertyName; Direction = direction; }
        public string PropertyName { get; set; }
        public SortingDirection Direction { get; set; }
    }

    /// <summary>
    /// Only ICollection is implemented in this stub, while the DevExpress collection also
    /// implements IList and IBindingList, so binding to it or editing it through those interfaces
    /// works only with the real class.
    /// </summary>
    public abstract class XPBaseCollection : ICollection {
        readonly XPLiteObject owner;        // association collections: the owner
        readonly MemberMeta backReference;  // association collections: the children's reference to the owner
        readonly XPBaseCollection source;   // in-memory filter over a loaded collection
        readonly SortProperty[] sorting;
        CriteriaOperator criteria;
        List<object> items;

        internal XPBaseCollection(Session session, Type objectType, CriteriaOperator criteria, SortProperty[] sorting) {
            Session = session; ObjectType = objectType; this.criteria = criteria; this.sorting = sorting;
        }
        internal XPBaseCollection(Session session, Type objectType, XPLiteObject owner, MemberMeta backReference) : this(session, objectType, (CriteriaOperator)null, null) {
            this.owner = owner; this.backReference = backReference;
        }
        internal XPBaseCollection(XPBaseCollection source, CriteriaOperator filter) : this(source.Session, source.ObjectType, filter, null) {
            this.source = source;
        }

        public Session Session { get; }
        public Type ObjectType { get; }
        public CriteriaOperator Criteria { get => criteria; set { criteria = value; items = null; } }
        public int TopReturnedObjects { get; set; }
        public int Count => Items.Count;
        internal bool IsLoaded => items != null;

        internal List<object> Items {
            get {
                if(items != null) return items;
                List<object> loaded;
                if(source != null) loaded = source.Items.Where(o => CriteriaEvaluator.Fit(criteria, o)).ToList();
                else if(owner == null) loaded = Session.GetObjects(ObjectType, criteria, sorting, TopReturnedObjects).Cast<object>().ToList();
                else {
                    // the owner's children in the database, then those the session has attached to the owner since
                    loaded = owner.IsNew ? new List<object>()
                        : Session.GetObjects(ObjectType, new BinaryNode { Op = "=", Left = new PropertyNode { Path = backReference.Name }, Right = new ValueNode { Value = owner } }, null, 0)
                            .Where(o => backReference.Get(o) == owner && !o.IsDeleted).Cast<object>().ToList();
                    loaded.AddRange(Session.Tracked(ObjectType).Where(o => backReference.Get(o) == owner && !o.IsDeleted && !loaded.Contains(o)));
                }
                return items = loaded;
            }
        }

        internal void Attach(object o) { if(!items.Contains(o)) items.Add(o); }
        internal void Detach(object o) => items.Remove(o);
        /// <summary>Association Add: sets the child's reference to the owner, which attaches the child.</summary>
        internal void AddObject(object o) {
            if(owner != null) { _ = Items; backReference.Set(o, owner); }
            if(!Items.Contains(o)) Items.Add(o);
        }

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator(); // a snapshot: loop bodies change the collection
        void ICollection.CopyTo(Array array, int index) => ((ICollection)Items).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
    }

    public class XPCollection : XPBaseCollection {
        public XPCollection(Session session, Type objectType) : base(session, objectType, (CriteriaOperator)null, null) { }
        public XPCollection(Session session, Type objectType, CriteriaOperator criteria, params SortProperty[] sortProperties) : base(session, objectType, criteria, sortProperties) { }
        public object this[int index] => Items[index];
    }

    public class XPCollection<T> : XPBaseCollection, IEnumerable<T> {
        public XPCollection(Session session) : base(session, typeof(T), (CriteriaOperator)null, null) { }
        public XPCollection(Session session, CriteriaOperator criteria, params SortProperty[] sortProperties) : base(session, typeof(T), criteria, sortProperties) { }
        public XPCollection(XPBaseCollection originalCollection, CriteriaOperator filter) : base(originalCollection, filter) { }
        internal XPCollection(Session session, XPLiteObject owner, MemberMeta backReference) : base(session, typeof(T), owner, backReference) { }

        public T this[int index] => (T)Items[index];
        public int Add(T newObject) { AddObject(newObject); return Items.IndexOf(newObject); }
        public new IEnumerator<T> GetEnumerator() => Items.Cast<T>().ToList().GetEnumerator();
    }
}
