/*
 * Persists one alert row with XPO, linking it to an account, a user and a device through three
 * associations and recording its type, text, status number and whether it was sent. New alerts
 * start with SentStatus false and CreateTime at DateTime.MinValue, because AfterConstruction
 * assigns nothing.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    public class Alerts : XPLiteObject {
        int fAlertId;
        [Key(true)]
        public int AlertId {
            get => fAlertId;
            set => SetPropertyValue<int>(nameof(AlertId), ref fAlertId, value);
        }
        System.DateTime fCreateTime;
        public System.DateTime CreateTime {
            get => fCreateTime;
            set => SetPropertyValue<System.DateTime>(nameof(CreateTime), ref fCreateTime, value);
        }
        Accounts fAccountId;
        [Association(@"AlertsReferencesAccounts")]
        public Accounts AccountId {
            get => fAccountId;
            set => SetPropertyValue<Accounts>(nameof(AccountId), ref fAccountId, value);
        }
        AspNetUsers fUserId;
        /// <summary>
        /// Size(128) sets the length of the foreign-key column that stores the referenced user's
        /// key.
        /// </summary>
        [Association(@"AlertsReferencesAspNetUsers")]
        [Size(128)]
        public AspNetUsers UserId {
            get => fUserId;
            set => SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value);
        }
        Devices fDeviceId;
        [Association(@"AlertsReferencesDevices")]
        public Devices DeviceId {
            get => fDeviceId;
            set => SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value);
        }
        string fType;
        /// <summary>
        /// Type fits at most 10 characters.
        /// </summary>
        [Size(10)]
        public string Type {
            get => fType;
            set => SetPropertyValue<string>(nameof(Type), ref fType, value);
        }
        /// <summary>
        /// Only a flag is stored; the alert keeps no separate record of when it was sent.
        /// </summary>
        bool fSentStatus;
        public bool SentStatus {
            get => fSentStatus;
            set => SetPropertyValue<bool>(nameof(SentStatus), ref fSentStatus, value);
        }
        string fDescription;
        [Size(SizeAttribute.Unlimited)]
        public string Description {
            get => fDescription;
            set => SetPropertyValue<string>(nameof(Description), ref fDescription, value);
        }
        string fRTStatusNumber;
        [Size(50)]
        public string RTStatusNumber {
            get => fRTStatusNumber;
            set => SetPropertyValue<string>(nameof(RTStatusNumber), ref fRTStatusNumber, value);
        }

        /// <summary>
        /// XPO uses this constructor to create or load the object inside the given session.
        /// </summary>
        public Alerts(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
