/*
 * Maps one device file record to a database row through DevExpress XPO. The record holds the
 * file's name, type, content and status, the result returned for it, the times it was read,
 * managed, rejected and flagged, and two retry counters. Every persistent setter goes through
 * SetPropertyValue, so XPO sees each change and saves it with the object. Issues, day headers and
 * lottery receipts hang off a file through aggregated associations. Two computed properties find
 * the store and cash register through the first day header or, failing that, through the owning
 * device.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;
    using System;

    public class DeviceFiles : XPLiteObject
    {
        #region Members

        private int fDeviceFileId;

        private Devices fDeviceId;

        private string fFileType = null;

        private string fFileName;

        private string fFileContent;

        private DateTime fCreateTime;

        private string fFileStatus;

        private string fResultCode;

        private string fResultDescription;

        private string fResultFileName;

        private string fResultFileContent;

        private DateTime fReadTime;

        /// <summary>
        /// Only ManagedTime is nullable; the other DateTime fields are value types that read
        /// DateTime.MinValue until set, so for them "not yet" means MinValue, not null.
        /// </summary>
        private DateTime? fManagedTime = null;

        private DateTime fRejectTime;

        private string fNotes;

        private bool fFileSent;

        private DateTime fResultCreateTime;

        private string fOperationId = null;
        private string fAdEStatus = null;

        private DateTime fSignalizeAnomalyTime;

        private string fSignalizeAnomalyResponse = null;

        private string fSignalizeAnomalyReason = null;

        /// <summary>
        /// Both retry counters start at zero on a new object; nothing in this class changes them.
        /// </summary>
        private int fSendFileRetriesCount = 0;

        private int fCorruptedFileRetriesCount = 0;
        #endregion Members

        /// <summary>
        /// XPO builds and loads instances through this constructor, so every object belongs to the
        /// given session.
        /// </summary>
        public DeviceFiles(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Place here your initialization code.
        }

        /// <summary>
        /// NonPersistent, so the flag lives only on this in-memory instance and reads false again
        /// after a reload.
        /// </summary>
        [NonPersistent]
        public bool IsNewFile { get; set; }

        /// <summary>
        /// Uses the first linked day header's cash register when any header exists, else the
        /// device's integer CashRegister as text. Reading Count loads the collection from the
        /// session. With no headers, DeviceId must be set or the fallback throws
        /// NullReferenceException.
        /// </summary>
        [NonPersistent]
        public string CashRegisterCode
        {
            get
            {
                if (DeviceDayHeadersCollection.Count > 0)
                    return DeviceDayHeadersCollection[0].CashRegister;
                else
                    return DeviceId.CashRegister.ToString();
            }
        }

        /// <summary>
        /// Same order as CashRegisterCode: the first day header's store name, else the owning
        /// device's store name; the store link on whichever object is used must not be null.
        /// </summary>
        public string StoreName
        {
            get
            {
                if (DeviceDayHeadersCollection.Count > 0)
                    return DeviceDayHeadersCollection[0].StoreId.Name;
                else
                    return DeviceId.StoreId.Name.ToString();
            }
        }

        #region Properties

        /// <summary>
        /// Key(true) makes this the primary key, generated automatically when a new object is first
        /// saved.
        /// </summary>
        [Key(true)]
        public int DeviceFileId
        {
            get { return fDeviceFileId; }
            set { SetPropertyValue<int>("DeviceFileId", ref fDeviceFileId, value); }
        }

        /// <summary>
        /// Adds a composite index named IX_DeviceFiles_DeviceId_FileStatus over DeviceId and
        /// FileStatus, for lookups of a device's files by status. The association name must match
        /// the one on Devices.DeviceFilesCollection for XPO to pair the two ends.
        /// </summary>
        [Indexed("FileStatus", Name = "IX_DeviceFiles_DeviceId_FileStatus")]
        [Association("DeviceFilesReferencesDevices")]
        public Devices DeviceId
        {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>("DeviceId", ref fDeviceId, value); }
        }

        /// <summary>
        /// Size(3) gives a three-character column, so longer values do not fit.
        /// </summary>
        [Size(3)]
        public string FileType
        {
            get { return fFileType; }
            set { SetPropertyValue<string>("FileType", ref fFileType, value); }
        }

        [Indexed(Name = "IX_DeviceFiles_FileName")]
        [Size(500)]
        public string FileName
        {
            get { return fFileName; }
            set { SetPropertyValue<string>("FileName", ref fFileName, value); }
        }

        /// <summary>
        /// SizeAttribute.Unlimited maps to an unlimited-length text column, so whole file contents fit.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string FileContent
        {
            get { return fFileContent; }
            set { SetPropertyValue<string>("FileContent", ref fFileContent, value); }
        }

        public DateTime CreateTime
        {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>("CreateTime", ref fCreateTime, value); }
        }

        /// <summary>
        /// A single-column index on status, separate from the composite one that starts with
        /// DeviceId; also limited to three characters.
        /// </summary>
        [Indexed(Name = "IX_DeviceFiles_FileStatus")]
        [Size(3)]
        public string FileStatus
        {
            get { return fFileStatus; }
            set { SetPropertyValue<string>("FileStatus", ref fFileStatus, value); }
        }

        /// <summary>
        /// Without a Size attribute the column gets XPO's default string length, not the unlimited
        /// text used for ResultDescription.
        /// </summary>
        public string ResultCode
        {
            get { return fResultCode; }
            set { SetPropertyValue<string>("ResultCode", ref fResultCode, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string ResultDescription
        {
            get { return fResultDescription; }
            set { SetPropertyValue<string>("ResultDescription", ref fResultDescription, value); }
        }

        [Size(500)]
        public string ResultFileName
        {
            get { return fResultFileName; }
            set { SetPropertyValue<string>("ResultFileName", ref fResultFileName, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string ResultFileContent
        {
            get { return fResultFileContent; }
            set { SetPropertyValue<string>("ResultFileContent", ref fResultFileContent, value); }
        }

        public DateTime ReadTime
        {
            get { return fReadTime; }
            set { SetPropertyValue<DateTime>("ReadTime", ref fReadTime, value); }
        }

        public DateTime? ManagedTime
        {
            get { return fManagedTime; }
            set { SetPropertyValue<DateTime?>("ManagedTime", ref fManagedTime, value); }
        }

        public DateTime RejectTime
        {
            get { return fRejectTime; }
            set { SetPropertyValue<DateTime>("RejectTime", ref fRejectTime, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string Notes
        {
            get { return fNotes; }
            set { SetPropertyValue<string>("Notes", ref fNotes, value); }
        }

        public bool FileSent
        {
            get { return fFileSent; }
            set { SetPropertyValue<bool>("FileSent", ref fFileSent, value); }
        }

        public DateTime ResultCreateTime
        {
            get { return fResultCreateTime; }
            set { SetPropertyValue<DateTime>("ResultCreateTime", ref fResultCreateTime, value); }
        }

        public string OperationId
        {
            get { return fOperationId; }
            set { SetPropertyValue<string>("OperationId", ref fOperationId, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string AdEStatus
        {
            get { return fAdEStatus; }
            set { SetPropertyValue<string>("AdEStatus", ref fAdEStatus, value); }
        }

        public DateTime SignalizeAnomalyTime
        {
            get { return fSignalizeAnomalyTime; }
            set { SetPropertyValue<DateTime>("SignalizeAnomalyTime", ref fSignalizeAnomalyTime, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string SignalizeAnomalyResponse
        {
            get { return fSignalizeAnomalyResponse; }
            set { SetPropertyValue<string>("SignalizeAnomalyResponse", ref fSignalizeAnomalyResponse, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string SignalizeAnomalyReason
        {
            get { return fSignalizeAnomalyReason; }
            set { SetPropertyValue<string>("SignalizeAnomalyReason", ref fSignalizeAnomalyReason, value); }
        }


        public int SendFileRetriesCount
        {
            get { return fSendFileRetriesCount; }
            set { SetPropertyValue<int>("SendFileRetriesCount", ref fSendFileRetriesCount, value); }
        }

        public int CorruptedFileRetriesCount
        {
            get { return fCorruptedFileRetriesCount; }
            set { SetPropertyValue<int>("CorruptedFileRetriesCount", ref fCorruptedFileRetriesCount, value); }
        }
        #endregion Properties


        /// <summary>
        /// Aggregated makes the linked issues parts of this file, so XPO deletes them together with
        /// it; the same holds for the day headers and lottery receipts below.
        /// </summary>
        [Aggregated]
        [Association("IssuesReferencesDeviceFiles")]
        public XPCollection<Issues> IssuesCollection { get { return GetCollection<Issues>("IssuesCollection"); } }

        /// <summary>
        /// CashRegisterCode and StoreName read element zero here, so with several headers the
        /// collection's load order decides which one they use.
        /// </summary>
        [Aggregated]
        [Association("DeviceDayHeadersReferencesDeviceFiles")]
        public XPCollection<DeviceDayHeaders> DeviceDayHeadersCollection { get { return GetCollection<DeviceDayHeaders>("DeviceDayHeadersCollection"); } }

        [Aggregated]
        [Association("LotteryReceiptsReferencesDeviceFiles")]
        public XPCollection<LotteryReceipts> LotteryReceiptsCollection { get { return GetCollection<LotteryReceipts>("LotteryReceiptsCollection"); } }
    }
}
