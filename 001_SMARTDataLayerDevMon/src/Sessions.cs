/*
 * Persists one client session record: the store and cash register it ran on, the server and local
 * clocks, the client's operating system, IP and app version, the employee, operation and module
 * involved, the transfer time, and the operator and register day states. Unlike RTDayChecks, it
 * holds StoreId as a plain int instead of a Stores association, so XPO sets up no reference link
 * and does not check that the store exists. All values are stored as given.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon {
    public class Sessions : XPLiteObject {
        int fSessionId;
        [Key(true)]
        public int SessionId {
            get { return fSessionId; }
            set { SetPropertyValue(nameof(SessionId), ref fSessionId, value); }
        }
        int fStoreId;
        public int StoreId {
            get { return fStoreId; }
            set { SetPropertyValue(nameof(StoreId), ref fStoreId, value); }
        }
        byte fCashRegister;
        /// <summary>
        /// A byte limits the register number to 0–255; a larger int needs a cast that wraps in
        /// unchecked code and throws in checked code.
        /// </summary>
        public byte CashRegister {
            get { return fCashRegister; }
            set { SetPropertyValue(nameof(CashRegister), ref fCashRegister, value); }
        }
        DateTime fServerTime;
        /// <summary>
        /// ServerTime and LocalTime are separate clock columns; the class stores both as given and
        /// computes no offset between them.
        /// </summary>
        public DateTime ServerTime {
            get { return fServerTime; }
            set { SetPropertyValue(nameof(ServerTime), ref fServerTime, value); }
        }
        DateTime fLocalTime;
        public DateTime LocalTime {
            get { return fLocalTime; }
            set { SetPropertyValue(nameof(LocalTime), ref fLocalTime, value); }
        }
        string fOperatingSystem;
        [Size(500)]
        public string OperatingSystem {
            get { return fOperatingSystem; }
            set { SetPropertyValue(nameof(OperatingSystem), ref fOperatingSystem, value); }
        }
        string fIP;
        [Size(500)]
        public string IP {
            get { return fIP; }
            set { SetPropertyValue(nameof(IP), ref fIP, value); }
        }
        string fAppVersion;
        [Size(500)]
        public string AppVersion {
            get { return fAppVersion; }
            set { SetPropertyValue(nameof(AppVersion), ref fAppVersion, value); }
        }
        Guid fEmployeeId;
        /// <summary>
        /// A Guid rather than an association, so no employee object is loaded; an unset id is
        /// Guid.Empty.
        /// </summary>
        public Guid EmployeeId {
            get { return fEmployeeId; }
            set { SetPropertyValue(nameof(EmployeeId), ref fEmployeeId, value); }
        }
        string fOperationId;
        /// <summary>
        /// With no Size attribute, OperationId and Module get the XPO default length of 100
        /// characters.
        /// </summary>
        public string OperationId {
            get { return fOperationId; }
            set { SetPropertyValue(nameof(OperationId), ref fOperationId, value); }
        }
        string fModule;
        public string Module {
            get { return fModule; }
            set { SetPropertyValue(nameof(Module), ref fModule, value); }
        }
        DateTime fTransferTime;
        public DateTime TransferTime {
            get { return fTransferTime; }
            set { SetPropertyValue(nameof(TransferTime), ref fTransferTime, value); }
        }
        char fOperatorDayState;
        /// <summary>
        /// Each day state is a single character; a state that was never set is '\0'.
        /// </summary>
        public char OperatorDayState {
            get { return fOperatorDayState; }
            set { SetPropertyValue(nameof(OperatorDayState), ref fOperatorDayState, value); }
        }
        char fCashRegisterDayState;
        public char CashRegisterDayState {
            get { return fCashRegisterDayState; }
            set { SetPropertyValue(nameof(CashRegisterDayState), ref fCashRegisterDayState, value); }
        }

        public Sessions(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
