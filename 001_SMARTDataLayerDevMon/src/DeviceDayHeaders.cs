/*
 * Persistent daily summary for one device. It records the source (device, store, cash register),
 * an indexed creation time, the closure number and the source file. It also holds the day's totals
 * for sales, returns, voids and VAT, and one amount for each payment kind. The per-rate breakdown
 * lives in DeviceDayVats rows, an aggregated collection saved and deleted along with the header.
 * No property computes anything: every value is stored as set, and setters route through
 * SetPropertyValue for change tracking.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;
    
    
    /// <summary>
    /// XPLiteObject has no deferred-deletion column, so deleting a header removes its row and,
    /// through the aggregation, its VAT rows.
    /// </summary>
    public class DeviceDayHeaders : XPLiteObject {
        
        private int fDeviceDayHeaderId;
        
        private Devices fDeviceId;
        
        private System.DateTime fCreateTime;
        
        private string fClosureNumber;
        
        private DeviceFiles fDeviceFileId;
        
        private string fNotes;
        
        private decimal fTotalSalesVatExcluded;
        
        private decimal fTotalNetSalesVatIncluded;
        
        private decimal fTotalReturnsVatExcluded;
        
        private decimal fTotalVoidsVatExcluded;
        
        private decimal fTotalNetVatValue;
        
        private Stores fStoreId;
        
        private string fCashRegister;
        
        private int fCommercialDocumentCount;
        
        private decimal fCashPayment;
        
        private decimal fElectronicPayment;
        
        private decimal fDiscountPayment;
        
        private decimal fTicketPayment;
        
        private int fTicketCount;
        
        private decimal fSalesGrandTotal;
        
        private decimal fReturnsGrandTotal;
        
        private decimal fVoidsGrandTotal;
        
        public DeviceDayHeaders(DevExpress.Xpo.Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [Key(true)]
        public int DeviceDayHeaderId {
            get {
                return this.fDeviceDayHeaderId;
            }
            set {
                SetPropertyValue<int>("DeviceDayHeaderId", ref this.fDeviceDayHeaderId, value);
            }
        }
        
        /// <summary>
        /// Holds the Devices object, not a numeric id; the association name pairs it with the
        /// header collection declared on Devices.
        /// </summary>
        [Association("DeviceDayHeadersReferencesDevices")]
        public Devices DeviceId {
            get {
                return this.fDeviceId;
            }
            set {
                SetPropertyValue<Devices>("DeviceId", ref this.fDeviceId, value);
            }
        }
        
        /// <summary>
        /// Indexed so queries filtering or sorting on creation time can use an index. The index is
        /// not unique, so several headers may share the same time.
        /// </summary>
        [Indexed(Name="IX_DeviceDayHeaders_CreateTime")]
        public System.DateTime CreateTime {
            get {
                return this.fCreateTime;
            }
            set {
                SetPropertyValue<System.DateTime>("CreateTime", ref this.fCreateTime, value);
            }
        }
        
        /// <summary>
        /// Stored as text of up to 50 characters, so closure numbers compare and sort as strings;
        /// for example "10" sorts before "9".
        /// </summary>
        [Size(50)]
        public string ClosureNumber {
            get {
                return this.fClosureNumber;
            }
            set {
                SetPropertyValue<string>("ClosureNumber", ref this.fClosureNumber, value);
            }
        }
        
        /// <summary>
        /// Links the header to the DeviceFiles row it came from, through the association named
        /// here.
        /// </summary>
        [Association("DeviceDayHeadersReferencesDeviceFiles")]
        public DeviceFiles DeviceFileId {
            get {
                return this.fDeviceFileId;
            }
            set {
                SetPropertyValue<DeviceFiles>("DeviceFileId", ref this.fDeviceFileId, value);
            }
        }
        
        [Size(1000)]
        public string Notes {
            get {
                return this.fNotes;
            }
            set {
                SetPropertyValue<string>("Notes", ref this.fNotes, value);
            }
        }
        
        /// <summary>
        /// The totals from here on are independent stored decimals. Nothing in this class checks
        /// that, for example, sales minus returns and voids matches a net figure, so whatever
        /// writes a header has to keep them consistent.
        /// </summary>
        public decimal TotalSalesVatExcluded {
            get {
                return this.fTotalSalesVatExcluded;
            }
            set {
                SetPropertyValue<decimal>("TotalSalesVatExcluded", ref this.fTotalSalesVatExcluded, value);
            }
        }
        
        public decimal TotalNetSalesVatIncluded {
            get {
                return this.fTotalNetSalesVatIncluded;
            }
            set {
                SetPropertyValue<decimal>("TotalNetSalesVatIncluded", ref this.fTotalNetSalesVatIncluded, value);
            }
        }
        
        public decimal TotalReturnsVatExcluded {
            get {
                return this.fTotalReturnsVatExcluded;
            }
            set {
                SetPropertyValue<decimal>("TotalReturnsVatExcluded", ref this.fTotalReturnsVatExcluded, value);
            }
        }
        
        public decimal TotalVoidsVatExcluded {
            get {
                return this.fTotalVoidsVatExcluded;
            }
            set {
                SetPropertyValue<decimal>("TotalVoidsVatExcluded", ref this.fTotalVoidsVatExcluded, value);
            }
        }
        
        public decimal TotalNetVatValue {
            get {
                return this.fTotalNetVatValue;
            }
            set {
                SetPropertyValue<decimal>("TotalNetVatValue", ref this.fTotalNetVatValue, value);
            }
        }
        
        [Association("DeviceDayHeadersReferencesStores")]
        public Stores StoreId {
            get {
                return this.fStoreId;
            }
            set {
                SetPropertyValue<Stores>("StoreId", ref this.fStoreId, value);
            }
        }
        
        /// <summary>
        /// Text of at most eight characters, whereas the device and store are held as object
        /// references.
        /// </summary>
        [Size(8)]
        public string CashRegister {
            get {
                return this.fCashRegister;
            }
            set {
                SetPropertyValue<string>("CashRegister", ref this.fCashRegister, value);
            }
        }
        
        /// <summary>
        /// Counts are ints, unlike the decimal amounts around them.
        /// </summary>
        public int CommercialDocumentCount {
            get {
                return this.fCommercialDocumentCount;
            }
            set {
                SetPropertyValue<int>("CommercialDocumentCount", ref this.fCommercialDocumentCount, value);
            }
        }
        
        /// <summary>
        /// One amount per payment method; this class does not require them to add up to any total.
        /// </summary>
        public decimal CashPayment {
            get {
                return this.fCashPayment;
            }
            set {
                SetPropertyValue<decimal>("CashPayment", ref this.fCashPayment, value);
            }
        }
        
        public decimal ElectronicPayment {
            get {
                return this.fElectronicPayment;
            }
            set {
                SetPropertyValue<decimal>("ElectronicPayment", ref this.fElectronicPayment, value);
            }
        }
        
        public decimal DiscountPayment {
            get {
                return this.fDiscountPayment;
            }
            set {
                SetPropertyValue<decimal>("DiscountPayment", ref this.fDiscountPayment, value);
            }
        }
        
        public decimal TicketPayment {
            get {
                return this.fTicketPayment;
            }
            set {
                SetPropertyValue<decimal>("TicketPayment", ref this.fTicketPayment, value);
            }
        }
        
        public int TicketCount {
            get {
                return this.fTicketCount;
            }
            set {
                SetPropertyValue<int>("TicketCount", ref this.fTicketCount, value);
            }
        }
        
        /// <summary>
        /// The grand totals are stored as separate columns beside the day totals above; no code
        /// here derives one from the other.
        /// </summary>
        public decimal SalesGrandTotal {
            get {
                return this.fSalesGrandTotal;
            }
            set {
                SetPropertyValue<decimal>("SalesGrandTotal", ref this.fSalesGrandTotal, value);
            }
        }
        
        public decimal ReturnsGrandTotal {
            get {
                return this.fReturnsGrandTotal;
            }
            set {
                SetPropertyValue<decimal>("ReturnsGrandTotal", ref this.fReturnsGrandTotal, value);
            }
        }
        
        public decimal VoidsGrandTotal {
            get {
                return this.fVoidsGrandTotal;
            }
            set {
                SetPropertyValue<decimal>("VoidsGrandTotal", ref this.fVoidsGrandTotal, value);
            }
        }
        
        /// <summary>
        /// Aggregated: the DeviceDayVats rows pointing at this header are owned by it, saved with
        /// it and deleted with it.
        /// </summary>
        [Aggregated, Association("DeviceDayVatsReferencesDeviceDayHeaders")]
        public XPCollection<DeviceDayVats> DeviceDayVatsCollection {
            get {
                return GetCollection<DeviceDayVats>("DeviceDayVatsCollection");
            }
        }
    }
}
