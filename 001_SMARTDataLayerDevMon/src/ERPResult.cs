/*
 * Defines an XPO persistent record laid out like ERPHeaderResult, but each row adds VatId and
 * VatRate. It carries the RT, Erp and AE sales, VAT, return and void figures with their check
 * states and differences, but no payment totals or document counts. The store appears only as
 * plain values, a code and an int id, with no object reference, and Day carries a named index. As
 * in the header class, nothing is computed here: callers assign each property, and the Session
 * persists changes through SetPropertyValue.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;
        
    /// <summary>
    /// Because the base is XPLiteObject, there is no optimistic-locking field, so two sessions that
    /// update the same row overwrite each other without a conflict error.
    /// </summary>
    public class ERPResult : DevExpress.Xpo.XPLiteObject {
        /// <summary>
        /// Direct writes to these fields skip the change notification; assign through the
        /// properties.
        /// </summary>
        private long fRowId;
        private string fCheckState;
        private string fStoreCode;
        private int fStoreId;
        private string fOperationId;
        private string fSerialNumber;
        private string fEthernetIP;
        private string fCurrentStatus;
        private string fClosureNumber;
        private int fVatId;
        private string fVatRate;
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
        private System.DateTime fDay;
        private string fCashRegisterCode;
        private System.DateTime fERPSaleDate;
        private string fAECheckState;
        private decimal fErpAEDiffSalesVatIncluded;
        
        /// <summary>
        /// Binds the object to its Session; XPO needs this constructor to materialise rows it
        /// loads.
        /// </summary>
        public ERPResult(Session session)
            : base(session) {
        }
        
        /// <summary>
        /// Runs only for objects created in code, not for loaded rows.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// XPO does not generate RowId, so the caller must supply it. A RowId equal to one already
        /// stored makes the insert fail on the primary key, and this table's keys are independent
        /// of ERPHeaderResult's.
        /// </summary>
        [Key()]
        public long RowId {
            get {
                return this.fRowId;
            }
            set {
                base.SetPropertyValue<long>(nameof(RowId), ref this.fRowId, value);
            }
        }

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
        /// Size(10) is half the width of StoreCode in ERPHeaderResult, so copying a 15-character
        /// code from a header row exceeds this column.
        /// </summary>
        [Size(10)]
        public string StoreCode {
            get {
                return this.fStoreCode;
            }
            set {
                base.SetPropertyValue<string>(nameof(StoreCode), ref this.fStoreCode, value);
            }
        }

        /// <summary>
        /// StoreId is a bare int here, while ERPHeaderResult holds a Stores reference. XPO neither
        /// loads nor checks a store for this column, and a new row gets 0 unless someone sets it.
        /// </summary>
        public int StoreId {
            get {
                return this.fStoreId;
            }
            set {
                base.SetPropertyValue<int>(nameof(StoreId), ref this.fStoreId, value);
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

        [Size(515)]
        public string EthernetIP {
            get {
                return this.fEthernetIP;
            }
            set {
                base.SetPropertyValue<string>(nameof(EthernetIP), ref this.fEthernetIP, value);
            }
        }

        [Size(SizeAttribute.Unlimited)]
        public string CurrentStatus {
            get {
                return this.fCurrentStatus;
            }
            set {
                base.SetPropertyValue<string>(nameof(CurrentStatus), ref this.fCurrentStatus, value);
            }
        }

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
        /// VatId and VatRate are what this row has and the header does not. VatId is a plain int
        /// with no association, so XPO does not check it against any table.
        /// </summary>
        public int VatId {
            get {
                return this.fVatId;
            }
            set {
                base.SetPropertyValue<int>(nameof(VatId), ref this.fVatId, value);
            }
        }

        /// <summary>
        /// The rate is kept as text of up to 13 characters. Comparing or summing rates therefore
        /// needs parsing, and "4" and "4.00" count as different values.
        /// </summary>
        [Size(13)]
        public string VatRate {
            get {
                return this.fVatRate;
            }
            set {
                base.SetPropertyValue<string>(nameof(VatRate), ref this.fVatRate, value);
            }
        }

        /// <summary>
        /// Same RT/Erp/AE layout as the header class, held in decimal so currency sums stay exact.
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
        /// Stored as assigned; nothing here keeps it consistent with the RT and Erp values.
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
        /// Non-nullable, so an unassigned time stays DateTime.MinValue in memory.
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
        /// Indexed makes XPO create a database index named IDX_ERPResult_ClosureDate on the Day
        /// column, which queries that filter or sort by Day can use.
        /// </summary>
        [Indexed(Name = @"IDX_ERPResult_ClosureDate")]
        public System.DateTime Day {
            get {
                return this.fDay;
            }
            set {
                base.SetPropertyValue<System.DateTime>(nameof(Day), ref this.fDay, value);
            }
        }

        /// <summary>
        /// Size(8), the same width as CashRegisterCode in ERPHeaderResult.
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
        /// Kept apart from Day; nothing in the class ties the two dates together.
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
        /// No Size attribute, so XPO's default string length of 100 applies.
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
        /// A stored value only, as in the header class; nothing derives it here.
        /// </summary>
        public decimal ErpAEDiffSalesVatIncluded {
            get {
                return this.fErpAEDiffSalesVatIncluded;
            }
            set {
                base.SetPropertyValue<decimal>(nameof(ErpAEDiffSalesVatIncluded), ref this.fErpAEDiffSalesVatIncluded, value);
            }
        }
    }

}
