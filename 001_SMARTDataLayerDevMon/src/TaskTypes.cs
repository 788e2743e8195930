/*
 * Maps a task-type lookup row with a generated key, a code and a name, and exposes the Tasks rows
 * that reference it through the shared association name.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon
{
    public class TaskTypes : XPLiteObject
    {
        int fTaskTypeId;
        string fCode;
        string fName;
        public TaskTypes(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Key(true)]
        public int TaskTypeId
        {
            get { return fTaskTypeId; }
            set { SetPropertyValue<int>(nameof(TaskTypeId), ref fTaskTypeId, value); }
        }
        [Size(50)]
        public string Code
        {
            get { return fCode; }
            set { SetPropertyValue<string>(nameof(Code), ref fCode, value); }
        }
        /// <summary>
        /// No Size attribute is set, so Name gets XPO's default string column length.
        /// </summary>
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
        }

        /// <summary>
        /// This collection is not Aggregated, so deleting a task type does not delete its tasks.
        /// </summary>
        [Association("TasksReferencesTaskTypes")]
        public XPCollection<Tasks> TasksCollection
        {
            get { return GetCollection<Tasks>(nameof(TasksCollection)); }
        }
    }

}
