// Stand-in for DevExpress XPO's XPLiteObject: a persistent object bound to a session, with change tracking,
// association collections and the back-reference sync of associations.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    public abstract class XPLiteObject {
        [ThreadStatic] internal static bool Materializing; // set while a session builds an object from a row
        readonly Session session;
        readonly Dictionary<string, XPBaseCollection> collections = new Dictionary<string, XPBaseCollection>();
        internal bool IsNew = true, Loading;
        internal readonly HashSet<string> Changed = new HashSet<string>(); // changed member names, "*" = all

        protected XPLiteObject() : this(XpoDefault.Session) { }
        protected XPLiteObject(Session session) {
            this.session = session;
            if(Materializing) { IsNew = false; return; }
            session?.Track(this);
            AfterConstruction();
        }

        public Session Session => session;
        public bool IsDeleted { get; internal set; }
        public virtual void AfterConstruction() { }
        public void Save() => session.Save(this);
        public void Delete() => session.Delete(this);

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue) {
            if(EqualityComparer<T>.Default.Equals(propertyValueHolder, newValue)) return false;
            T old = propertyValueHolder;
            propertyValueHolder = newValue;
            if(Loading) return true;
            ClassMeta c = ClassMeta.Get(GetType());
            MemberMeta m = c.Find(propertyName) ?? c.Find(propertyName.TrimStart('f'));
            Changed.Add(m?.Name ?? "*");
            session?.Track(this);
            if(m?.Association != null && m.IsReference) {
                (old as XPLiteObject)?.LoadedCollection(m.Opposite)?.Detach(this);
                (newValue as XPLiteObject)?.LoadedCollection(m.Opposite)?.Attach(this);
            }
            return true;
        }

        protected XPCollection<T> GetCollection<T>(string propertyName) {
            lock(collections) {
                if(!collections.TryGetValue(propertyName, out XPBaseCollection coll)) {
                    MemberMeta m = ClassMeta.Get(GetType()).Find(propertyName);
                    collections[propertyName] = coll = new XPCollection<T>(session, this, m.Opposite);
                }
                return (XPCollection<T>)coll;
            }
        }

        /// <summary>Takes the object out of the loaded association collections of the objects it references.</summary>
        internal void DetachFromOwners() {
            foreach(MemberMeta r in ClassMeta.Get(GetType()).Columns.Where(m => m.IsReference && m.Association != null))
                (r.Get(this) as XPLiteObject)?.LoadedCollection(r.Opposite)?.Detach(this);
        }

        /// <summary>The association collection of a member, when it has been loaded already.</summary>
        internal XPBaseCollection LoadedCollection(MemberMeta collectionMember) {
            if(collectionMember == null) return null;
            lock(collections) return collections.TryGetValue(collectionMember.Name, out XPBaseCollection c) && c.IsLoaded ? c : null;
        }
    }
}
