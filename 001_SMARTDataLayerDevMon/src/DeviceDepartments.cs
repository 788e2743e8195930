/*
 * Persistent link between one device, one department and one VAT rate. It carries the indexes,
 * name and sales codes used for that department on that device. A composite unique index allows
 * each device, department and VAT combination only once. The non-persistent DeviceVat property
 * finds the matching DeviceVats row through the session each time it is read.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    
    
    public class DeviceDepartments : XPLiteObject {
        
        private int fDeviceDepartmentId;
        
        private Devices fDeviceId;
        
        private Departments fDepartmentId;
        
        private Vats fVatId;
        
        private int fDepartmentIndex;
        
        private string fDepartmentName;
        
        private int fVatIndex;
        
        private string fSalesType;
        
        private string fSalesAttribute;
        
        private string fATECOIndex;
        
        public DeviceDepartments(DevExpress.Xpo.Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        /// <summary>
        /// Runs a FindObject query on every read, matching DeviceVats by the key values of this
        /// row's device and VAT. Both DeviceId and VatId must be set, because their key properties
        /// are read directly. FindObject returns null when nothing matches, and the result is not
        /// cached.
        /// </summary>
        [NonPersistent]
        public DeviceVats DeviceVat {
            get {
                return base.Session.FindObject<DeviceVats>(DevExpress.Data.Filtering.CriteriaOperator.Parse("DeviceId.DeviceId = ? AND VatId.VatId = ?", this.DeviceId.DeviceId, this.VatId.VatId));
            }
        }
        
        [Key(true)]
        public int DeviceDepartmentId {
            get {
                return this.fDeviceDepartmentId;
            }
            set {
                SetPropertyValue<int>("DeviceDepartmentId", ref this.fDeviceDepartmentId, value);
            }
        }
        
        /// <summary>
        /// The index is declared on DeviceId with DepartmentId and VatId appended, so the database
        /// enforces uniqueness of that triple. The same device and department may still appear
        /// twice with different VAT rates.
        /// </summary>
        [Indexed("DepartmentId;VatId", Name="IX_DeviceDepartments_NaturalKey", Unique=true)]
        [Association("DeviceDepartmentsReferencesDevices")]
        public Devices DeviceId {
            get {
                return this.fDeviceId;
            }
            set {
                SetPropertyValue<Devices>("DeviceId", ref this.fDeviceId, value);
            }
        }
        
        [Association("DeviceDepartmentsReferencesDepartments")]
        public Departments DepartmentId {
            get {
                return this.fDepartmentId;
            }
            set {
                SetPropertyValue<Departments>("DepartmentId", ref this.fDepartmentId, value);
            }
        }
        
        [Association("DeviceDepartmentsReferencesVats")]
        public Vats VatId {
            get {
                return this.fVatId;
            }
            set {
                SetPropertyValue<Vats>("VatId", ref this.fVatId, value);
            }
        }
        
        /// <summary>
        /// DepartmentIndex and VatIndex are plain integers stored per device, separate from the
        /// keys of the referenced Departments and Vats rows.
        /// </summary>
        public int DepartmentIndex {
            get {
                return this.fDepartmentIndex;
            }
            set {
                SetPropertyValue<int>("DepartmentIndex", ref this.fDepartmentIndex, value);
            }
        }
        
        /// <summary>
        /// There is no Size attribute, so this column gets XPO's default 100-character width, while
        /// Departments.Description holds only 20.
        /// </summary>
        public string DepartmentName {
            get {
                return this.fDepartmentName;
            }
            set {
                SetPropertyValue<string>("DepartmentName", ref this.fDepartmentName, value);
            }
        }
        
        public int VatIndex {
            get {
                return this.fVatIndex;
            }
            set {
                SetPropertyValue<int>("VatIndex", ref this.fVatIndex, value);
            }
        }
        
        /// <summary>
        /// One character only, whereas Departments.SalesType allows two.
        /// </summary>
        [Size(1)]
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
        
        [Size(2)]
        public string ATECOIndex {
            get {
                return this.fATECOIndex;
            }
            set {
                SetPropertyValue<string>("ATECOIndex", ref this.fATECOIndex, value);
            }
        }
    }
}
