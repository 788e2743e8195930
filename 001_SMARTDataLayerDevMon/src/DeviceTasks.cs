/*
 * Maps one row of a table that records a task run on one device. XPO loads and saves each property
 * through its backing field, and SetPropertyValue marks the object as changed so that the next
 * commit of its Session writes it. The row points to a Tasks object and a Devices object by
 * reference. It also keeps the run's result code and message, plus the step in progress and that
 * step's time.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;
    using DevExpress.Xpo.DB;
    using DevExpress.Data.Filtering;
    public  class DeviceTasks : XPLiteObject {
        int fDeviceTaskId;
        /// <summary>
        /// Key(true) lets the database generate this value on the first commit, so a new object
        /// holds 0 here until it is saved.
        /// </summary>
        [Key(true)]
        public int DeviceTaskId {
            get { return fDeviceTaskId; }
            set { SetPropertyValue<int>(nameof(DeviceTaskId), ref fDeviceTaskId, value); }
        }
        Tasks fTaskId;
        [Association("DeviceTasksReferencesTasks")]
        public Tasks TaskId {
            get { return fTaskId; }
            set { SetPropertyValue<Tasks>(nameof(TaskId), ref fTaskId, value); }
        }
        Devices fDeviceId;
        [Association("DeviceTasksReferencesDevices")]
        public Devices DeviceId {
            get { return fDeviceId; }
            set { SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value); }
        }
        string fResultCode;
        /// <summary>
        /// The column holds at most 10 characters, so a longer result code does not fit.
        /// </summary>
        [Size(10)]
        public string ResultCode {
            get { return fResultCode; }
            set { SetPropertyValue<string>(nameof(ResultCode), ref fResultCode, value); }
        }
        string fResultMessage;
        [Size(SizeAttribute.Unlimited)]
        public string ResultMessage {
            get { return fResultMessage; }
            set { SetPropertyValue<string>(nameof(ResultMessage), ref fResultMessage, value); }
        }
        /// <summary>
        /// Nullable, so a row can exist before any execution time is known; null is stored as a
        /// database NULL rather than as a date.
        /// </summary>
        DateTime? fExecutionTime;
        public DateTime? ExecutionTime {
            get { return fExecutionTime; }
            set { SetPropertyValue<DateTime?>(nameof(ExecutionTime), ref fExecutionTime, value); }
        }
        string fCurrentStep;
        [Size(500)]
        public string CurrentStep {
            get { return fCurrentStep; }
            set { SetPropertyValue<string>(nameof(CurrentStep), ref fCurrentStep, value); }
        }
        DateTime? fCurrentStepExecutionTime;
        public DateTime? CurrentStepExecutionTime {
            get { return fCurrentStepExecutionTime; }
            set { SetPropertyValue<DateTime?>(nameof(CurrentStepExecutionTime), ref fCurrentStepExecutionTime, value); }
        }
        public DeviceTasks(Session session) : base(session) { }
        /// <summary>
        /// XPO runs AfterConstruction only for objects created in code, not for rows loaded from
        /// the database; here it adds nothing to the base behaviour.
        /// </summary>
        public override void AfterConstruction() { base.AfterConstruction(); }
    }

}
