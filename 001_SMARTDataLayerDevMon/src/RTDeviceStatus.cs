/*
 * Persists one status reading for a device: the raw status text is kept in RTRawStatusValue,
 * beside separate columns for the type, main and sub status codes, flags, file counters, expiry
 * and activation dates and the instant-lottery fields. Each row belongs to one device through the
 * RTDeviceStatusReferencesDevices association, which Devices must repeat on its collection side.
 * LastReadAttemptTime and LastReadResultMessage are columns of their own, so the time and message
 * of the latest attempt can differ from ReadTime and the values stored with it. Every field is
 * assigned from outside; the class derives nothing from the raw text itself.
 */
using System;
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon
{
    public class RTDeviceStatus : XPLiteObject{
        /// <summary>
        /// Holds the Devices object, not a number; XPO writes only that device's key into the
        /// DeviceId column.
        /// </summary>
        Devices fDeviceId;
        [Association("RTDeviceStatusReferencesDevices")]
        public Devices DeviceId {
            get { return fDeviceId; }
            set { SetPropertyValue(nameof(DeviceId), ref fDeviceId, value); }
        }

        DateTime fReadTime;
        public DateTime ReadTime
        {
            get { return fReadTime; }
            set { SetPropertyValue(nameof(ReadTime), ref fReadTime, value); }
        }
        string fRTRawStatusValue;
        /// <summary>
        /// Unlimited size keeps the full raw status text without truncation.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string RTRawStatusValue
        {
            get { return fRTRawStatusValue; }
            set { SetPropertyValue(nameof(RTRawStatusValue), ref fRTRawStatusValue, value); }
        }

        string fLastCommand;
        /// <summary>
        /// LastCommand is capped at 50 characters in the column.
        /// </summary>
        [Size(50)]
        public string LastCommand
        {
            get { return fLastCommand; }
            set { SetPropertyValue(nameof(LastCommand), ref fLastCommand, value); }
        }

        /// <summary>
        /// A char holds exactly one character; an RTType that was never set is '\0'.
        /// </summary>
        char fRTType;
        public char RTType
        {
            get { return fRTType; }
            set { SetPropertyValue(nameof(RTType), ref fRTType, value); }
        }
        string fRTMainStatus;
        /// <summary>
        /// Size(2) caps the main status code at two characters, the same width as the sub status
        /// below.
        /// </summary>
        [Size(2)]
        public string RTMainStatus
        {
            get { return fRTMainStatus; }
            set { SetPropertyValue(nameof(RTMainStatus), ref fRTMainStatus, value); }
        }
        string fRTSubStatus;
        [Size(2)]
        public string RTSubStatus
        {
            get { return fRTSubStatus; }
            set { SetPropertyValue(nameof(RTSubStatus), ref fRTSubStatus, value); }
        }
        bool fRTDailyOpen;
        public bool RTDailyOpen
        {
            get { return fRTDailyOpen; }
            set { SetPropertyValue(nameof(RTDailyOpen), ref fRTDailyOpen, value); }
        }
        bool fRTNoWorkingPeriod;
        public bool RTNoWorkingPeriod
        {
            get { return fRTNoWorkingPeriod; }
            set { SetPropertyValue(nameof(RTNoWorkingPeriod), ref fRTNoWorkingPeriod, value); }
        }
        int fRTFileToSend;
        /// <summary>
        /// The three file counters are plain ints with no range checks, so negative values are
        /// stored as given.
        /// </summary>
        public int RTFileToSend
        {
            get { return fRTFileToSend; }
            set { SetPropertyValue(nameof(RTFileToSend), ref fRTFileToSend, value); }
        }
        int fRTOldFileToSend;
        public int RTOldFileToSend
        {
            get { return fRTOldFileToSend; }
            set { SetPropertyValue(nameof(RTOldFileToSend), ref fRTOldFileToSend, value); }
        }
        int fRTFileRejected;
        public int RTFileRejected
        {
            get { return fRTFileRejected; }
            set { SetPropertyValue(nameof(RTFileRejected), ref fRTFileRejected, value); }
        }
        DateTime fRTExpiryCD;
        /// <summary>
        /// Not nullable, so an expiry that was never assigned is stored as DateTime.MinValue rather
        /// than NULL.
        /// </summary>
        public DateTime RTExpiryCD
        {
            get { return fRTExpiryCD; }
            set { SetPropertyValue(nameof(RTExpiryCD), ref fRTExpiryCD, value); }
        }
        DateTime fRTExpiryCA;
        public DateTime RTExpiryCA
        {
            get { return fRTExpiryCA; }
            set { SetPropertyValue(nameof(RTExpiryCA), ref fRTExpiryCA, value); }
        }
        char fRTTrainingMode;
        public char RTTrainingMode
        {
            get { return fRTTrainingMode; }
            set { SetPropertyValue(nameof(RTTrainingMode), ref fRTTrainingMode, value); }
        }
        DateTime fLastReadAttemptTime;
        /// <summary>
        /// Kept apart from ReadTime, so an attempt can be timestamped even when it produced no new
        /// status values.
        /// </summary>
        public DateTime LastReadAttemptTime
        {
            get { return fLastReadAttemptTime; }
            set { SetPropertyValue(nameof(LastReadAttemptTime), ref fLastReadAttemptTime, value); }
        }
        int fRTDeviceStatusId;
        /// <summary>
        /// The auto-numbered key sits mid-class; XPO finds it by the Key attribute, not by
        /// position, so field order does not affect the mapping.
        /// </summary>
        [Key(true)]
        public int RTDeviceStatusId
        {
            get { return fRTDeviceStatusId; }
            set { SetPropertyValue(nameof(RTDeviceStatusId), ref fRTDeviceStatusId, value); }
        }
        string fLastReadResultMessage;
        [Size(SizeAttribute.Unlimited)]
        public string LastReadResultMessage
        {
            get { return fLastReadResultMessage; }
            set { SetPropertyValue(nameof(LastReadResultMessage), ref fLastReadResultMessage, value); }
        }
        bool fIsUserDefined;
        /// <summary>
        /// IsUserDefined and IsTillMapDefined are plain flags stored as set; nothing in this class
        /// computes them.
        /// </summary>
        public bool IsUserDefined
        {
            get { return fIsUserDefined; }
            set { SetPropertyValue(nameof(IsUserDefined), ref fIsUserDefined, value); }
        }
        bool fIsTillMapDefined;
        public bool IsTillMapDefined
        {
            get { return fIsTillMapDefined; }
            set { SetPropertyValue(nameof(IsTillMapDefined), ref fIsTillMapDefined, value); }
        }
        DateTime fRTNextFiscalVisit;
        public DateTime RTNextFiscalVisit
        {
            get { return fRTNextFiscalVisit; }
            set { SetPropertyValue(nameof(RTNextFiscalVisit), ref fRTNextFiscalVisit, value); }
        }
        DateTime fRTActivationDate;
        public DateTime RTActivationDate
        {
            get { return fRTActivationDate; }
            set { SetPropertyValue(nameof(RTActivationDate), ref fRTActivationDate, value); }
        }
        DateTime fRTInstantLotteryActivationDate;
        public DateTime RTInstantLotteryActivationDate
        {
            get { return fRTInstantLotteryActivationDate; }
            set { SetPropertyValue(nameof(RTInstantLotteryActivationDate), ref fRTInstantLotteryActivationDate, value); }
        }
        int fRTPrinterDateTimeDifferance;
        /// <summary>
        /// Stored as a whole number with no unit carried in the type; the class neither computes
        /// nor checks it.
        /// </summary>
        public int RTPrinterDateTimeDifferance
        {
            get { return fRTPrinterDateTimeDifferance; }
            set { SetPropertyValue(nameof(RTPrinterDateTimeDifferance), ref fRTPrinterDateTimeDifferance, value); }
        }
        int fRTInstantLotteryAvailableCodesCount;
        public int RTInstantLotteryAvailableCodesCount
        {
            get { return fRTInstantLotteryAvailableCodesCount; }
            set { SetPropertyValue(nameof(RTInstantLotteryAvailableCodesCount), ref fRTInstantLotteryAvailableCodesCount, value); }
        }
        int fRTInstantLotteryVersion;
        public int RTInstantLotteryVersion
        {
            get { return fRTInstantLotteryVersion; }
            set { SetPropertyValue(nameof(RTInstantLotteryVersion), ref fRTInstantLotteryVersion, value); }
        }
        int fRTInstantLotteryResultCode;
        public int RTInstantLotteryResultCode
        {
            get { return fRTInstantLotteryResultCode; }
            set { SetPropertyValue(nameof(RTInstantLotteryResultCode), ref fRTInstantLotteryResultCode, value); }
        }
        string fRTInstantLotterySubErrorResultCode;
        /// <summary>
        /// With no Size attribute, this string and RTVatCodeActivation get the XPO default column
        /// length of 100 characters, unlike LastCommand.
        /// </summary>
        public string RTInstantLotterySubErrorResultCode
        {
            get { return fRTInstantLotterySubErrorResultCode; }
            set { SetPropertyValue(nameof(RTInstantLotterySubErrorResultCode), ref fRTInstantLotterySubErrorResultCode, value); }
        }
        string fRTVatCodeActivation;
        public string RTVatCodeActivation
        {
            get { return fRTVatCodeActivation; }
            set { SetPropertyValue(nameof(RTVatCodeActivation), ref fRTVatCodeActivation, value); }
        }
        int? fRTClosuresCount;
        /// <summary>
        /// Nullable, unlike the other counters, so a missing closure count is stored as NULL
        /// instead of 0, which keeps "unknown" apart from "none".
        /// </summary>
        public int? RTClosuresCount
        {
            get { return fRTClosuresCount; }
            set { SetPropertyValue(nameof(RTClosuresCount), ref fRTClosuresCount, value); }
        }

        public RTDeviceStatus(Session session) : base(session) { }
        /// <summary>
        /// XPO calls AfterConstruction only for objects created in code, not for rows loaded from
        /// the store, so defaults for a new status belong here.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
