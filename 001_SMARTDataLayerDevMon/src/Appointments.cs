/*
 * Persists one scheduled appointment with XPO: its time span, all-day flag, subject, location,
 * description, integer status and label codes, an optional Resources link, and several free-text
 * fields for resource lists, reminders and recurrence. Nothing in the class relates these fields
 * to one another; EndDate is not checked against StartDate, and ResourceId and the resource-id
 * strings are stored independently of each other.
 */
namespace SMART.DataLayer.DevMon {
    using DevExpress.Xpo;
    public class Appointments : XPLiteObject {
        int fUniqueId;
        /// <summary>
        /// UniqueId is generated by the database on first save and reads 0 before that.
        /// </summary>
        [Key(true)]
        public int UniqueId {
            get => fUniqueId;
            set => SetPropertyValue<int>(nameof(UniqueId), ref fUniqueId, value);
        }
        int fType;
        public int Type {
            get => fType;
            set => SetPropertyValue<int>(nameof(Type), ref fType, value);
        }
        System.DateTime fStartDate;
        public System.DateTime StartDate {
            get => fStartDate;
            set => SetPropertyValue<System.DateTime>(nameof(StartDate), ref fStartDate, value);
        }
        System.DateTime fEndDate;
        public System.DateTime EndDate {
            get => fEndDate;
            set => SetPropertyValue<System.DateTime>(nameof(EndDate), ref fEndDate, value);
        }
        bool fAllDay;
        public bool AllDay {
            get => fAllDay;
            set => SetPropertyValue<bool>(nameof(AllDay), ref fAllDay, value);
        }
        string fSubject;
        /// <summary>
        /// Subject is limited to 50 characters, while the other text fields here are unlimited.
        /// </summary>
        [Size(50)]
        public string Subject {
            get => fSubject;
            set => SetPropertyValue<string>(nameof(Subject), ref fSubject, value);
        }
        string fLocation;
        [Size(SizeAttribute.Unlimited)]
        public string Location {
            get => fLocation;
            set => SetPropertyValue<string>(nameof(Location), ref fLocation, value);
        }
        string fDescription;
        [Size(SizeAttribute.Unlimited)]
        public string Description {
            get => fDescription;
            set => SetPropertyValue<string>(nameof(Description), ref fDescription, value);
        }
        int fStatus;
        public int Status {
            get => fStatus;
            set => SetPropertyValue<int>(nameof(Status), ref fStatus, value);
        }
        int fLabel;
        public int Label {
            get => fLabel;
            set => SetPropertyValue<int>(nameof(Label), ref fLabel, value);
        }
        Resources fResourceId;
        /// <summary>
        /// Holds a single Resources object; the association name must match the collection on
        /// Resources for XPO to pair the two ends.
        /// </summary>
        [Association(@"AppointmentsReferencesResources")]
        public Resources ResourceId {
            get => fResourceId;
            set => SetPropertyValue<Resources>(nameof(ResourceId), ref fResourceId, value);
        }
        /// <summary>
        /// ResourcerIds and ResourceIds are separate columns; writing one does not change the
        /// other.
        /// </summary>
        string fResourcerIds;
        [Size(SizeAttribute.Unlimited)]
        public string ResourcerIds {
            get => fResourcerIds;
            set => SetPropertyValue<string>(nameof(ResourcerIds), ref fResourcerIds, value);
        }
        string fReminderInfo;
        [Size(SizeAttribute.Unlimited)]
        public string ReminderInfo {
            get => fReminderInfo;
            set => SetPropertyValue<string>(nameof(ReminderInfo), ref fReminderInfo, value);
        }
        string fRecurrenceInfo;
        /// <summary>
        /// RecurrenceInfo and ReminderInfo are opaque strings to this class, which neither parses
        /// nor validates them.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string RecurrenceInfo {
            get => fRecurrenceInfo;
            set => SetPropertyValue<string>(nameof(RecurrenceInfo), ref fRecurrenceInfo, value);
        }
        string fResourceIds;
        [Size(SizeAttribute.Unlimited)]
        public string ResourceIds {
            get => fResourceIds;
            set => SetPropertyValue<string>(nameof(ResourceIds), ref fResourceIds, value);
        }

        public Appointments(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
