/*
 * Maps one row of per-rate sales totals for a single fiscal closure of a store's cash register.
 * This row holds no object reference. The closure is identified only by its date, store code,
 * register and closure-number strings. The unique index on those values, plus rate and exemption
 * code, allows one row per rate and exemption per closure. The nullable totals can record a
 * missing figure separately from zero, while the remaining amounts default to 0.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using DevExpress.Data.Filtering;
    public  class ERPDayVats : XPLiteObject {
        int fErpDayVatId;
        /// <summary>
        /// Generated by the database on the first commit; the business identity of a row is the
        /// unique index below, not this value.
        /// </summary>
        [Key(true)]
        public int ErpDayVatId {
            get { return fErpDayVatId; }
            set { SetPropertyValue<int>(nameof(ErpDayVatId), ref fErpDayVatId, value); }
        }
        DateTime fClosureDate;
        /// <summary>
        /// XPO builds this index on ClosureDate first, then on the listed columns. Example: two
        /// rows for closure 15 of register R1 in one store on one date, both at rate 22 with
        /// exemption code A1, collide, so the second commit fails. Code A2 at the same rate would
        /// be a separate row.
        /// </summary>
        [Indexed("StoreCode;CashRegister;ClosureNumber;VatRate;VatExemptionCode", Unique = true, Name = "IDX_ErpDayVats_Unique")]
        public DateTime ClosureDate {
            get { return fClosureDate; }
            set { SetPropertyValue<DateTime>(nameof(ClosureDate), ref fClosureDate, value); }
        }
        string fClosureNumber;
        [Size(50)]
        public string ClosureNumber {
            get { return fClosureNumber; }
            set { SetPropertyValue<string>(nameof(ClosureNumber), ref fClosureNumber, value); }
        }
        string fStoreCode;
        [Size(50)]
        public string StoreCode {
            get { return fStoreCode; }
            set { SetPropertyValue<string>(nameof(StoreCode), ref fStoreCode, value); }
        }
        string fCashRegister;
        /// <summary>
        /// Register codes are limited to 8 characters, the same size as the register column on the
        /// header rows.
        /// </summary>
        [Size(8)]
        public string CashRegister {
            get { return fCashRegister; }
            set { SetPropertyValue<string>(nameof(CashRegister), ref fCashRegister, value); }
        }
        decimal fVatRate;
        /// <summary>
        /// Part of the unique key and not nullable, so every row carries a rate. An unset rate is
        /// stored as 0 and counts as its own key value.
        /// </summary>
        public decimal VatRate {
            get { return fVatRate; }
            set { SetPropertyValue<decimal>(nameof(VatRate), ref fVatRate, value); }
        }
        decimal? fNetVatValue;
        /// <summary>
        /// Nullable totals let a row show that a figure was not reported, and C# lifted arithmetic
        /// carries null through: 10.00m + null gives null, not 10.00.
        /// </summary>
        public decimal? NetVatValue {
            get { return fNetVatValue; }
            set { SetPropertyValue<decimal?>(nameof(NetVatValue), ref fNetVatValue, value); }
        }
        decimal? fSalesValueVatExcluded;
        public decimal? SalesValueVatExcluded {
            get { return fSalesValueVatExcluded; }
            set { SetPropertyValue<decimal?>(nameof(SalesValueVatExcluded), ref fSalesValueVatExcluded, value); }
        }
        decimal? fNetSalesValueVatIncluded;
        public decimal? NetSalesValueVatIncluded {
            get { return fNetSalesValueVatIncluded; }
            set { SetPropertyValue<decimal?>(nameof(NetSalesValueVatIncluded), ref fNetSalesValueVatIncluded, value); }
        }
        decimal? fReturnsValueVatExcluded;
        public decimal? ReturnsValueVatExcluded {
            get { return fReturnsValueVatExcluded; }
            set { SetPropertyValue<decimal?>(nameof(ReturnsValueVatExcluded), ref fReturnsValueVatExcluded, value); }
        }
        decimal? fVoidsValueVatExcluded;
        public decimal? VoidsValueVatExcluded {
            get { return fVoidsValueVatExcluded; }
            set { SetPropertyValue<decimal?>(nameof(VoidsValueVatExcluded), ref fVoidsValueVatExcluded, value); }
        }
        DateTime fCreateTime;
        /// <summary>
        /// A non-nullable DateTime, so a row whose time is never set holds DateTime.MinValue in
        /// memory.
        /// </summary>
        public DateTime CreateTime {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }
        DateTime fSaleDate;
        public DateTime SaleDate {
            get { return fSaleDate; }
            set { SetPropertyValue<DateTime>(nameof(SaleDate), ref fSaleDate, value); }
        }
        string fVatExemptionCode;
        [Size(2)]
        public string VatExemptionCode {
            get { return fVatExemptionCode; }
            set { SetPropertyValue<string>(nameof(VatExemptionCode), ref fVatExemptionCode, value); }
        }
        string fNormativeRef;
        public string NormativeRef {
            get { return fNormativeRef; }
            set { SetPropertyValue<string>(nameof(NormativeRef), ref fNormativeRef, value); }
        }
        decimal fPartialAmount;
        /// <summary>
        /// Unlike the totals above, these amounts are plain decimals, so an unset amount reads and
        /// saves as 0 and cannot mark a figure as missing.
        /// </summary>
        public decimal PartialAmount {
            get { return fPartialAmount; }
            set { SetPropertyValue<decimal>(nameof(PartialAmount), ref fPartialAmount, value); }
        }
        decimal fPendingGoods;
        public decimal PendingGoods {
            get { return fPendingGoods; }
            set { SetPropertyValue<decimal>(nameof(PendingGoods), ref fPendingGoods, value); }
        }
        decimal fNotChargedServices;
        public decimal NotChargedServices {
            get { return fNotChargedServices; }
            set { SetPropertyValue<decimal>(nameof(NotChargedServices), ref fNotChargedServices, value); }
        }
        decimal fNotChargedInvoices;
        public decimal NotChargedInvoices {
            get { return fNotChargedInvoices; }
            set { SetPropertyValue<decimal>(nameof(NotChargedInvoices), ref fNotChargedInvoices, value); }
        }
        decimal fTotalRTInvoices;
        public decimal TotalRTInvoices {
            get { return fTotalRTInvoices; }
            set { SetPropertyValue<decimal>(nameof(TotalRTInvoices), ref fTotalRTInvoices, value); }
        }
        decimal fNotChargedDCRaSSN;
        public decimal NotChargedDCRaSSN {
            get { return fNotChargedDCRaSSN; }
            set { SetPropertyValue<decimal>(nameof(NotChargedDCRaSSN), ref fNotChargedDCRaSSN, value); }
        }
        decimal fNotChargedFreeItem;
        public decimal NotChargedFreeItem {
            get { return fNotChargedFreeItem; }
            set { SetPropertyValue<decimal>(nameof(NotChargedFreeItem), ref fNotChargedFreeItem, value); }
        }
        int fActivityCode;
        public int ActivityCode {
            get { return fActivityCode; }
            set { SetPropertyValue<int>(nameof(ActivityCode), ref fActivityCode, value); }
        }
        public ERPDayVats(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }

}
