/*
 * Maps a persisted header record to a database table through DevExpress XPO. It holds a device and
 * a store reference, several timestamps, notes and state text, and a set of decimal amounts and
 * integer counts. Every setter goes through SetPropertyValue, so the owning Session sees the
 * change and writes it on commit. Child AEDeviceDayVats and Issues rows hang off it through
 * aggregated associations, so they are treated as parts of the header. An instance cannot exist
 * without a Session, since the only constructor takes one.
 */
using System;
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    /// <summary>
    /// Derives from XPLiteObject, so the table gets no optimistic-lock column and no
    /// deferred-deletion column: a delete removes the row outright, and concurrent edits are not
    /// checked by a lock field.
    /// </summary>
    public class AEDeviceDayHeaders : XPLiteObject {
        private int fAEDeviceDayHeaderId;
        [Key(true)]
        public int AEDeviceDayHeaderId {
            get { return fAEDeviceDayHeaderId; }
            set { SetPropertyValue<int>(nameof(AEDeviceDayHeaderId), ref fAEDeviceDayHeaderId, value); }
        }
        private Devices fDeviceId;
        /// <summary>
        /// XPO pairs this reference with the collection on Devices that carries the same
        /// association name, and stores it as a foreign key column.
        /// </summary>
        [Association("AEDeviceDayHeadersReferencesDevices")]
        public Devices DeviceId {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value); }
        }
        /// <summary>
        /// CreateTime, ReadTime and AEReceiveTime are non-nullable, so an unset value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        private DateTime fCreateTime;
        public DateTime CreateTime {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }
        private DateTime fReadTime;
        public DateTime ReadTime {
            get { return fReadTime; }
            set { SetPropertyValue<DateTime>(nameof(ReadTime), ref fReadTime, value); }
        }
        private string fNotes;
        /// <summary>
        /// Size(1000) sets the column length in the generated schema, and the setter does not check
        /// the length itself.
        /// </summary>
        [Size(1000)]
        public string Notes {
            get { return fNotes; }
            set { SetPropertyValue<string>(nameof(Notes), ref fNotes, value); }
        }
        /// <summary>
        /// Amounts use decimal so that sums of cents stay exact: 0.10m added three times gives
        /// exactly 0.30m, which a double would not.
        /// </summary>
        private decimal fTotalNetVatValue;
        public decimal TotalNetVatValue {
            get { return fTotalNetVatValue; }
            set { SetPropertyValue<decimal>(nameof(TotalNetVatValue), ref fTotalNetVatValue, value); }
        }
        private decimal fTotalSalesVatExcluded;
        public decimal TotalSalesVatExcluded {
            get { return fTotalSalesVatExcluded; }
            set { SetPropertyValue<decimal>(nameof(TotalSalesVatExcluded), ref fTotalSalesVatExcluded, value); }
        }
        private decimal fTotalNetSalesVatIncluded;
        public decimal TotalNetSalesVatIncluded {
            get { return fTotalNetSalesVatIncluded; }
            set { SetPropertyValue<decimal>(nameof(TotalNetSalesVatIncluded), ref fTotalNetSalesVatIncluded, value); }
        }
        private decimal fTotalReturnsVatExcluded;
        public decimal TotalReturnsVatExcluded {
            get { return fTotalReturnsVatExcluded; }
            set { SetPropertyValue<decimal>(nameof(TotalReturnsVatExcluded), ref fTotalReturnsVatExcluded, value); }
        }
        private decimal fTotalVoidsVatExcluded;
        public decimal TotalVoidsVatExcluded {
            get { return fTotalVoidsVatExcluded; }
            set { SetPropertyValue<decimal>(nameof(TotalVoidsVatExcluded), ref fTotalVoidsVatExcluded, value); }
        }
        private string fOperationId;
        [Size(100)]
        public string OperationId {
            get { return fOperationId; }
            set { SetPropertyValue<string>(nameof(OperationId), ref fOperationId, value); }
        }
        private string fState;
        /// <summary>
        /// State is kept as free text of at most 50 characters, not an enumeration, so callers
        /// compare string values.
        /// </summary>
        [Size(50)]
        public string State {
            get { return fState; }
            set { SetPropertyValue<string>(nameof(State), ref fState, value); }
        }
        private DateTime fAEReceiveTime;
        public DateTime AEReceiveTime {
            get { return fAEReceiveTime; }
            set { SetPropertyValue<DateTime>(nameof(AEReceiveTime), ref fAEReceiveTime, value); }
        }
        private Stores fStoreId;
        /// <summary>
        /// Second foreign key, paired with the collection on Stores by this association name.
        /// </summary>
        [Association("AEDeviceDayHeadersReferencesStores")]
        public Stores StoreId {
            get { return fStoreId; }
            set { SetPropertyValue<Stores>(nameof(StoreId), ref fStoreId, value); }
        }
        private string fCashRegister;
        /// <summary>
        /// At most 8 characters in the generated column.
        /// </summary>
        [Size(8)]
        public string CashRegister {
            get { return fCashRegister; }
            set { SetPropertyValue<string>(nameof(CashRegister), ref fCashRegister, value); }
        }
        private int fCommercialDocumentCount;
        public int CommercialDocumentCount {
            get { return fCommercialDocumentCount; }
            set { SetPropertyValue<int>(nameof(CommercialDocumentCount), ref fCommercialDocumentCount, value); }
        }
        private decimal fCashPayment;
        public decimal CashPayment {
            get { return fCashPayment; }
            set { SetPropertyValue<decimal>(nameof(CashPayment), ref fCashPayment, value); }
        }
        private decimal fElectronicPayment;
        public decimal ElectronicPayment {
            get { return fElectronicPayment; }
            set { SetPropertyValue<decimal>(nameof(ElectronicPayment), ref fElectronicPayment, value); }
        }
        private decimal fDiscountPayment;
        public decimal DiscountPayment {
            get { return fDiscountPayment; }
            set { SetPropertyValue<decimal>(nameof(DiscountPayment), ref fDiscountPayment, value); }
        }
        private decimal fTicketPayment;
        public decimal TicketPayment {
            get { return fTicketPayment; }
            set { SetPropertyValue<decimal>(nameof(TicketPayment), ref fTicketPayment, value); }
        }
        private int fTicketCount;
        public int TicketCount {
            get { return fTicketCount; }
            set { SetPropertyValue<int>(nameof(TicketCount), ref fTicketCount, value); }
        }
        private decimal fPartialAmount;
        public decimal PartialAmount {
            get { return fPartialAmount; }
            set { SetPropertyValue<decimal>(nameof(PartialAmount), ref fPartialAmount, value); }
        }
        private decimal fNotCharged;
        public decimal NotCharged {
            get { return fNotCharged; }
            set { SetPropertyValue<decimal>(nameof(NotCharged), ref fNotCharged, value); }
        }

        /// <summary>
        /// Aggregated makes the AEDeviceDayVats children part of this header, so deleting the
        /// header deletes them too. XPO loads the collection on first access.
        /// </summary>
        [Aggregated, Association("AEDeviceDayVatsReferencesAEDeviceDayHeaders")]
        public XPCollection<AEDeviceDayVats> AEDeviceDayVatsCollection { get { return GetCollection<AEDeviceDayVats>(nameof(AEDeviceDayVatsCollection)); } }
        /// <summary>
        /// Also aggregated, so deleting a header also deletes the Issues rows linked to it.
        /// </summary>
        [Aggregated, Association("IssuesReferencesAEDeviceDayHeaders")]
        public XPCollection<Issues> IssuesCollection { get { return GetCollection<Issues>(nameof(IssuesCollection)); } }

        /// <summary>
        /// The session passed in owns the object: it tracks the changes, and the object is saved
        /// only through that session or unit of work.
        /// </summary>
        public AEDeviceDayHeaders(Session session) : base(session) { }
        /// <summary>
        /// Adds nothing to the base. XPO calls AfterConstruction only for newly created objects,
        /// not loaded ones, so defaults for new rows would belong here.
        /// </summary>
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
