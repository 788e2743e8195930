/*
 * Maps a scheduled task row: a reference to a TaskTypes row, creation and start times, a free-form
 * parameter string, a begin and end hour, and a description. It also exposes the DeviceTasks rows
 * linked to it. The TaskTypeId reference and TaskTypes.TasksCollection share one association name,
 * so they are two views of the same foreign key.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon
{
    public class Tasks : XPLiteObject
    {
        int fTaskId;
        TaskTypes fTaskTypeId;
        DateTime fCreateTime;
        DateTime fStartTime;
        string fTaskParameters;
        int fBeginHour;
        int fEndHour;
        string fTaskDescription;
        public Tasks(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Key(true)]
        public int TaskId
        {
            get { return fTaskId; }
            set { SetPropertyValue<int>(nameof(TaskId), ref fTaskId, value); }
        }

        [Association("TasksReferencesTaskTypes")]
        public TaskTypes TaskTypeId
        {
            get { return fTaskTypeId; }
            set { SetPropertyValue<TaskTypes>(nameof(TaskTypeId), ref fTaskTypeId, value); }
        }
        public DateTime CreateTime
        {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }
        public DateTime StartTime
        {
            get { return fStartTime; }
            set { SetPropertyValue<DateTime>(nameof(StartTime), ref fStartTime, value); }
        }
        /// <summary>
        /// Unlimited size maps to a large text column, so parameter strings of any length are
        /// stored.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string TaskParameters
        {
            get { return fTaskParameters; }
            set { SetPropertyValue<string>(nameof(TaskParameters), ref fTaskParameters, value); }
        }
        /// <summary>
        /// BeginHour and EndHour are plain ints with no range or order check here. Values outside 0
        /// to 23, or a BeginHour above EndHour, are stored exactly as set.
        /// </summary>
        public int BeginHour
        {
            get { return fBeginHour; }
            set { SetPropertyValue<int>(nameof(BeginHour), ref fBeginHour, value); }
        }
        public int EndHour
        {
            get { return fEndHour; }
            set { SetPropertyValue<int>(nameof(EndHour), ref fEndHour, value); }
        }

        /// <summary>
        /// This collection is not Aggregated, so deleting a task does not delete its DeviceTasks
        /// rows along with it.
        /// </summary>
        [Association("DeviceTasksReferencesTasks")]
        public XPCollection<DeviceTasks> DeviceTasksCollection
        {
            get { return GetCollection<DeviceTasks>(nameof(DeviceTasksCollection)); }
        }
        public string TaskDescription
        {
            get { return fTaskDescription; }
            set { SetPropertyValue<string>(nameof(TaskDescription), ref fTaskDescription, value); }
        }
    }

}
