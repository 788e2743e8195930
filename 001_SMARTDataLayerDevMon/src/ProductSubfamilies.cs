/*
 * Persists the middle level of the product hierarchy: each subfamily references one
 * ProductFamilies row and owns a collection of Products. Both links are XPO associations whose
 * names match those on ProductFamilies.ProductSubfamiliesCollection and
 * Products.ProductSubfamilyId, so changing a reference on the child side keeps the parent's
 * collection in step.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class ProductSubfamilies : XPLiteObject {
        int fProductSubfamilyId;
        [Key(true)]
        public int ProductSubfamilyId {
            get { return fProductSubfamilyId; }
            set { SetPropertyValue(nameof(ProductSubfamilyId), ref fProductSubfamilyId, value); }
        }
        string fCode;
        [Size(50), Indexed(Name = "IdxProductSubfamilies_Code", Unique = true)]
        public string Code {
            get { return fCode; }
            set { SetPropertyValue(nameof(Code), ref fCode, value); }
        }
        string fName;
        [Size(500)]
        public string Name {
            get { return fName; }
            set { SetPropertyValue(nameof(Name), ref fName, value); }
        }
        /// <summary>
        /// Despite the Id suffix, this field holds the whole ProductFamilies object; XPO stores
        /// only that object's key in the column.
        /// </summary>
        ProductFamilies fProductFamilyId;
        [Association("ProductSubfamiliesReferencesProductFamilies")]
        public ProductFamilies ProductFamilyId {
            get { return fProductFamilyId; }
            set { SetPropertyValue(nameof(ProductFamilyId), ref fProductFamilyId, value); }
        }
        byte[] fPhoto;
        [Size(SizeAttribute.Unlimited), MemberDesignTimeVisibility(true)]
        public byte[] Photo {
            get { return fPhoto; }
            set { SetPropertyValue(nameof(Photo), ref fPhoto, value); }
        }
        string fEnglishName;
        public string EnglishName {
            get { return fEnglishName; }
            set { SetPropertyValue(nameof(EnglishName), ref fEnglishName, value); }
        }
        /// <summary>
        /// Lists the products whose ProductSubfamilyId points at this subfamily; the collection is
        /// fetched from the store the first time it is read.
        /// </summary>
        [Association("ProductsReferencesProductSubfamilies")]
        public XPCollection<Products> ProductsCollection {
            get { return GetCollection<Products>(nameof(ProductsCollection)); }
        }

        public ProductSubfamilies(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
