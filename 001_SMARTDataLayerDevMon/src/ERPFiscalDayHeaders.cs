/*
 * Maps the header of one fiscal closure of a store's cash register, holding its totals, payment
 * amounts and counts. Through an aggregated one-to-many association it owns that closure's
 * per-rate VAT rows. A child row joins the header when its ErpFiscalDayHeaderId reference is set
 * or when it is added to the collection, and XPO keeps both sides in step. The unique index
 * rejects a second header for the same closure when the session commits.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using DevExpress.Data.Filtering;
    using System;
    public class ERPFiscalDayHeaders : XPLiteObject {
        int fErpFiscalDayHeaderId;
        /// <summary>
        /// Database-generated on the first commit; once the header is saved, its child VAT rows
        /// store this value as their foreign key.
        /// </summary>
        [Key(true)]
        public int ErpFiscalDayHeaderId {
            get { return fErpFiscalDayHeaderId; }
            set { SetPropertyValue<int>(nameof(ErpFiscalDayHeaderId), ref fErpFiscalDayHeaderId, value); }
        }
        Devices fDeviceId;
        /// <summary>
        /// A Devices reference saved as its key column. It is not part of the unique index, so two
        /// devices cannot each hold a header for the same store, register, closure number and date.
        /// </summary>
        [Association("ERPFiscalDayHeadersReferencesDevices")]
        public Devices DeviceId {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value); }
        }
        string fClosureNumber;
        [Size(50)]
        public string ClosureNumber {
            get { return fClosureNumber; }
            set { SetPropertyValue<string>(nameof(ClosureNumber), ref fClosureNumber, value); }
        }
        string fNotes;
        [Size(1000)]
        public string Notes {
            get { return fNotes; }
            set { SetPropertyValue<string>(nameof(Notes), ref fNotes, value); }
        }
        /// <summary>
        /// Header totals are plain decimals, unlike the nullable per-rate fields on
        /// ERPFiscalDayVats. A header therefore always holds a number, 0 when never set, and
        /// nothing in this class sums the children into these totals.
        /// </summary>
        decimal fTotalNetVatValue;
        public decimal TotalNetVatValue {
            get { return fTotalNetVatValue; }
            set { SetPropertyValue<decimal>(nameof(TotalNetVatValue), ref fTotalNetVatValue, value); }
        }
        decimal fTotalSalesVatExcluded;
        public decimal TotalSalesVatExcluded {
            get { return fTotalSalesVatExcluded; }
            set { SetPropertyValue<decimal>(nameof(TotalSalesVatExcluded), ref fTotalSalesVatExcluded, value); }
        }
        decimal fTotalNetSalesVatIncluded;
        public decimal TotalNetSalesVatIncluded {
            get { return fTotalNetSalesVatIncluded; }
            set { SetPropertyValue<decimal>(nameof(TotalNetSalesVatIncluded), ref fTotalNetSalesVatIncluded, value); }
        }
        decimal fTotalReturnsVatExcluded;
        public decimal TotalReturnsVatExcluded {
            get { return fTotalReturnsVatExcluded; }
            set { SetPropertyValue<decimal>(nameof(TotalReturnsVatExcluded), ref fTotalReturnsVatExcluded, value); }
        }
        decimal fTotalVoidsVatExcluded;
        public decimal TotalVoidsVatExcluded {
            get { return fTotalVoidsVatExcluded; }
            set { SetPropertyValue<decimal>(nameof(TotalVoidsVatExcluded), ref fTotalVoidsVatExcluded, value); }
        }
        Stores fStoreId;
        /// <summary>
        /// StoreId is the first listed column of the unique index. Changing the store on a saved
        /// header therefore changes its key and can collide with another header.
        /// </summary>
        [Association("ERPFiscalDayHeadersReferencesStores")]
        public Stores StoreId {
            get { return fStoreId; }
            set { SetPropertyValue<Stores>(nameof(StoreId), ref fStoreId, value); }
        }
        string fCashRegister;
        [Size(8)]
        public string CashRegister {
            get { return fCashRegister; }
            set { SetPropertyValue<string>(nameof(CashRegister), ref fCashRegister, value); }
        }
        int fCommercialDocumentCount;
        public int CommercialDocumentCount {
            get { return fCommercialDocumentCount; }
            set { SetPropertyValue<int>(nameof(CommercialDocumentCount), ref fCommercialDocumentCount, value); }
        }
        decimal fCashPayment;
        public decimal CashPayment {
            get { return fCashPayment; }
            set { SetPropertyValue<decimal>(nameof(CashPayment), ref fCashPayment, value); }
        }
        decimal fElectronicPayment;
        public decimal ElectronicPayment {
            get { return fElectronicPayment; }
            set { SetPropertyValue<decimal>(nameof(ElectronicPayment), ref fElectronicPayment, value); }
        }
        decimal fDiscountPayment;
        public decimal DiscountPayment {
            get { return fDiscountPayment; }
            set { SetPropertyValue<decimal>(nameof(DiscountPayment), ref fDiscountPayment, value); }
        }
        decimal fTicketPayment;
        public decimal TicketPayment {
            get { return fTicketPayment; }
            set { SetPropertyValue<decimal>(nameof(TicketPayment), ref fTicketPayment, value); }
        }
        int fTicketCount;
        public int TicketCount {
            get { return fTicketCount; }
            set { SetPropertyValue<int>(nameof(TicketCount), ref fTicketCount, value); }
        }
        DateTime fCreateTime;
        public DateTime CreateTime {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }
        /// <summary>
        /// The index makes store, register, closure number and date unique together, so a
        /// repeated closure is rejected when saved.
        /// </summary>
        DateTime fClosureDate;
        [Indexed("StoreId;CashRegister;ClosureNumber", Unique = true, Name = "IDX_ErpDeviceDayHeaders_Unique")]
        public DateTime ClosureDate {
            get { return fClosureDate; }
            set { SetPropertyValue<DateTime>(nameof(ClosureDate), ref fClosureDate, value); }
        }
        /// <summary>
        /// Aggregated makes the child VAT rows part of this header, so deleting the header deletes
        /// them too. The collection is loaded from the database the first time it is read.
        /// </summary>
        [Association("ERPFiscalDayVatsReferencesERPFiscalDayHeaders"), Aggregated]
        public XPCollection<ERPFiscalDayVats> ERPFiscalDayVatsCollection { get { return GetCollection<ERPFiscalDayVats>(nameof(ERPFiscalDayVatsCollection)); } }

        /// <summary>
        /// XPO needs this Session constructor to create and load objects; a new header belongs to
        /// the session it is built with and is saved by that session's commit.
        /// </summary>
        public ERPFiscalDayHeaders(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }

    }

}
