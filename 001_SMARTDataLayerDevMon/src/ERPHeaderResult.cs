/*
 * Defines an XPO persistent record that holds three parallel sets of figures, prefixed RT, Erp and
 * AE, for a store, a cash register and a day. The figures cover sales, VAT, returns, voids and
 * payments, plus document counts, check-state strings and difference values. The class performs no
 * calculation: every property is a plain stored value that code elsewhere assigns. Each setter
 * goes through XPO's SetPropertyValue, so the owning Session sees the change and writes it on
 * commit. A row is identified by a caller-supplied long RowId and links to a Stores object through
 * a named association.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;
        
    /// <summary>
    /// Derives from XPLiteObject, so XPO maps it without the optimistic-locking and
    /// deferred-deletion service columns that XPObject adds: a delete removes the row, and no lock
    /// field detects a concurrent update.
    /// </summary>
    public class ERPHeaderResult : DevExpress.Xpo.XPLiteObject {
        /// <summary>
        /// The backing fields start at CLR defaults: 0 for numbers, null for strings and
        /// DateTime.MinValue for dates. Writing a field directly skips SetPropertyValue, so no
        /// change notification is raised and the object is not marked as modified; go through the
        /// properties.
        /// </summary>
        private long fRowId;
        private string fCheckState;
        private System.DateTime fDay;
        private string fStoreCode;
        private Stores fStoreId;
        private string fOperationId;
        private string fSerialNumber;
        private string fEthernetIP;
        private string fCashRegisterCode;
        private string fCurrentStatus;
        private string fClosureNumber;
        private decimal fRTNetVatValue;
        private decimal fErpNetVatValue;
        private decimal fRTSalesVatExcluded;
        private decimal fErpSalesVatExcluded;
        private decimal fRTNetSalesVatIncluded;
        private decimal fErpNetSalesVatIncluded;
        private decimal fRTReturnsVatExcluded;
        private decimal fErpReturnsVatExcluded;
        private decimal fRTVoidsVatExcluded;
        private decimal fErpVoidsVatExcluded;
        private decimal fDiffSalesVatIncluded;
        private decimal fAESalesVatExcluded;
        private decimal fAENetSalesVatIncluded;
        private decimal fAENetVatValue;
        private decimal fAEReturnsVatExcluded;
        private decimal fAEVoidsVatExcluded;
        private System.DateTime fLastCompileTime;
        private System.DateTime fERPSaleDate;
        private string fAECheckState;
        private decimal fErpAEDiffSalesVatIncluded;
        private decimal fRTCashPayment;
        private decimal fErpCashPayment;
        private decimal fRTElectronicPayment;
        private decimal fErpElectronicPayment;
        private decimal fRTDiscountPayment;
        private decimal fErpDiscountPayment;
        private decimal fRTTicketPayment;
        private decimal fErpTicketPayment;
        private decimal fAECashPayment;
        private decimal fAEElectronicPayment;
        private decimal fAEDiscountPayment;
        private decimal fAETicketPayment;
        private int fRTCommercialDocumentCount;
        private int fERPCommercialDocumentCount;
        private int fAECommercialDocumentCount;
        
        /// <summary>
        /// Each instance belongs to the Session passed here, and XPO loads and saves it through
        /// that session. XPO also needs a constructor of this shape to materialise rows it reads.
        /// </summary>
        public ERPHeaderResult(Session session)
            : base(session) {
        }
        
        /// <summary>
        /// XPO calls this only for objects created in code, not for rows loaded from the database,
        /// so a default set here would not overwrite stored values. At present it only runs the
        /// base logic.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// Plain Key() without auto-generation means XPO does not assign RowId. A new object keeps
        /// 0 unless the caller sets a unique value before commit, and two new objects both left at
        /// 0 collide on the primary key.
        /// </summary>
        [Key()]
        public long RowId {
            get {
                return this.fRowId;
            }
            set {
                // SetPropertyValue compares the new value with the field and assigns it. It raises
                // the change notification only when the two differ, so setting the same RowId
                // again does not mark the object modified; every setter below follows this
                // pattern.
                base.SetPropertyValue<long>(nameof(RowId), ref this.fRowId, value);
            }
        }

        /// <summary>
        /// Size(24) sets the column length XPO uses when it creates the schema. The setter itself
        /// accepts a string of any length, so a longer value is limited by the database, not here.
        /// </summary>
        [Size(24)]
        public string CheckState {
            get {
                return this.fCheckState;
            }
            set {
                base.SetPropertyValue<string>(nameof(CheckState), ref this.fCheckState, value);
            }
        }

        /// <summary>
        /// Day has no index in this class, unlike the Day column of ERPResult, which carries a
        /// named index.
        /// </summary>
        public System.DateTime Day {
            get {
                return this.fDay;
            }
            set {
                base.SetPropertyValue<System.DateTime>(nameof(Day), ref this.fDay, value);
            }
        }

        /// <summary>
        /// StoreCode is Size(20) here but Size(10) in ERPResult, so a code that fits this column
        /// can be too long for that one.
        /// </summary>
        [Size(20)]
        public string StoreCode {
            get {
                return this.fStoreCode;
            }
            set {
                base.SetPropertyValue<string>(nameof(StoreCode), ref this.fStoreCode, value);
            }
        }
        /// <summary>
        /// XPO pairs this reference with the collection that bears the same association name on
        /// Stores. The column stores the key of the referenced Stores row, and a null reference is
        /// saved as NULL.
        /// </summary>
        [Association("ERPHeaderResultReferencesStores")]
        public Stores StoreId {
            get {
                return this.fStoreId;
            }
            set {
                base.SetPropertyValue<Stores>(nameof(StoreId), ref this.fStoreId, value);
            }
        }

        [Size(100)]
        public string OperationId {
            get {
                return this.fOperationId;
            }
            set {
                base.SetPropertyValue<string>(nameof(OperationId), ref this.fOperationId, value);
            }
        }

        [Size(50)]
        public string SerialNumber {
            get {
                return this.fSerialNumber;
            }
            set {
                base.SetPropertyValue<string>(nameof(SerialNumber), ref this.fSerialNumber, value);
            }
        }

        /// <summary>
        /// Size(515) only sets the column width; the property is an unchecked string, and nothing
        /// here validates its format.
        /// </summary>
        [Size(515)]
        public string EthernetIP {
            get {
                return this.fEthernetIP;
            }
            set {
                base.SetPropertyValue<string>(nameof(EthernetIP), ref this.fEthernetIP, value);
            }
        }

        /// <summary>
        /// Size(8) matches CashRegisterCode in ERPResult, so values copied between the two tables
        /// fit.
        /// </summary>
        [Size(8)]
        public string CashRegisterCode {
            get {
                return this.fCashRegisterCode;
            }
            set {
                base.SetPropertyValue<string>(nameof(CashRegisterCode), ref this.fCashRegisterCode, value);
            }
        }

        /// <summary>
        /// SizeAttribute.Unlimited maps to the database's unbounded text type, so CurrentStatus has
        /// no length cap, unlike the sized strings around it.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string CurrentStatus {
            get {
                return this.fCurrentStatus;
            }
            set {
                base.SetPropertyValue<string>(nameof(CurrentStatus), ref this.fCurrentStatus, value);
            }
        }

        /// <summary>
        /// ClosureNumber is text, not a number, so sorting or comparing it orders by characters:
        /// "10" comes before "9".
        /// </summary>
        [Size(50)]
        public string ClosureNumber {
            get {
                return this.fClosureNumber;
            }
            set {
                base.SetPropertyValue<string>(nameof(ClosureNumber), ref this.fClosureNumber, value);
            }
        }

        /// <summary>
        /// The amounts come in groups that share a suffix, such as RTNetVatValue, ErpNetVatValue
        /// and AENetVatValue, and each is stored independently. Using decimal keeps currency sums
        /// exact in base ten, without the rounding error a double would add.
        /// </summary>
        public decimal RTNetVatValue {
            get {
                return this.fRTNetVatValue;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTNetVatValue), ref this.fRTNetVatValue, value);
            }
        }

        public decimal ErpNetVatValue {
            get {
                return this.fErpNetVatValue;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpNetVatValue), ref this.fErpNetVatValue, value);
            }
        }

        public decimal RTSalesVatExcluded {
            get {
                return this.fRTSalesVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTSalesVatExcluded), ref this.fRTSalesVatExcluded, value);
            }
        }

        public decimal ErpSalesVatExcluded {
            get {
                return this.fErpSalesVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpSalesVatExcluded), ref this.fErpSalesVatExcluded, value);
            }
        }

        public decimal RTNetSalesVatIncluded {
            get {
                return this.fRTNetSalesVatIncluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTNetSalesVatIncluded), ref this.fRTNetSalesVatIncluded, value);
            }
        }

        public decimal ErpNetSalesVatIncluded {
            get {
                return this.fErpNetSalesVatIncluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpNetSalesVatIncluded), ref this.fErpNetSalesVatIncluded, value);
            }
        }

        public decimal RTReturnsVatExcluded {
            get {
                return this.fRTReturnsVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTReturnsVatExcluded), ref this.fRTReturnsVatExcluded, value);
            }
        }

        public decimal ErpReturnsVatExcluded {
            get {
                return this.fErpReturnsVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpReturnsVatExcluded), ref this.fErpReturnsVatExcluded, value);
            }
        }

        public decimal RTVoidsVatExcluded {
            get {
                return this.fRTVoidsVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTVoidsVatExcluded), ref this.fRTVoidsVatExcluded, value);
            }
        }

        public decimal ErpVoidsVatExcluded {
            get {
                return this.fErpVoidsVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpVoidsVatExcluded), ref this.fErpVoidsVatExcluded, value);
            }
        }

        /// <summary>
        /// Stored as assigned. No getter here computes it from RTNetSalesVatIncluded and
        /// ErpNetSalesVatIncluded, so the code that fills the row must keep it in step with them.
        /// </summary>
        public decimal DiffSalesVatIncluded {
            get {
                return this.fDiffSalesVatIncluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(DiffSalesVatIncluded), ref this.fDiffSalesVatIncluded, value);
            }
        }

        public decimal AESalesVatExcluded {
            get {
                return this.fAESalesVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AESalesVatExcluded), ref this.fAESalesVatExcluded, value);
            }
        }

        public decimal AENetSalesVatIncluded {
            get {
                return this.fAENetSalesVatIncluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AENetSalesVatIncluded), ref this.fAENetSalesVatIncluded, value);
            }
        }

        public decimal AENetVatValue {
            get {
                return this.fAENetVatValue;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AENetVatValue), ref this.fAENetVatValue, value);
            }
        }

        public decimal AEReturnsVatExcluded {
            get {
                return this.fAEReturnsVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AEReturnsVatExcluded), ref this.fAEReturnsVatExcluded, value);
            }
        }

        public decimal AEVoidsVatExcluded {
            get {
                return this.fAEVoidsVatExcluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AEVoidsVatExcluded), ref this.fAEVoidsVatExcluded, value);
            }
        }

        /// <summary>
        /// There is no nullable form, so an unset time is held in memory as DateTime.MinValue.
        /// </summary>
        public System.DateTime LastCompileTime {
            get {
                return this.fLastCompileTime;
            }
            set {
                base.SetPropertyValue<System.DateTime>(nameof(LastCompileTime), ref this.fLastCompileTime, value);
            }
        }

        /// <summary>
        /// ERPSaleDate is kept separately from Day, so the two dates of one row can differ; nothing
        /// in this class ties them together.
        /// </summary>
        public System.DateTime ERPSaleDate {
            get {
                return this.fERPSaleDate;
            }
            set {
                base.SetPropertyValue<System.DateTime>(nameof(ERPSaleDate), ref this.fERPSaleDate, value);
            }
        }

        /// <summary>
        /// With no Size attribute, XPO uses its default string length of 100 characters, unlike
        /// CheckState's 24.
        /// </summary>
        public string AECheckState {
            get {
                return this.fAECheckState;
            }
            set {
                base.SetPropertyValue<string>(nameof(AECheckState), ref this.fAECheckState, value);
            }
        }

        /// <summary>
        /// Like DiffSalesVatIncluded, this is a stored value only; nothing here derives it from the
        /// Erp or AE figures.
        /// </summary>
        public decimal ErpAEDiffSalesVatIncluded {
            get {
                return this.fErpAEDiffSalesVatIncluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpAEDiffSalesVatIncluded), ref this.fErpAEDiffSalesVatIncluded, value);
            }
        }

        /// <summary>
        /// The payment block repeats the same grouping for each kind (cash, electronic, discount,
        /// ticket), with one RT, one Erp and one AE value per kind.
        /// </summary>
        public decimal RTCashPayment {
            get {
                return this.fRTCashPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTCashPayment), ref this.fRTCashPayment, value);
            }
        }

        public decimal ErpCashPayment {
            get {
                return this.fErpCashPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpCashPayment), ref this.fErpCashPayment, value);
            }
        }

        public decimal RTElectronicPayment {
            get {
                return this.fRTElectronicPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTElectronicPayment), ref this.fRTElectronicPayment, value);
            }
        }

        public decimal ErpElectronicPayment {
            get {
                return this.fErpElectronicPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpElectronicPayment), ref this.fErpElectronicPayment, value);
            }
        }

        public decimal RTDiscountPayment {
            get {
                return this.fRTDiscountPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTDiscountPayment), ref this.fRTDiscountPayment, value);
            }
        }

        public decimal ErpDiscountPayment {
            get {
                return this.fErpDiscountPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpDiscountPayment), ref this.fErpDiscountPayment, value);
            }
        }

        public decimal RTTicketPayment {
            get {
                return this.fRTTicketPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(RTTicketPayment), ref this.fRTTicketPayment, value);
            }
        }

        public decimal ErpTicketPayment {
            get {
                return this.fErpTicketPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpTicketPayment), ref this.fErpTicketPayment, value);
            }
        }

        public decimal AECashPayment {
            get {
                return this.fAECashPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AECashPayment), ref this.fAECashPayment, value);
            }
        }

        public decimal AEElectronicPayment {
            get {
                return this.fAEElectronicPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AEElectronicPayment), ref this.fAEElectronicPayment, value);
            }
        }

        public decimal AEDiscountPayment {
            get {
                return this.fAEDiscountPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AEDiscountPayment), ref this.fAEDiscountPayment, value);
            }
        }

        public decimal AETicketPayment {
            get {
                return this.fAETicketPayment;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(AETicketPayment), ref this.fAETicketPayment, value);
            }
        }

        /// <summary>
        /// The counts are int, so a new row starts at 0, which cannot be told apart from a real
        /// count of zero.
        /// </summary>
        public int RTCommercialDocumentCount {
            get {
                return this.fRTCommercialDocumentCount;
            }
            set {
                base.SetPropertyValue<int>(nameof(RTCommercialDocumentCount), ref this.fRTCommercialDocumentCount, value);
            }
        }

        public int ERPCommercialDocumentCount {
            get {
                return this.fERPCommercialDocumentCount;
            }
            set {
                base.SetPropertyValue<int>(nameof(ERPCommercialDocumentCount), ref this.fERPCommercialDocumentCount, value);
            }
        }

        /// <summary>
        /// XPO maps every public read-write property, so a property added after this one becomes
        /// persistent unless it is marked NonPersistent.
        /// </summary>
        public int AECommercialDocumentCount {
            get {
                return this.fAECommercialDocumentCount;
            }
            set {
                base.SetPropertyValue<int>(nameof(AECommercialDocumentCount), ref this.fAECommercialDocumentCount, value);
            }
        }
    }

}
