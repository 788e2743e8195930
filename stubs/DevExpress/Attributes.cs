// Stand-in for DevExpress XPO: the mapping attributes the persistent classes carry.
using System;

namespace DevExpress.Xpo {
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class SizeAttribute : Attribute {
        public const int Unlimited = -1;
        public SizeAttribute(int size) { Size = size; }
        public int Size { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class KeyAttribute : Attribute {
        public KeyAttribute() { }
        public KeyAttribute(bool autoGenerate) { AutoGenerate = autoGenerate; }
        public bool AutoGenerate { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssociationAttribute : Attribute {
        public AssociationAttribute(string name) { Name = name; }
        public string Name { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AggregatedAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NonPersistentAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Class)]
    public sealed class PersistentAttribute : Attribute {
        public PersistentAttribute() { }
        public PersistentAttribute(string mapTo) { MapTo = mapTo; }
        public string MapTo { get; }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IndexedAttribute : Attribute {
        public IndexedAttribute() { }
        /// <summary>
        /// The field names given to these constructors are dropped in this stub, while DevExpress
        /// keeps them in AdditionalFields.
        /// </summary>
        public IndexedAttribute(string additionalFields) { }
        public IndexedAttribute(string additionalField, params string[] additionalFields) { }
        public string Name { get; set; }
        public bool Unique { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IndicesAttribute : Attribute {
        /// <summary>
        /// The index definitions are dropped here, while DevExpress keeps them in Indices.
        /// </summary>
        public IndicesAttribute(params string[] indices) { }
    }
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MemberDesignTimeVisibilityAttribute : Attribute {
        /// <summary>
        /// isVisible is dropped here, while DevExpress exposes it as IsVisible.
        /// </summary>
        public MemberDesignTimeVisibilityAttribute(bool isVisible) { }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeferredDeletionAttribute : Attribute {
        public DeferredDeletionAttribute(bool enabled) { Enabled = enabled; }
        public bool Enabled { get; }
    }
}
// Namespaces the code imports without using any type from them (a namespace needs a public type to exist).
namespace DevExpress.Xpo.Exceptions { public class SessionMixingException : System.Exception { } }
namespace DevExpress.Xpo.DB.Exceptions { public class SqlExecutionErrorException : System.Exception { } }
namespace DevExpress.Data { public enum ColumnSortOrder { None, Ascending, Descending } }
