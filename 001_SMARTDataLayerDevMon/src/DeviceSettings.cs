/*
 * Holds one per-device value for a setting definition in Settings, kept as text together with the
 * data collector id. Devices reads and writes these rows as overrides of the definition's own
 * SettingValue.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;

    public class DeviceSettings : XPLiteObject
    {
        #region Fields

        private int fDeviceSettingId;

        private Settings fSettingId;

        private string fDataCollectorId;

        private Devices fDeviceId;

        private string fSettingValue;

        #endregion Fields

        public DeviceSettings(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.
        }

        #region Properties

        [Key(true)]
        public int DeviceSettingId
        {
            get { return fDeviceSettingId; }
            set { SetPropertyValue<int>("DeviceSettingId", ref fDeviceSettingId, value); }
        }

        [Association("DeviceSettingsReferencesSettings")]
        public Settings SettingId
        {
            get { return fSettingId; }
            set { SetPropertyValue<Settings>("SettingId", ref fSettingId, value); }
        }

        /// <summary>
        /// The unique index spans DataCollectorId, DeviceId and SettingId together, so a second row
        /// with the same three values fails to save. Callers therefore look a row up by setting and
        /// device before creating one.
        /// </summary>
        [Indexed("DeviceId;SettingId", Name = "UniqueConstraint", Unique = true)]
        public string DataCollectorId
        {
            get { return fDataCollectorId; }
            set { SetPropertyValue<string>("DataCollectorId", ref fDataCollectorId, value); }
        }

        [Association("DeviceSettingsReferencesDevices")]
        public Devices DeviceId
        {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>("DeviceId", ref fDeviceId, value); }
        }


        /// <summary>
        /// Values are capped at 500 characters by the column size.
        /// </summary>
        [Size(500)]
        public string SettingValue
        {
            get { return fSettingValue; }
            set { SetPropertyValue<string>("SettingValue", ref fSettingValue, value); }
        }
        #endregion Properties
    }
}
