/*
 * Persistent department definition. It holds a description of up to 20 characters, three price
 * levels and a price limit, a single-item flag, several two-character codes, a visibility flag and
 * an index, plus links to one VAT rate and one brand. Its per-device copies live in
 * DeviceDepartments and are aggregated, so they are saved and deleted together with the
 * department. Every setter goes through SetPropertyValue, which tracks the change for the owning
 * session.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    
    
    public class Departments : XPLiteObject {
        
        private int fDepartmentId;
        
        private string fDescription;
        
        private decimal fPrice1;
        
        private decimal fPrice2;
        
        private decimal fPrice3;
        
        /// <summary>
        /// A char column rather than a bool; this file does not restrict which characters are
        /// stored.
        /// </summary>
        private char fSingleItem;
        
        /// <summary>
        /// Holds the Vats object. The association name must match an association of the same name
        /// on Vats for XPO to pair the two ends.
        /// </summary>
        private Vats fVatId;
        
        private decimal fPriceLimit;
        
        private string fPrintGroup;
        
        private string fSuperMerchandiseGroup;
        
        private string fInvoiceUnitMeasure;
        
        private bool fIsVisible;
        
        private Brands fBrandId;
        
        private int fDepartmentIndex;
        
        private string fATECOIndex;
        
        private string fSalesType;
        
        private string fSalesAttribute;
        
        public Departments(DevExpress.Xpo.Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [Key(true)]
        public int DepartmentId {
            get {
                return this.fDepartmentId;
            }
            set {
                SetPropertyValue<int>("DepartmentId", ref this.fDepartmentId, value);
            }
        }
        
        /// <summary>
        /// Size(20) limits the column to 20 characters, far shorter than the default string width.
        /// </summary>
        [Size(20)]
        public string Description {
            get {
                return this.fDescription;
            }
            set {
                SetPropertyValue<string>("Description", ref this.fDescription, value);
            }
        }
        
        /// <summary>
        /// Three independent price slots; nothing here relates them to one another or to
        /// PriceLimit.
        /// </summary>
        public decimal Price1 {
            get {
                return this.fPrice1;
            }
            set {
                SetPropertyValue<decimal>("Price1", ref this.fPrice1, value);
            }
        }
        
        public decimal Price2 {
            get {
                return this.fPrice2;
            }
            set {
                SetPropertyValue<decimal>("Price2", ref this.fPrice2, value);
            }
        }
        
        public decimal Price3 {
            get {
                return this.fPrice3;
            }
            set {
                SetPropertyValue<decimal>("Price3", ref this.fPrice3, value);
            }
        }
        
        public char SingleItem {
            get {
                return this.fSingleItem;
            }
            set {
                SetPropertyValue<char>("SingleItem", ref this.fSingleItem, value);
            }
        }
        
        [Association("DepartmentsReferencesVats")]
        public Vats VatId {
            get {
                return this.fVatId;
            }
            set {
                SetPropertyValue<Vats>("VatId", ref this.fVatId, value);
            }
        }
        
        public decimal PriceLimit {
            get {
                return this.fPriceLimit;
            }
            set {
                SetPropertyValue<decimal>("PriceLimit", ref this.fPriceLimit, value);
            }
        }
        
        /// <summary>
        /// PrintGroup and the Size(2) string columns after it each hold at most two characters.
        /// </summary>
        [Size(2)]
        public string PrintGroup {
            get {
                return this.fPrintGroup;
            }
            set {
                SetPropertyValue<string>("PrintGroup", ref this.fPrintGroup, value);
            }
        }
        
        [Size(2)]
        public string SuperMerchandiseGroup {
            get {
                return this.fSuperMerchandiseGroup;
            }
            set {
                SetPropertyValue<string>("SuperMerchandiseGroup", ref this.fSuperMerchandiseGroup, value);
            }
        }
        
        [Size(2)]
        public string InvoiceUnitMeasure {
            get {
                return this.fInvoiceUnitMeasure;
            }
            set {
                SetPropertyValue<string>("InvoiceUnitMeasure", ref this.fInvoiceUnitMeasure, value);
            }
        }
        
        public bool IsVisible {
            get {
                return this.fIsVisible;
            }
            set {
                SetPropertyValue<bool>("IsVisible", ref this.fIsVisible, value);
            }
        }
        
        [Association("DepartmentsReferencesBrands")]
        public Brands BrandId {
            get {
                return this.fBrandId;
            }
            set {
                SetPropertyValue<Brands>("BrandId", ref this.fBrandId, value);
            }
        }
        
        /// <summary>
        /// A plain integer separate from the generated DepartmentId key, so it can be set freely,
        /// and no index makes it unique.
        /// </summary>
        public int DepartmentIndex {
            get {
                return this.fDepartmentIndex;
            }
            set {
                SetPropertyValue<int>("DepartmentIndex", ref this.fDepartmentIndex, value);
            }
        }
        
        [Size(2)]
        public string ATECOIndex {
            get {
                return this.fATECOIndex;
            }
            set {
                SetPropertyValue<string>("ATECOIndex", ref this.fATECOIndex, value);
            }
        }
        
        /// <summary>
        /// Allows two characters, while DeviceDepartments.SalesType allows only one, so a
        /// two-character value copied there would not fit its column.
        /// </summary>
        [Size(2)]
        public string SalesType {
            get {
                return this.fSalesType;
            }
            set {
                SetPropertyValue<string>("SalesType", ref this.fSalesType, value);
            }
        }
        
        [Size(2)]
        public string SalesAttribute {
            get {
                return this.fSalesAttribute;
            }
            set {
                SetPropertyValue<string>("SalesAttribute", ref this.fSalesAttribute, value);
            }
        }
        
        /// <summary>
        /// Aggregated makes each DeviceDepartments row part of this department: saving or deleting
        /// the department saves or deletes those rows too.
        /// </summary>
        [Aggregated, Association("DeviceDepartmentsReferencesDepartments")]
        public XPCollection<DeviceDepartments> DeviceDepartmentsCollection {
            get {
                return GetCollection<DeviceDepartments>("DeviceDepartmentsCollection");
            }
        }
    }
}
