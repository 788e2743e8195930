/*
 * Persists a product group with an auto-numbered key, a name and a unique code, and lists the
 * products that point at it through Products.ProductGroupId, with both sides tied by the same
 * association name.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class ProductGroups : XPLiteObject {
        int fProductGroupId;
        [Key(true)]
        public int ProductGroupId {
            get { return fProductGroupId; }
            set { SetPropertyValue(nameof(ProductGroupId), ref fProductGroupId, value); }
        }
        string fName;
        [Size(500)]
        public string Name {
            get { return fName; }
            set { SetPropertyValue(nameof(Name), ref fName, value); }
        }
        string fCode;
        /// <summary>
        /// The unique index IX_ProductGroups rejects a duplicate group code when the session
        /// commits.
        /// </summary>
        [Size(50), Indexed(Name = "IX_ProductGroups", Unique = true)]
        public string Code {
            get { return fCode; }
            set { SetPropertyValue(nameof(Code), ref fCode, value); }
        }
        [Association("ProductsReferencesProductGroups")]
        public XPCollection<Products> ProductsCollection {
            get { return GetCollection<Products>(nameof(ProductsCollection)); }
        }

        public ProductGroups(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
