/*
 * Persists check records tied to a store: the day checked, when the check ran, its state text, the
 * cash register code involved and a VAT reference. The Stores and Vats links are XPO associations,
 * and each name must be repeated on the collection side of the other class.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon {
    public class RTDayChecks : XPLiteObject {
        int fRTDayCheckId;
        [Key(true)]
        public int RTDayCheckId {
            get { return fRTDayCheckId; }
            set { SetPropertyValue(nameof(RTDayCheckId), ref fRTDayCheckId, value); }
        }
        Stores fStoreId;
        [Association("RTDayChecksReferencesStores")]
        public Stores StoreId {
            get { return fStoreId; }
            set { SetPropertyValue(nameof(StoreId), ref fStoreId, value); }
        }
        DateTime fDay;
        /// <summary>
        /// Day and CheckTime are separate columns, so a check can be recorded at a different time
        /// than the day it covers; neither is nullable, so an unset value stays DateTime.MinValue.
        /// </summary>
        public DateTime Day {
            get { return fDay; }
            set { SetPropertyValue(nameof(Day), ref fDay, value); }
        }
        DateTime fCheckTime;
        public DateTime CheckTime {
            get { return fCheckTime; }
            set { SetPropertyValue(nameof(CheckTime), ref fCheckTime, value); }
        }
        string fCheckState;
        /// <summary>
        /// Unlimited size lets the state hold long text without truncation.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string CheckState {
            get { return fCheckState; }
            set { SetPropertyValue(nameof(CheckState), ref fCheckState, value); }
        }
        string fCashRegisterCode;
        [Size(50)]
        public string CashRegisterCode {
            get { return fCashRegisterCode; }
            set { SetPropertyValue(nameof(CashRegisterCode), ref fCashRegisterCode, value); }
        }
        Vats fVatId;
        [Association("RTDayChecksReferencesVats")]
        public Vats VatId {
            get { return fVatId; }
            set { SetPropertyValue(nameof(VatId), ref fVatId, value); }
        }

        public RTDayChecks(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
