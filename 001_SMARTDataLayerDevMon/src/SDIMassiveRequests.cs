/*
 * Persists a batch request: an identifier, the companies it covers as one unbounded text value,
 * the request file bytes and their name, the latest status code and message with the time of that
 * message, and a date range. Every date is nullable, so a missing range bound, or a request with
 * no message yet, is stored as NULL rather than as a placeholder date. Nothing here builds the
 * file or changes the status.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon {
    public class SDIMassiveRequests : XPLiteObject {
        int fPendingSDIRequestId;
        /// <summary>
        /// The key is auto-numbered by XPO and is separate from RequestId, which is an ordinary
        /// string column.
        /// </summary>
        [Key(true)]
        public int PendingSDIRequestId {
            get { return fPendingSDIRequestId; }
            set { SetPropertyValue(nameof(PendingSDIRequestId), ref fPendingSDIRequestId, value); }
        }
        [Size(100)]
        string fRequestId;
        public string RequestId {
            get { return fRequestId; }
            set { SetPropertyValue(nameof(RequestId), ref fRequestId, value); }
        }
        string fCompanies;
        /// <summary>
        /// All companies share one unlimited text column, so the list's format is whatever the
        /// writer chose; the class neither splits nor validates it.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string Companies {
            get { return fCompanies; }
            set { SetPropertyValue(nameof(Companies), ref fCompanies, value); }
        }
        byte[] fRequestFile;
        public byte[] RequestFile {
            get { return fRequestFile; }
            set { SetPropertyValue(nameof(RequestFile), ref fRequestFile, value); }
        }
        [Size(100)]
        string fFileName;
        public string FileName {
            get { return fFileName; }
            set { SetPropertyValue(nameof(FileName), ref fFileName, value); }
        }
        [Size(100)]
        string fStatusCode;
        public string StatusCode {
            get { return fStatusCode; }
            set { SetPropertyValue(nameof(StatusCode), ref fStatusCode, value); }
        }
        string fStatusMessage;
        [Size(500)]
        public string StatusMessage {
            get { return fStatusMessage; }
            set { SetPropertyValue(nameof(StatusMessage), ref fStatusMessage, value); }
        }
        DateTime? fLatestMessageTime;
        public DateTime? LatestMessageTime {
            get { return fLatestMessageTime; }
            set { SetPropertyValue(nameof(LatestMessageTime), ref fLatestMessageTime, value); }
        }
        DateTime? fDateFrom;
        public DateTime? DateFrom {
            get { return fDateFrom; }
            set { SetPropertyValue(nameof(DateFrom), ref fDateFrom, value); }
        }
        DateTime? fDateTo;
        public DateTime? DateTo {
            get { return fDateTo; }
            set { SetPropertyValue(nameof(DateTo), ref fDateTo, value); }
        }

        public SDIMassiveRequests(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
