/*
 * Persistent country record for XPO. It holds scalar columns for codes, name, currency and a flag
 * image, plus three one-to-many collections of the accounts, companies and stores that point at a
 * country. Each setter goes through SetPropertyValue, which records the change so the owning
 * session can save it. Each collection is loaded lazily by its association name.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    
    
    /// <summary>
    /// XPLiteObject adds no optimistic-lock or deferred-deletion columns, so concurrent edits are
    /// not version-checked and a delete removes the row outright.
    /// </summary>
    public class Countries : XPLiteObject {
        
        private int fCountryId;
        
        private string fCode;
        
        private string fName;
        
        private byte[] fFlagPhoto;
        
        private string fCurrencyId;
        
        private string fCodeISO3;
        
        private string fCodeISO2;
        
        private int fNumericCode;
        
        private bool fIsUE;
        
        public Countries(DevExpress.Xpo.Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        /// <summary>
        /// Key(true) lets the database generate the value on first save; until then the property
        /// holds 0.
        /// </summary>
        [Key(true)]
        public int CountryId {
            get {
                return this.fCountryId;
            }
            set {
                SetPropertyValue<int>("CountryId", ref this.fCountryId, value);
            }
        }
        
        /// <summary>
        /// The unique index makes the database reject a second country with the same Code.
        /// </summary>
        [Indexed(Name="IdxCountries_Code", Unique=true)]
        [Size(50)]
        public string Code {
            get {
                return this.fCode;
            }
            set {
                SetPropertyValue<string>("Code", ref this.fCode, value);
            }
        }
        
        [Size(500)]
        public string Name {
            get {
                return this.fName;
            }
            set {
                SetPropertyValue<string>("Name", ref this.fName, value);
            }
        }
        
        /// <summary>
        /// SizeAttribute.Unlimited maps to an unlimited-length column, so flag images have no fixed byte cap.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        [MemberDesignTimeVisibility(true)]
        public byte[] FlagPhoto {
            get {
                return this.fFlagPhoto;
            }
            set {
                SetPropertyValue<byte[]>("FlagPhoto", ref this.fFlagPhoto, value);
            }
        }
        
        /// <summary>
        /// The index is not unique, so many countries can share one three-character currency code.
        /// </summary>
        [Indexed(Name="iCurrencyId_Countries")]
        [Size(3)]
        public string CurrencyId {
            get {
                return this.fCurrencyId;
            }
            set {
                SetPropertyValue<string>("CurrencyId", ref this.fCurrencyId, value);
            }
        }
        
        [Size(3)]
        public string CodeISO3 {
            get {
                return this.fCodeISO3;
            }
            set {
                SetPropertyValue<string>("CodeISO3", ref this.fCodeISO3, value);
            }
        }
        
        [Size(2)]
        public string CodeISO2 {
            get {
                return this.fCodeISO2;
            }
            set {
                SetPropertyValue<string>("CodeISO2", ref this.fCodeISO2, value);
            }
        }
        
        public int NumericCode {
            get {
                return this.fNumericCode;
            }
            set {
                SetPropertyValue<int>("NumericCode", ref this.fNumericCode, value);
            }
        }
        
        public bool IsUE {
            get {
                return this.fIsUE;
            }
            set {
                SetPropertyValue<bool>("IsUE", ref this.fIsUE, value);
            }
        }
        
        /// <summary>
        /// The name must match the Association on the Accounts side. GetCollection then returns the
        /// accounts whose reference for that association is this country.
        /// </summary>
        [Association("AccountsReferencesCountries")]
        public XPCollection<Accounts> AccountsCollection {
            get {
                return GetCollection<Accounts>("AccountsCollection");
            }
        }
        
        /// <summary>
        /// Pairs by name with the reference on Companies. As with the other collections, it is not
        /// marked Aggregated, so deleting a country does not delete these rows.
        /// </summary>
        [Association("CompaniesReferencesCountries")]
        public XPCollection<Companies> CompaniesCollection {
            get {
                return GetCollection<Companies>("CompaniesCollection");
            }
        }
        
        [Association("StoresReferencesCountries")]
        public XPCollection<Stores> StoresCollection {
            get {
                return GetCollection<Stores>("StoresCollection");
            }
        }
    }
}
