/*
 * Maps a monitored device to its database row through XPO and adds computed views over it.
 * Connection details, store, cash register, product and data collector links are plain persistent
 * properties. Collections hold the device's alerts, statuses, files, logs and other child rows;
 * most of them are aggregated. The firmware password and receipt header lines are not columns:
 * their properties find a named definition in Settings and read or write a DeviceSettings row for
 * this device, falling back to the definition's default. Other computed properties build display
 * names and a connection string from the store, product and account settings.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;
    using DevExpress.Data;
    using DevExpress.Data.Filtering;
    using System;

    public class Devices : XPLiteObject
    {
        #region Fields

        private int fDeviceId;

        private int fParentDeviceId;

        private Stores fStoreId;

        private int fCashRegister;

        private Products fProductId;

        private string fSerialNumber;

        private string fNotes;

        private string fConnectionType;

        private string fEthernetIP;

        private string fEthernetPort;

        private int fPortNumber;

        private string fParity;

        private int fBaudrate;

        private int fBitsNumber;

        private int fStopBit;

        private DateTime fCreateTime;

        private DateTime fModifyTime;

        private DateTime fDisableTime;

        private bool fIsEnabled;

        private DateTime? fVatsLastReadTime;

        private string fLogicalPortName;

        [Aggregated]
        private DataCollectors fDataCollectorId;

        private byte[] fQRCodeImageBytes;

        private bool fIsAdEEnabled = false;

        private DateTime? fLastReceiptCSVCreateTime;

        #endregion Fields

        public Devices(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.
        }

        #region Properties


        /// <summary>
        /// Applies only when the product's producer code is "DTR"; for any other producer the
        /// getter returns null and the setter does nothing. ProductId and its ProducerId must both
        /// be set, otherwise either accessor throws NullReferenceException.
        /// </summary>
        [NonPersistent]
        public string DitronUpdateFirmwarePassword
        {
            get { if (ProductId.ProducerId.Code == "DTR") return GetDitronUpdateFirmwarePassword(); else return null; }
            set { if (ProductId.ProducerId.Code == "DTR") SetDitronUpdateFirmwarePassword(value); }
        }

        /// <summary>
        /// Writes this device's override of the "DitronUpdateFirmwarePassword" definition and
        /// returns unchanged if that definition is missing. An existing override is deleted for
        /// null or empty input and updated otherwise. With no override, empty input is ignored and
        /// any other input creates one. All changes are made in this object's Session.
        /// </summary>
        private void SetDitronUpdateFirmwarePassword(string value)
        {
            Settings Setting = Session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = ?", "DitronUpdateFirmwarePassword"));
            if (Setting == null) return;
            DeviceSettings DeviceSetting = Session.FindObject<DeviceSettings>(CriteriaOperator.Parse("SettingId = ? and DeviceId = ?", Setting.SettingId, DeviceId));
            if (DeviceSetting != null)
            {
                if (value == null || value == string.Empty)
                {
                    Session.Delete(DeviceSetting);
                }
                else
                {
                    DeviceSetting.SettingValue = value;
                }
            }
            else
            {
                if (value == null || value == string.Empty) return;
                DeviceSetting = new DeviceSettings(Session);
                // The new row copies the device's collector id as text, so DataCollectorId must
                // not be null here; with DeviceId and SettingId it forms the unique key on
                // DeviceSettings.
                DeviceSetting.DataCollectorId = DataCollectorId.DataCollectorId.ToString();
                DeviceSetting.DeviceId = this;
                DeviceSetting.SettingValue = value;
                DeviceSetting.SettingId = Setting;
            }
        }

        /// <summary>
        /// Gives an empty string when the definition is missing, the device's override when one
        /// exists, else the definition's own SettingValue as the shared default. The setter above
        /// never leaves an empty override, because empty input deletes it.
        /// </summary>
        private string GetDitronUpdateFirmwarePassword()
        {
            Settings Setting = Session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = ?", "DitronUpdateFirmwarePassword"));
            if (Setting == null) return string.Empty; else
            {
                DeviceSettings DeviceSetting = Session.FindObject<DeviceSettings>(CriteriaOperator.Parse("SettingId = ? and DeviceId = ?", Setting.SettingId, DeviceId));
                if (DeviceSetting != null)
                    return DeviceSetting.SettingValue;
                else
                    return Setting.SettingValue;
            }
        }

        /// <summary>
        /// Presents the nine slots HeaderLine1 to HeaderLine9 as one newline-separated text;
        /// nothing is stored on the device row itself.
        /// </summary>
        [NonPersistent]
        public string HeaderLines
        {
            get { return GetHeaderLinesinDB(); }
            set { SetHeaderLinesinDB(value); }
        }

        /// <summary>
        /// For each slot whose definition exists, appends the device override, or else the
        /// definition's non-null default, and ends each appended value with "\n". Example: override
        /// "A" on slot 1, default "B" on slot 2 and nothing on slot 3 give "A\nB\n". A slot with
        /// nothing to add contributes no line, so a line's position in the result need not match
        /// its slot number. With no definitions at all the result is empty.
        /// </summary>
        private string GetHeaderLinesinDB()
        {
            string HeaderLines = string.Empty;
            for (int i = 0; i < 9; i++)
            {
                Settings Setting = Session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = ?", string.Format("HeaderLine{0}", i + 1)));
                if (Setting == null) continue;
                DeviceSettings DeviceSetting = Session.FindObject<DeviceSettings>(CriteriaOperator.Parse("SettingId = ? and DeviceId = ?", Setting.SettingId, DeviceId));
                if (Setting != null)
                {
                    if (DeviceSetting != null)
                    {
                        HeaderLines += DeviceSetting.SettingValue;
                        HeaderLines += "\n";
                    }
                }
                // Reached only when no override exists, so an override wins over the default even
                // when its value is empty.
                if ((DeviceSetting == null) && (Setting.SettingValue != null))
                {
                    HeaderLines += Setting.SettingValue;
                    HeaderLines += "\n";
                }
            }
            return HeaderLines;
        }
        /// <summary>
        /// Null input removes every device override in the nine slots, but returns at once if the
        /// getter already yields empty text. Other input is split on '\n', and line i goes to slot
        /// i+1: existing overrides are updated and missing ones created. Lines past the ninth are
        /// ignored, and empty or absent lines leave that slot's override as it is. So "X\n\nZ" sets
        /// slots 1 and 3 and keeps slot 2, and the getter's trailing "\n" adds only an ignored
        /// empty line.
        /// </summary>
        private void SetHeaderLinesinDB(string headerLines)
        {
            if (headerLines == null && this.GetHeaderLinesinDB() == string.Empty) return;
            if (headerLines == null)
            {
                for (int i = 0; i < 9; i++)
                {
                    Settings Setting = Session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = ?", string.Format("HeaderLine{0}", i + 1)));
                    if (Setting == null) continue;
                    DeviceSettings DeviceSetting = Session.FindObject<DeviceSettings>(CriteriaOperator.Parse("SettingId = ? and DeviceId = ?", Setting.SettingId, DeviceId));
                    if (DeviceSetting != null) Session.Delete(DeviceSetting);
                }
            }
            else
            {
                // Splitting on '\n' alone means text with "\r\n" line ends keeps a trailing '\r'
                // in each stored value.
                string[] LinesToInsert = headerLines.Split('\n');
                for (int i = 0; i < 9; i++)
                {
                    if (i < LinesToInsert.Length && !String.IsNullOrEmpty(LinesToInsert[i]))
                    {
                        Settings Setting = Session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = ?", string.Format("HeaderLine{0}", i + 1)));
                        if (Setting == null) continue;
                        DeviceSettings DeviceSetting = Session.FindObject<DeviceSettings>(CriteriaOperator.Parse("SettingId = ? and DeviceId = ?", Setting.SettingId, DeviceId));
                        if (Setting != null)
                        {
                            if (DeviceSetting == null)
                            {
                                DeviceSetting = new DeviceSettings(Session);
                                // As in the password setter, the device's data collector must be
                                // set before a new override can be created.
                                DeviceSetting.DataCollectorId = DataCollectorId.DataCollectorId.ToString();
                                DeviceSetting.DeviceId = this;
                                DeviceSetting.SettingValue = LinesToInsert[i];
                                DeviceSetting.SettingId = Setting;

                            }
                            else
                            {
                                DeviceSetting.SettingValue = LinesToInsert[i];
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The store code is left-padded with zeros to four characters, then comes a dash, then the
        /// cash register padded to two: code "12" and register 3 give "0012-03". PadLeft never
        /// shortens, so longer values appear in full. StoreId must be set.
        /// </summary>
        [NonPersistent]
        public string NickName
        {
            get { return StoreId.Code.PadLeft(4, '0') + "-" + CashRegister.ToString().PadLeft(2, '0'); }
        }

        /// <summary>
        /// Product code "EPS-SRV" selects the form with " Server RT  " (two trailing spaces) and no
        /// register number. Every other product gets the store name, " cassa ", the register number
        /// and the serial number.
        /// </summary>
        [NonPersistent]
        public string StoreSerialNumberNickName
        {
            get
            {
                if (ProductId.Code == "EPS-SRV")
                    return StoreId.Name + " Server RT  " + SerialNumber;
                else
                    return StoreId.Name + " cassa " + CashRegister.ToString() + " " + SerialNumber;
            }
        }

        /// <summary>
        /// For product codes "DTR-RTP-MON" and "DTR-DWS" the result is a DWSSettings object, filled
        /// from three account-level settings and serialized to a string through XmlManager. A
        /// missing setting comes back from GetSetting as null. Every other product returns
        /// EthernetIP unchanged.
        /// </summary>
        [NonPersistent]
        public string ConnectionString
        {
            get
            {
                if (ProductId.Code == "DTR-RTP-MON" || ProductId.Code == "DTR-DWS")
                {
                    DWSSettings dwsSettings = new DWSSettings();
                    dwsSettings.DWSAddress = GetSetting("DWSAddress");
                    dwsSettings.DWSUsername = GetSetting("DWSUsername");
                    dwsSettings.DWSPassword = GetSetting("DWSPassword");
                    return XmlManager<DWSSettings>.SerializeAsString(dwsSettings);
                }
                return this.EthernetIP;
            }
        }

        /// <summary>
        /// Finds the setting by name under the account reached through store, company and account.
        /// Returns null when no row matches, and also when any step throws, for example a null
        /// StoreId, CompanyId or AccountId, because the catch swallows every exception.
        /// </summary>
        private string GetSetting(string settingName)
        {
            try
            {
                int accountId = this.StoreId.CompanyId.AccountId.AccountId;
                Settings settings = this.Session.FindObject<Settings>(CriteriaOperator.Parse("AccountId = ? AND SettingName = ?", accountId, settingName));
                if (settings != null)
                    return settings.SettingValue;
                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        #endregion Properties

        #region License


        /// <summary>
        /// Delegates the check to Licenses.CheckDeviceLicense, passing this device and its session.
        /// </summary>
        public bool HasLicense()
        {
            return Licenses.CheckDeviceLicense(Session, this);
        }

        #endregion License

        #region Extensions

        /// <summary>
        /// Reads the release only when the device has exactly one FPDeviceStatus row; with none or
        /// several the result is empty. The value is trimmed, but if the stored release is null,
        /// Trim throws and the catch returns that null, so callers can still receive null.
        /// </summary>
        [NonPersistent]
        public string CpuRel
        {
            get
            {
                string release = "";

                try
                {
                    if (FPDeviceStatusCollection.Count == 1) { release = FPDeviceStatusCollection[0].CpuRel; }

                    return release.Trim();
                }
                catch (Exception)
                {
                    return release;
                }
            }
        }
        #endregion Extensions
        #region Properties

        /// <summary>
        /// The settings lookups above pass this integer as the DeviceId criterion value.
        /// </summary>
        [Key(true)]
        public int DeviceId
        {
            get { return fDeviceId; }
            set { SetPropertyValue<int>("DeviceId", ref fDeviceId, value); }
        }

        /// <summary>
        /// A plain integer, not an association, so XPO keeps no link to another device object here.
        /// </summary>
        public int ParentDeviceId
        {
            get { return fParentDeviceId; }
            set { SetPropertyValue<int>("ParentDeviceId", ref fParentDeviceId, value); }
        }

        [Association("DevicesReferencesStores")]
        public Stores StoreId
        {
            get { return fStoreId; }
            set { SetPropertyValue<Stores>("StoreId", ref fStoreId, value); }
        }

        public int CashRegister
        {
            get { return fCashRegister; }
            set { SetPropertyValue<int>("CashRegister", ref fCashRegister, value); }
        }

        [Association("DevicesReferencesProducts")]
        public Products ProductId
        {
            get { return fProductId; }
            set { SetPropertyValue<Products>("ProductId", ref fProductId, value); }
        }

        [Size(50)]
        public string SerialNumber
        {
            get { return fSerialNumber; }
            set { SetPropertyValue<string>("SerialNumber", ref fSerialNumber, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string Notes
        {
            get { return fNotes; }
            set { SetPropertyValue<string>("Notes", ref fNotes, value); }
        }

        [Size(3)]
        public string ConnectionType
        {
            get { return fConnectionType; }
            set { SetPropertyValue<string>("ConnectionType", ref fConnectionType, value); }
        }

        [Size(500)]
        public string EthernetIP
        {
            get { return fEthernetIP; }
            set { SetPropertyValue<string>("EthernetIP", ref fEthernetIP, value); }
        }

        [Size(50)]
        public string EthernetPort
        {
            get { return fEthernetPort; }
            set { SetPropertyValue<string>("EthernetPort", ref fEthernetPort, value); }
        }

        public int PortNumber
        {
            get { return fPortNumber; }
            set { SetPropertyValue<int>("PortNumber", ref fPortNumber, value); }
        }

        [Size(50)]
        public string Parity
        {
            get { return fParity; }
            set { SetPropertyValue<string>("Parity", ref fParity, value); }
        }

        public int Baudrate
        {
            get { return fBaudrate; }
            set { SetPropertyValue<int>("Baudrate", ref fBaudrate, value); }
        }

        public int BitsNumber
        {
            get { return fBitsNumber; }
            set { SetPropertyValue<int>("BitsNumber", ref fBitsNumber, value); }
        }

        public int StopBit
        {
            get { return fStopBit; }
            set { SetPropertyValue<int>("StopBit", ref fStopBit, value); }
        }

        public DateTime CreateTime
        {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>("CreateTime", ref fCreateTime, value); }
        }

        public DateTime ModifyTime
        {
            get { return fModifyTime; }
            set { SetPropertyValue<DateTime>("ModifyTime", ref fModifyTime, value); }
        }

        public DateTime DisableTime
        {
            get { return fDisableTime; }
            set { SetPropertyValue<DateTime>("DisableTime", ref fDisableTime, value); }
        }

        public bool IsEnabled
        {
            get { return fIsEnabled; }
            set { SetPropertyValue<bool>("IsEnabled", ref fIsEnabled, value); }
        }

        /// <summary>
        /// Nullable, unlike CreateTime, ModifyTime and DisableTime, which read DateTime.MinValue
        /// until set.
        /// </summary>
        public DateTime? VatsLastReadTime
        {
            get { return fVatsLastReadTime; }
            set { SetPropertyValue<DateTime?>("VatsLastReadTime", ref fVatsLastReadTime, value); }
        }

        public string LogicalPortName
        {
            get { return fLogicalPortName; }
            set { SetPropertyValue<string>("LogicalPortName", ref fLogicalPortName, value); }
        }

        /// <summary>
        /// The password and header-line setters copy DataCollectorId.DataCollectorId into each
        /// DeviceSettings row they create, so this link must be set before those properties are
        /// written.
        /// </summary>
        [Association("DevicesReferencesDataCollectors")]
        public DataCollectors DataCollectorId
        {
            get { return fDataCollectorId; }
            set { SetPropertyValue<DataCollectors>("DataCollectorId", ref fDataCollectorId, value); }
        }


        [Size(SizeAttribute.Unlimited)]
        public byte[] QRCodeImageBytes
        {
            get { return fQRCodeImageBytes; }
            set { SetPropertyValue<byte[]>("QRCodeImageBytes", ref fQRCodeImageBytes, value); }
        }


        public bool IsAdEEnabled
        {
            get { return fIsAdEEnabled; }
            set { SetPropertyValue<bool>("IsAdEEnabled", ref fIsAdEEnabled, value); }
        }

        public DateTime? LastReceiptCSVCreateTime
        {
            get { return fLastReceiptCSVCreateTime; }
            set { SetPropertyValue<DateTime?>("LastReceiptCSVCreateTime", ref fLastReceiptCSVCreateTime, value); }
        }


        #endregion Properties

        /// <summary>
        /// XPO deletes aggregated children together with the device; each association name must
        /// match the one on the child class's back reference.
        /// </summary>
        [Aggregated]
        [Association("AlertsReferencesDevices")]
        public XPCollection<Alerts> AlertsCollection { get { return GetCollection<Alerts>("AlertsCollection"); } }

        [Aggregated]
        [Association("CashRegisterStatusReferencesDevices")]
        public XPCollection<CashRegisterStatus> CashRegisterStatusCollection { get { return GetCollection<CashRegisterStatus>("CashRegisterStatusCollection"); } }

        /// <summary>
        /// Not aggregated, unlike its neighbours, so deleting a device does not delete its
        /// DeviceFiles through aggregation; the name pairs with DeviceFiles.DeviceId.
        /// </summary>
        [Association("DeviceFilesReferencesDevices")]
        public XPCollection<DeviceFiles> DeviceFilesCollection { get { return GetCollection<DeviceFiles>("DeviceFilesCollection"); } }

        [Aggregated]
        [Association("IssuesReferencesDevices")]
        public XPCollection<Issues> IssuesCollection { get { return GetCollection<Issues>("IssuesCollection"); } }

        [Aggregated]
        [Association("RTDeviceStatusReferencesDevices")]
        public XPCollection<RTDeviceStatus> RTDeviceStatusCollection { get { return GetCollection<RTDeviceStatus>("RTDeviceStatusCollection"); } }

        [Aggregated]
        [Association("DeviceDayHeadersReferencesDevices")]
        public XPCollection<DeviceDayHeaders> DeviceDayHeadersCollection { get { return GetCollection<DeviceDayHeaders>("DeviceDayHeadersCollection"); } }

        [Aggregated]
        [Association("ApplicationLogReferencesDevices")]
        public XPCollection<ApplicationLog> ApplicationLogs { get { return GetCollection<ApplicationLog>("ApplicationLogs"); } }

        /// <summary>
        /// CpuRel uses this collection only when it holds exactly one row.
        /// </summary>
        [Aggregated]
        [Association("FPDeviceStatusReferencesDevices")]
        public XPCollection<FPDeviceStatus> FPDeviceStatusCollection { get { return GetCollection<FPDeviceStatus>("FPDeviceStatusCollection"); } }

        [Aggregated]
        [Association("DeviceVatsReferencesDevices")]
        public XPCollection<DeviceVats> DeviceVatsCollection { get { return GetCollection<DeviceVats>("DeviceVatsCollection"); } }

        [Aggregated]
        [Association("DeviceDepartmentsReferencesDevices")]
        public XPCollection<DeviceDepartments> DeviceDepartmentsCollection { get { return GetCollection<DeviceDepartments>("DeviceDepartmentsCollection"); } }

        [Aggregated]
        [Association("AEDeviceDayHeadersReferencesDevices")]
        public XPCollection<AEDeviceDayHeaders> AEDeviceDayHeadersCollection { get { return GetCollection<AEDeviceDayHeaders>("AEDeviceDayHeadersCollection"); } }

        [Aggregated]
        [Association("DeviceTasksReferencesDevices")]
        public XPCollection<DeviceTasks> DeviceTasksCollection { get { return GetCollection<DeviceTasks>("DeviceTasksCollection"); } }

        [Aggregated]
        [Association("LotteryReceiptsReferencesDevices")]
        public XPCollection<LotteryReceipts> LotteryReceiptsCollection { get { return GetCollection<LotteryReceipts>("LotteryReceiptsCollection"); } }

        [Aggregated]
        [Association("DeviceHistoryReferencesDevices")]
        public XPCollection<DeviceHistory> DeviceHistories { get { return GetCollection<DeviceHistory>("DeviceHistories"); } }

        /// <summary>
        /// Holds the per-device overrides behind the firmware password and header-line properties,
        /// although those properties query the session directly instead of this collection.
        /// </summary>
        [Aggregated]
        [Association("DeviceSettingsReferencesDevices")]
        public XPCollection<DeviceSettings> DeviceSettingsCollection { get { return GetCollection<DeviceSettings>("DeviceSettingsCollection"); } }

        [Aggregated]
        [Association("ERPFiscalDayHeadersReferencesDevices")]
        public XPCollection<ERPFiscalDayHeaders> ERPFiscalDayHeadersCollection { get { return GetCollection<ERPFiscalDayHeaders>("ERPFiscalDayHeadersCollection"); } }
    }
}
