/*
 * Persists a product family row through XPO: an auto-numbered key, a short code, display names, an
 * optional photo, and the families' link to their subfamilies. The subfamily collection and
 * ProductSubfamilies.ProductFamilyId share one association name, so setting a subfamily's family
 * reference also places that subfamily in this collection.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class ProductFamilies : XPLiteObject {
        int fProductFamilyId;
        [Key(true)]
        public int ProductFamilyId {
            get { return fProductFamilyId; }
            set { SetPropertyValue(nameof(ProductFamilyId), ref fProductFamilyId, value); }
        }
        string fCode;
        /// <summary>
        /// The unique index makes the database reject a second family with the same code when the
        /// session commits.
        /// </summary>
        [Size(50), Indexed(Name = "IdxProductFamilies_Code", Unique = true)]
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
        byte[] fPhoto;
        [Size(SizeAttribute.Unlimited), MemberDesignTimeVisibility(true)]
        public byte[] Photo {
            get { return fPhoto; }
            set { SetPropertyValue(nameof(Photo), ref fPhoto, value); }
        }
        string fEnglishName;
        /// <summary>
        /// With no Size attribute this column gets the XPO default string length of 100 characters,
        /// not the 500 given to Name.
        /// </summary>
        public string EnglishName {
            get { return fEnglishName; }
            set { SetPropertyValue(nameof(EnglishName), ref fEnglishName, value); }
        }
        [Association("ProductSubfamiliesReferencesProductFamilies")]
        public XPCollection<ProductSubfamilies> ProductSubfamiliesCollection {
            get { return GetCollection<ProductSubfamilies>(nameof(ProductSubfamiliesCollection)); }
        }

        public ProductFamilies(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
