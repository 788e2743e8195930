/*
 * Maps one row that ties a VAT entry to a device and records the rate and the index kept for it on
 * that device. Both links are object references that XPO saves as key columns and loads back as
 * objects through the session.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using DevExpress.Data.Filtering;
    public  class DeviceVats : XPLiteObject {
        int fDeviceVatId;
        [Key(true)]
        public int DeviceVatId {
            get { return fDeviceVatId; }
            set { SetPropertyValue<int>(nameof(DeviceVatId), ref fDeviceVatId, value); }
        }
        Devices fDeviceId;
        [Association("DeviceVatsReferencesDevices")]
        public Devices DeviceId {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value); }
        }
        Vats fVatId;
        [Association("DeviceVatsReferencesVats")]
        public Vats VatId {
            get { return fVatId; }
            set { SetPropertyValue<Vats>(nameof(VatId), ref fVatId, value); }
        }
        /// <summary>
        /// Not nullable, so an unset rate reads and saves as 0 rather than as a missing value.
        /// </summary>
        decimal fVatRate;
        public decimal VatRate {
            get { return fVatRate; }
            set { SetPropertyValue<decimal>(nameof(VatRate), ref fVatRate, value); }
        }
        int fVatIndex;
        public int VatIndex {
            get { return fVatIndex; }
            set { SetPropertyValue<int>(nameof(VatIndex), ref fVatIndex, value); }
        }
        public DeviceVats(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }

}
