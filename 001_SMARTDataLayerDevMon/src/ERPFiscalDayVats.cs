/*
 * Maps one per-rate VAT row that belongs to a fiscal closure header. It has the same set of
 * figures as the per-rate rows keyed by store code, but reaches its closure through the header
 * reference. Setting ErpFiscalDayHeaderId attaches the row to that header's
 * ERPFiscalDayVatsCollection, and clearing it detaches the row. Because the header side is
 * aggregated, deleting the header removes these rows. The rate and the five totals are nullable,
 * so a row can record a missing figure separately from zero.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using DevExpress.Data.Filtering;
    public  class ERPFiscalDayVats : XPLiteObject {
        int fErpFiscalDayVatId;
        /// <summary>
        /// Generated by the database when the row is first committed.
        /// </summary>
        [Key(true)]
        public int ErpFiscalDayVatId {
            get { return fErpFiscalDayVatId; }
            set { SetPropertyValue<int>(nameof(ErpFiscalDayVatId), ref fErpFiscalDayVatId, value); }
        }
        decimal? fVatRate;
        /// <summary>
        /// Nullable, unlike the rate on ERPDayVats, and no unique index covers it, so one header
        /// can hold several rows with the same rate or with no rate at all.
        /// </summary>
        public decimal? VatRate {
            get { return fVatRate; }
            set { SetPropertyValue<decimal?>(nameof(VatRate), ref fVatRate, value); }
        }
        decimal? fNetVatValue;
        /// <summary>
        /// decimal? arithmetic lifts over null: 12.50m + null yields null, so a sum across rows
        /// becomes null if any row lacks this figure.
        /// </summary>
        public decimal? NetVatValue {
            get { return fNetVatValue; }
            set { SetPropertyValue<decimal?>(nameof(NetVatValue), ref fNetVatValue, value); }
        }
        decimal? fSalesVatExcluded;
        public decimal? SalesVatExcluded {
            get { return fSalesVatExcluded; }
            set { SetPropertyValue<decimal?>(nameof(SalesVatExcluded), ref fSalesVatExcluded, value); }
        }
        decimal? fNetSalesVatIncluded;
        public decimal? NetSalesVatIncluded {
            get { return fNetSalesVatIncluded; }
            set { SetPropertyValue<decimal?>(nameof(NetSalesVatIncluded), ref fNetSalesVatIncluded, value); }
        }
        decimal? fReturnsVatExcluded;
        public decimal? ReturnsVatExcluded {
            get { return fReturnsVatExcluded; }
            set { SetPropertyValue<decimal?>(nameof(ReturnsVatExcluded), ref fReturnsVatExcluded, value); }
        }
        decimal? fVoidsVatExcluded;
        public decimal? VoidsVatExcluded {
            get { return fVoidsVatExcluded; }
            set { SetPropertyValue<decimal?>(nameof(VoidsVatExcluded), ref fVoidsVatExcluded, value); }
        }
        string fVatExemptionCode;
        /// <summary>
        /// At most two characters, the same size as on ERPDayVats, so values copied between the two
        /// fit.
        /// </summary>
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
        /// From here on the amounts are plain decimals and read as 0 until set, so they cannot tell
        /// a missing figure from zero.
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
        ERPFiscalDayHeaders fErpFiscalDayHeaderId;
        /// <summary>
        /// The many side of the header association: the column stores the header's key. Assigning a
        /// header that is not yet committed is allowed, because XPO saves the header before this
        /// row in the same commit.
        /// </summary>
        [Association("ERPFiscalDayVatsReferencesERPFiscalDayHeaders")]
        public ERPFiscalDayHeaders ErpFiscalDayHeaderId {
            get { return fErpFiscalDayHeaderId; }
            set { SetPropertyValue<ERPFiscalDayHeaders>(nameof(ErpFiscalDayHeaderId), ref fErpFiscalDayHeaderId, value); }
        }
        public ERPFiscalDayVats(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }

}
