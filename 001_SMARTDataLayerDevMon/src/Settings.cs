/*
 * Persists a named setting value that belongs to an account, and lists the device-specific
 * settings that refer to it through the DeviceSettingsReferencesSettings association. Names and
 * values are both strings capped at 500 characters, so any typed value is kept as text and parsed
 * by whoever reads it.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class Settings : XPLiteObject {
        int fSettingId;
        [Key(true)]
        public int SettingId {
            get { return fSettingId; }
            set { SetPropertyValue(nameof(SettingId), ref fSettingId, value); }
        }
        string fSettingName;
        /// <summary>
        /// No index is declared on the name, so the same setting name can appear more than once for
        /// an account.
        /// </summary>
        [Size(500)]
        public string SettingName {
            get { return fSettingName; }
            set { SetPropertyValue(nameof(SettingName), ref fSettingName, value); }
        }
        string fSettingValue;
        [Size(500)]
        public string SettingValue {
            get { return fSettingValue; }
            set { SetPropertyValue(nameof(SettingValue), ref fSettingValue, value); }
        }
        Accounts fAccountId;
        [Association("SettingsReferencesAccounts")]
        public Accounts AccountId {
            get { return fAccountId; }
            set { SetPropertyValue(nameof(AccountId), ref fAccountId, value); }
        }
        [Association("DeviceSettingsReferencesSettings")]
        public XPCollection<DeviceSettings> DeviceSettingsCollection {
            get { return GetCollection<DeviceSettings>(nameof(DeviceSettingsCollection)); }
        }

        public Settings(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
