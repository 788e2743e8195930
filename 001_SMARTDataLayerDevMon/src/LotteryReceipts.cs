/*
 * Batch of lottery receipts tied to a device and to the device file that carried them. It stores
 * an operation id, a receipt count, a two-character state, error text and error count, receive and
 * create times, and a closure number. Detail rows hang off it as an aggregated collection. Four
 * non-persistent properties expose the linked file's names and contents directly on the batch.
 */
namespace SMART.DataLayer.DevMon
{

    using System;
    using DevExpress.Xpo;

    public class LotteryReceipts : XPLiteObject
    {
        public LotteryReceipts(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fLotteryReceiptId;
        [Key(true)]
        public int LotteryReceiptId
        {
            get { return fLotteryReceiptId; }
            set { SetPropertyValue<int>(nameof(LotteryReceiptId), ref fLotteryReceiptId, value); }
        }

        string fOperationId;
        public string OperationId
        {
            get { return fOperationId; }
            set { SetPropertyValue<string>(nameof(OperationId), ref fOperationId, value); }
        }

        /// <summary>
        /// ReceiptsCount is stored as its own value and is not computed from
        /// LotteryReceiptDetailsCollection here.
        /// </summary>
        int fReceiptsCount;
        public int ReceiptsCount
        {
            get { return fReceiptsCount; }
            set { SetPropertyValue<int>(nameof(ReceiptsCount), ref fReceiptsCount, value); }
        }

        string fState;
        /// <summary>
        /// Size(2) makes the state column two characters wide.
        /// </summary>
        [Size(2)]
        public string State
        {
            get { return fState; }
            set { SetPropertyValue<string>(nameof(State), ref fState, value); }
        }

        string fErrors;
        [Size(SizeAttribute.Unlimited)]
        public string Errors
        {
            get { return fErrors; }
            set { SetPropertyValue<string>(nameof(Errors), ref fErrors, value); }
        }

        DeviceFiles fDeviceFileId;
        /// <summary>
        /// The association names here and on DeviceId pair each reference with a collection on the
        /// referenced type.
        /// </summary>
        [Association(@"LotteryReceiptsReferencesDeviceFiles")]
        public DeviceFiles DeviceFileId
        {
            get { return fDeviceFileId; }
            set { SetPropertyValue<DeviceFiles>(nameof(DeviceFileId), ref fDeviceFileId, value); }
        }

        Devices fDeviceId;
        [Association(@"LotteryReceiptsReferencesDevices")]
        public Devices DeviceId
        {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value); }
        }

        DateTime fReceiveTime;
        public DateTime ReceiveTime
        {
            get { return fReceiveTime; }
            set { SetPropertyValue<DateTime>(nameof(ReceiveTime), ref fReceiveTime, value); }
        }

        DateTime fCreateTime;
        public DateTime CreateTime
        {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }

        int fErrorCount;
        public int ErrorCount
        {
            get { return fErrorCount; }
            set { SetPropertyValue<int>(nameof(ErrorCount), ref fErrorCount, value); }
        }

        string fClosureNumber;
        /// <summary>
        /// Stored as text of up to ten characters, not as a number.
        /// </summary>
        [Size(10)]
        public string ClosureNumber
        {
            get { return fClosureNumber; }
            set { SetPropertyValue<string>(nameof(ClosureNumber), ref fClosureNumber, value); }
        }
        /// <summary>
        /// Aggregated makes XPO treat the details as parts of this object and delete them together
        /// with it.
        /// </summary>
        [Aggregated]
        [Association(@"LotteryReceiptDetailsReferencesLotteryReceipts")]
        public XPCollection<LotteryReceiptDetails> LotteryReceiptDetailsCollection { get { return GetCollection<LotteryReceiptDetails>(nameof(LotteryReceiptDetailsCollection)); } }

        /// <summary>
        /// These four getters read DeviceFileId directly, so a receipt without a device file throws
        /// NullReferenceException. Because they are NonPersistent, they add no columns and are
        /// recomputed on every read.
        /// </summary>
        [NonPersistent]
        public string DeviceFileName { get { return DeviceFileId.FileName; } }
        [NonPersistent]
        public string DeviceFileContent { get { return DeviceFileId.FileContent; } }
        [NonPersistent]
        public string DeviceResultFileName { get { return DeviceFileId.ResultFileName; } }
        [NonPersistent]
        public string DeviceResultFileContent { get { return DeviceFileId.ResultFileContent; } }
    }
}
