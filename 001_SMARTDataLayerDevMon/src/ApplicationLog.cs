/*
 * Persists one application log entry with XPO, optionally tied to an account and a device, holding
 * free text, a byte level and two string tags. CreateTime is indexed so that lookups and ordering
 * by time can use the database index rather than scanning the table.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    public class ApplicationLog : XPLiteObject {
        int fApplicationLogId;
        [Key(true)]
        public int ApplicationLogId {
            get => fApplicationLogId;
            set => SetPropertyValue<int>(nameof(ApplicationLogId), ref fApplicationLogId, value);
        }
        Accounts fAccountId;
        [Association(@"ApplicationLogReferencesAccounts")]
        public Accounts AccountId {
            get => fAccountId;
            set => SetPropertyValue<Accounts>(nameof(AccountId), ref fAccountId, value);
        }
        string fOperationId;
        /// <summary>
        /// OperationId and ApplicationLogType carry no Size attribute, so their columns use XPO's
        /// default string length.
        /// </summary>
        public string OperationId {
            get => fOperationId;
            set => SetPropertyValue<string>(nameof(OperationId), ref fOperationId, value);
        }
        string fApplicationLogType;
        public string ApplicationLogType {
            get => fApplicationLogType;
            set => SetPropertyValue<string>(nameof(ApplicationLogType), ref fApplicationLogType, value);
        }
        System.DateTime fCreateTime;
        /// <summary>
        /// The index is named IDX_ApplicationLog and covers CreateTime alone.
        /// </summary>
        [Indexed(Name = @"IDX_ApplicationLog")]
        public System.DateTime CreateTime {
            get => fCreateTime;
            set => SetPropertyValue<System.DateTime>(nameof(CreateTime), ref fCreateTime, value);
        }
        string fText;
        [Size(SizeAttribute.Unlimited)]
        public string Text {
            get => fText;
            set => SetPropertyValue<string>(nameof(Text), ref fText, value);
        }
        /// <summary>
        /// Level is a byte, so only values 0 to 255 can be stored.
        /// </summary>
        byte fLevel;
        public byte Level {
            get => fLevel;
            set => SetPropertyValue<byte>(nameof(Level), ref fLevel, value);
        }
        Devices fDeviceId;
        [Association(@"ApplicationLogReferencesDevices")]
        public Devices DeviceId {
            get => fDeviceId;
            set => SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value);
        }

        public ApplicationLog(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
