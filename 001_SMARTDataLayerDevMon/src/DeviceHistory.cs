/*
 * Stores one dated entry of a device's placement through XPO: the device, the store and cash
 * register number from DateFrom on, a short note, and the store it was in before. StoreId and
 * OldStoreId both point at Stores but use different association names, so XPO keeps them as two
 * separate links.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;
    using System;

    public class DeviceHistory : XPLiteObject
    {
        private int fDeviceHistoryId;

        private Stores fStoreId;

        private Devices fDeviceId;

        private int fCashRegister;

        private DateTime fDateFrom;

        private string fNotes;

        private Stores fOldStoreId;

        public DeviceHistory(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.
        }

        [Key(true)]
        public int DeviceHistoryId
        {
            get { return fDeviceHistoryId; }
            set { SetPropertyValue<int>("DeviceHistoryId", ref fDeviceHistoryId, value); }
        }

        [Association("DeviceHistoryReferencesStores")]
        public Stores StoreId
        {
            get { return fStoreId; }
            set { SetPropertyValue<Stores>("StoreId", ref fStoreId, value); }
        }

        [Association("DeviceHistoryReferencesDevices")]
        public Devices DeviceId
        {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>("DeviceId", ref fDeviceId, value); }
        }

        public int CashRegister
        {
            get { return fCashRegister; }
            set { SetPropertyValue<int>("CashRegister", ref fCashRegister, value); }
        }

        public DateTime DateFrom
        {
            get { return fDateFrom; }
            set { SetPropertyValue<DateTime>("DateFrom", ref fDateFrom, value); }
        }

        /// <summary>
        /// Size(50) limits the note to fifty characters in the column.
        /// </summary>
        [Size(50)]
        public string Notes
        {
            get { return fNotes; }
            set { SetPropertyValue<string>("Notes", ref fNotes, value); }
        }

        /// <summary>
        /// Own association name, distinct from StoreId's, so setting one store reference never
        /// changes the other.
        /// </summary>
        [Association("DeviceHistoryReferencesStoresOldStoreId")]
        public Stores OldStoreId
        {
            get { return fOldStoreId; }
            set { SetPropertyValue<Stores>("OldStoreId", ref fOldStoreId, value); }
        }
    }
}
