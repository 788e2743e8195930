/*
 * Persistent per-rate VAT line belonging to one DeviceDayHeaders row. It holds the rate, an
 * exemption nature code, the VAT value, sales, returns and voids amounts, a validity period, and
 * several not-charged and partial amounts. It is the child side of an aggregated association, so
 * its header owns it. The VAT is kept only as an integer VatId plus a copied rate, not as a Vats
 * reference, so later edits to a Vats record do not change stored rows.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;

    /// <summary>
    /// No member computes anything; each setter stores its value through SetPropertyValue so the
    /// session tracks it for saving.
    /// </summary>
    public class DeviceDayVats : XPLiteObject {
        
        private int fDeviceDayVatId;
        
        private string fExemptionNature;
        
        private decimal fVatRate;
        
        private decimal fNetVatValue;
        
        private decimal fSalesVatExcluded;
        
        private decimal fNetSalesVatIncluded;
        
        private decimal fReturnsVatExcluded;
        
        private decimal fVoidsVatExcluded;
        
        private string fType;
        
        private System.DateTime fActivePeriodFrom;
        
        private System.DateTime fActivePeriodTo;
        
        private string fNotes;
        
        private int fVatId;
        
        private DeviceDayHeaders fDeviceDayHeaderId;
        
        private string fNormativeRef;
        
        private decimal fPartialAmount;
        
        private decimal fPendingGoods;
        
        private decimal fNotChargedServices;
        
        private decimal fNotChargedInvoices;
        
        private decimal fTotalRTInvoices;
        
        private decimal fNotChargedDCRaSSN;
        
        private decimal fNotChargedFreeItem;
        
        private int fActivityCode;
        
        public DeviceDayVats(DevExpress.Xpo.Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [Key(true)]
        public int DeviceDayVatId {
            get {
                return this.fDeviceDayVatId;
            }
            set {
                SetPropertyValue<int>("DeviceDayVatId", ref this.fDeviceDayVatId, value);
            }
        }
        
        /// <summary>
        /// Holds at most two characters, stored exactly as given.
        /// </summary>
        [Size(2)]
        public string ExemptionNature {
            get {
                return this.fExemptionNature;
            }
            set {
                SetPropertyValue<string>("ExemptionNature", ref this.fExemptionNature, value);
            }
        }
        
        /// <summary>
        /// A decimal copied onto the row; nothing here checks it against VatId, so the two are only
        /// consistent if the writer sets them together.
        /// </summary>
        public decimal VatRate {
            get {
                return this.fVatRate;
            }
            set {
                SetPropertyValue<decimal>("VatRate", ref this.fVatRate, value);
            }
        }
        
        public decimal NetVatValue {
            get {
                return this.fNetVatValue;
            }
            set {
                SetPropertyValue<decimal>("NetVatValue", ref this.fNetVatValue, value);
            }
        }
        
        /// <summary>
        /// The amount columns are stored independently; for instance, NetSalesVatIncluded is not
        /// derived here from SalesVatExcluded and VatRate.
        /// </summary>
        public decimal SalesVatExcluded {
            get {
                return this.fSalesVatExcluded;
            }
            set {
                SetPropertyValue<decimal>("SalesVatExcluded", ref this.fSalesVatExcluded, value);
            }
        }
        
        public decimal NetSalesVatIncluded {
            get {
                return this.fNetSalesVatIncluded;
            }
            set {
                SetPropertyValue<decimal>("NetSalesVatIncluded", ref this.fNetSalesVatIncluded, value);
            }
        }
        
        public decimal ReturnsVatExcluded {
            get {
                return this.fReturnsVatExcluded;
            }
            set {
                SetPropertyValue<decimal>("ReturnsVatExcluded", ref this.fReturnsVatExcluded, value);
            }
        }
        
        public decimal VoidsVatExcluded {
            get {
                return this.fVoidsVatExcluded;
            }
            set {
                SetPropertyValue<decimal>("VoidsVatExcluded", ref this.fVoidsVatExcluded, value);
            }
        }
        
        /// <summary>
        /// A three-character code; this file defines no allowed values for it.
        /// </summary>
        [Size(3)]
        public string Type {
            get {
                return this.fType;
            }
            set {
                SetPropertyValue<string>("Type", ref this.fType, value);
            }
        }
        
        /// <summary>
        /// ActivePeriodFrom and ActivePeriodTo are non-nullable DateTime values, so an unset bound
        /// holds DateTime.MinValue in memory, and nothing here enforces that From precedes To.
        /// </summary>
        public System.DateTime ActivePeriodFrom {
            get {
                return this.fActivePeriodFrom;
            }
            set {
                SetPropertyValue<System.DateTime>("ActivePeriodFrom", ref this.fActivePeriodFrom, value);
            }
        }
        
        public System.DateTime ActivePeriodTo {
            get {
                return this.fActivePeriodTo;
            }
            set {
                SetPropertyValue<System.DateTime>("ActivePeriodTo", ref this.fActivePeriodTo, value);
            }
        }
        
        /// <summary>
        /// Unlimited size, unlike the 1000-character Notes on DeviceDayHeaders.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Notes {
            get {
                return this.fNotes;
            }
            set {
                SetPropertyValue<string>("Notes", ref this.fNotes, value);
            }
        }
        
        /// <summary>
        /// A plain integer column, not an association, so XPO creates no reference to Vats for it
        /// and loads no Vats object with the row.
        /// </summary>
        public int VatId {
            get {
                return this.fVatId;
            }
            set {
                SetPropertyValue<int>("VatId", ref this.fVatId, value);
            }
        }
        
        /// <summary>
        /// Many-to-one end of the aggregated header association. Its name must equal the one on
        /// DeviceDayHeaders.DeviceDayVatsCollection for XPO to pair the two ends.
        /// </summary>
        [Association("DeviceDayVatsReferencesDeviceDayHeaders")]
        public DeviceDayHeaders DeviceDayHeaderId {
            get {
                return this.fDeviceDayHeaderId;
            }
            set {
                SetPropertyValue<DeviceDayHeaders>("DeviceDayHeaderId", ref this.fDeviceDayHeaderId, value);
            }
        }
        
        /// <summary>
        /// There is no Size attribute, so XPO's default string length of 100 characters applies.
        /// </summary>
        public string NormativeRef {
            get {
                return this.fNormativeRef;
            }
            set {
                SetPropertyValue<string>("NormativeRef", ref this.fNormativeRef, value);
            }
        }
        
        /// <summary>
        /// The amounts from here to NotChargedFreeItem are further stored decimals, with no
        /// relation enforced among them or to the totals above.
        /// </summary>
        public decimal PartialAmount {
            get {
                return this.fPartialAmount;
            }
            set {
                SetPropertyValue<decimal>("PartialAmount", ref this.fPartialAmount, value);
            }
        }
        
        public decimal PendingGoods {
            get {
                return this.fPendingGoods;
            }
            set {
                SetPropertyValue<decimal>("PendingGoods", ref this.fPendingGoods, value);
            }
        }
        
        public decimal NotChargedServices {
            get {
                return this.fNotChargedServices;
            }
            set {
                SetPropertyValue<decimal>("NotChargedServices", ref this.fNotChargedServices, value);
            }
        }
        
        public decimal NotChargedInvoices {
            get {
                return this.fNotChargedInvoices;
            }
            set {
                SetPropertyValue<decimal>("NotChargedInvoices", ref this.fNotChargedInvoices, value);
            }
        }
        
        public decimal TotalRTInvoices {
            get {
                return this.fTotalRTInvoices;
            }
            set {
                SetPropertyValue<decimal>("TotalRTInvoices", ref this.fTotalRTInvoices, value);
            }
        }
        
        public decimal NotChargedDCRaSSN {
            get {
                return this.fNotChargedDCRaSSN;
            }
            set {
                SetPropertyValue<decimal>("NotChargedDCRaSSN", ref this.fNotChargedDCRaSSN, value);
            }
        }
        
        public decimal NotChargedFreeItem {
            get {
                return this.fNotChargedFreeItem;
            }
            set {
                SetPropertyValue<decimal>("NotChargedFreeItem", ref this.fNotChargedFreeItem, value);
            }
        }
        
        /// <summary>
        /// An integer code kept alongside the amounts; this file does not define its values.
        /// </summary>
        public int ActivityCode {
            get {
                return this.fActivityCode;
            }
            set {
                SetPropertyValue<int>("ActivityCode", ref this.fActivityCode, value);
            }
        }
    }
}
