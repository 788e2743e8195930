/*
 * Maps one row of VAT figures, tied to an AEDeviceDayHeaders record, as a DevExpress XPO
 * persistent object whose properties become table columns. Every setter goes through
 * SetPropertyValue, which stores the new value in the backing field and, when it differs from the
 * old one, raises change notification so the owning Session knows the object must be written on
 * commit. The class stores each amount exactly as assigned and derives none from the others, so
 * any consistency between rate, net, sales, return and void figures is up to whoever fills the
 * object.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    /// <summary>
    /// XPLiteObject persists without deferred deletion or optimistic locking, so deleting this
    /// object removes its row outright and concurrent edits are not detected.
    /// </summary>
    public class AEDeviceDayVats : XPLiteObject {
        int fAEDeviceDayVatId;
        /// <summary>
        /// Key(true) lets the database generate the value on first save; a new object reads 0 here
        /// until its session commits.
        /// </summary>
        [Key(true)]
        public int AEDeviceDayVatId {
            get => fAEDeviceDayVatId;
            set => SetPropertyValue<int>(nameof(AEDeviceDayVatId), ref fAEDeviceDayVatId, value);
        }
        AEDeviceDayHeaders fAEDeviceDayHeaderId;
        /// <summary>
        /// Holds the header object itself rather than a numeric id; XPO stores that header's key in
        /// this column, and the association name must match the one on the AEDeviceDayHeaders side
        /// for the two ends to pair.
        /// </summary>
        [Association(@"AEDeviceDayVatsReferencesAEDeviceDayHeaders")]
        public AEDeviceDayHeaders AEDeviceDayHeaderId {
            get => fAEDeviceDayHeaderId;
            set => SetPropertyValue<AEDeviceDayHeaders>(nameof(AEDeviceDayHeaderId), ref fAEDeviceDayHeaderId, value);
        }
        string fExemptionNature;
        /// <summary>
        /// Size(50) limits the column to 50 characters.
        /// </summary>
        [Size(50)]
        public string ExemptionNature {
            get => fExemptionNature;
            set => SetPropertyValue<string>(nameof(ExemptionNature), ref fExemptionNature, value);
        }
        /// <summary>
        /// Rates and amounts are decimal, so they are stored as exact base-10 values with no
        /// scaling or rounding by this class.
        /// </summary>
        decimal fVatRate;
        public decimal VatRate {
            get => fVatRate;
            set => SetPropertyValue<decimal>(nameof(VatRate), ref fVatRate, value);
        }
        decimal fNetVatValue;
        public decimal NetVatValue {
            get => fNetVatValue;
            set => SetPropertyValue<decimal>(nameof(NetVatValue), ref fNetVatValue, value);
        }
        decimal fSalesVatExcluded;
        public decimal SalesVatExcluded {
            get => fSalesVatExcluded;
            set => SetPropertyValue<decimal>(nameof(SalesVatExcluded), ref fSalesVatExcluded, value);
        }
        decimal fNetSalesVatIncluded;
        public decimal NetSalesVatIncluded {
            get => fNetSalesVatIncluded;
            set => SetPropertyValue<decimal>(nameof(NetSalesVatIncluded), ref fNetSalesVatIncluded, value);
        }
        decimal fReturnsVatExcluded;
        public decimal ReturnsVatExcluded {
            get => fReturnsVatExcluded;
            set => SetPropertyValue<decimal>(nameof(ReturnsVatExcluded), ref fReturnsVatExcluded, value);
        }
        decimal fVoidsVatExcluded;
        public decimal VoidsVatExcluded {
            get => fVoidsVatExcluded;
            set => SetPropertyValue<decimal>(nameof(VoidsVatExcluded), ref fVoidsVatExcluded, value);
        }
        string fType;
        /// <summary>
        /// Only three characters fit in this column.
        /// </summary>
        [Size(3)]
        public string Type {
            get => fType;
            set => SetPropertyValue<string>(nameof(Type), ref fType, value);
        }
        /// <summary>
        /// Nothing here checks that ActivePeriodFrom precedes ActivePeriodTo; if never assigned,
        /// both stay DateTime.MinValue.
        /// </summary>
        System.DateTime fActivePeriodFrom;
        public System.DateTime ActivePeriodFrom {
            get => fActivePeriodFrom;
            set => SetPropertyValue<System.DateTime>(nameof(ActivePeriodFrom), ref fActivePeriodFrom, value);
        }
        System.DateTime fActivePeriodTo;
        public System.DateTime ActivePeriodTo {
            get => fActivePeriodTo;
            set => SetPropertyValue<System.DateTime>(nameof(ActivePeriodTo), ref fActivePeriodTo, value);
        }
        string fNotes;
        /// <summary>
        /// Unlimited maps Notes to a large text column with no length cap.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Notes {
            get => fNotes;
            set => SetPropertyValue<string>(nameof(Notes), ref fNotes, value);
        }
        int fVatId;
        public int VatId {
            get => fVatId;
            set => SetPropertyValue<int>(nameof(VatId), ref fVatId, value);
        }
        string fNormativeRef;
        /// <summary>
        /// NormativeRef has no Size attribute, so its column takes XPO's default string length.
        /// </summary>
        public string NormativeRef {
            get => fNormativeRef;
            set => SetPropertyValue<string>(nameof(NormativeRef), ref fNormativeRef, value);
        }
        decimal fPartialAmount;
        public decimal PartialAmount {
            get => fPartialAmount;
            set => SetPropertyValue<decimal>(nameof(PartialAmount), ref fPartialAmount, value);
        }
        decimal fPendingGoods;
        public decimal PendingGoods {
            get => fPendingGoods;
            set => SetPropertyValue<decimal>(nameof(PendingGoods), ref fPendingGoods, value);
        }
        decimal fNotChargedServices;
        public decimal NotChargedServices {
            get => fNotChargedServices;
            set => SetPropertyValue<decimal>(nameof(NotChargedServices), ref fNotChargedServices, value);
        }
        decimal fNotChargedInvoices;
        public decimal NotChargedInvoices {
            get => fNotChargedInvoices;
            set => SetPropertyValue<decimal>(nameof(NotChargedInvoices), ref fNotChargedInvoices, value);
        }
        decimal fTotalRTInvoices;
        public decimal TotalRTInvoices {
            get => fTotalRTInvoices;
            set => SetPropertyValue<decimal>(nameof(TotalRTInvoices), ref fTotalRTInvoices, value);
        }
        decimal fNotChargedDCRaSSN;
        public decimal NotChargedDCRaSSN {
            get => fNotChargedDCRaSSN;
            set => SetPropertyValue<decimal>(nameof(NotChargedDCRaSSN), ref fNotChargedDCRaSSN, value);
        }
        decimal fNotChargedFreeItem;
        public decimal NotChargedFreeItem {
            get => fNotChargedFreeItem;
            set => SetPropertyValue<decimal>(nameof(NotChargedFreeItem), ref fNotChargedFreeItem, value);
        }
        int fActivityCode;
        public int ActivityCode {
            get => fActivityCode;
            set => SetPropertyValue<int>(nameof(ActivityCode), ref fActivityCode, value);
        }
        decimal fNotCharged;
        public decimal NotCharged {
            get => fNotCharged;
            set => SetPropertyValue<decimal>(nameof(NotCharged), ref fNotCharged, value);
        }
        int fProgressiveNumber;
        public int ProgressiveNumber {
            get => fProgressiveNumber;
            set => SetPropertyValue<int>(nameof(ProgressiveNumber), ref fProgressiveNumber, value);
        }
        /// <summary>
        /// DetraibileValue and DeducibileValue are int, so unlike the decimal amounts above they
        /// hold whole numbers only.
        /// </summary>
        int fDetraibileValue;
        public int DetraibileValue {
            get => fDetraibileValue;
            set => SetPropertyValue<int>(nameof(DetraibileValue), ref fDetraibileValue, value);
        }
        int fDeducibileValue;
        public int DeducibileValue {
            get => fDeducibileValue;
            set => SetPropertyValue<int>(nameof(DeducibileValue), ref fDeducibileValue, value);
        }
        string fCRF0AcceptanceCode;
        /// <summary>
        /// This code field and the two after it are each capped at 20 characters.
        /// </summary>
        [Size(20)]
        public string CRF0AcceptanceCode {
            get => fCRF0AcceptanceCode;
            set => SetPropertyValue<string>(nameof(CRF0AcceptanceCode), ref fCRF0AcceptanceCode, value);
        }
        string fVatChargability;
        [Size(20)]
        public string VatChargability {
            get => fVatChargability;
            set => SetPropertyValue<string>(nameof(VatChargability), ref fVatChargability, value);
        }
        string fVatVentilation;
        [Size(20)]
        public string VatVentilation {
            get => fVatVentilation;
            set => SetPropertyValue<string>(nameof(VatVentilation), ref fVatVentilation, value);
        }

        /// <summary>
        /// XPO creates and loads instances through this Session constructor; the session then
        /// tracks changes and saves the object.
        /// </summary>
        public AEDeviceDayVats(Session session) : base(session) { }
        /// <summary>
        /// Runs only for objects newly created in code, not ones loaded from the database, so
        /// defaults placed here never overwrite stored values; as it stands every field keeps its
        /// CLR default of 0, null, false or DateTime.MinValue.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
