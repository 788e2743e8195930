/*
 * Maps an activity entry to a table through XPO. It holds free-text action and result, an owner
 * string, a creation time, and references to an AspNetUsers user and an Issues row. Setters go
 * through SetPropertyValue, so the owning Session records the changes.
 */
using System;
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class Activities : XPLiteObject {

        private int fActivityId;
        [Key(true)]
        public int ActivityId {
            get { return fActivityId; }
            set { SetPropertyValue<int>(nameof(ActivityId), ref fActivityId, value); }
        }
        private string fAction;
        [Size(1000)]
        public string Action {
            get { return fAction; }
            set { SetPropertyValue<string>(nameof(Action), ref fAction, value); }
        }
        private string fResult;
        [Size(1000)]
        public string Result {
            get { return fResult; }
            set { SetPropertyValue<string>(nameof(Result), ref fResult, value); }
        }
        private string fOwner;
        public string Owner {
            get { return fOwner; }
            set { SetPropertyValue<string>(nameof(Owner), ref fOwner, value); }
        }
        private AspNetUsers fUserId;
        /// <summary>
        /// Size(128) sets the width of the foreign-key column that holds the user's key, so that
        /// key must fit in 128 characters.
        /// </summary>
        [Size(128), Association("ActivitiesReferencesAspNetUsers")]
        public AspNetUsers UserId {
            get { return fUserId; }
            set { SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value); }
        }
        private DateTime fCreateTime;
        public DateTime CreateTime {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }
        private Issues fIssueId;
        /// <summary>
        /// The collection on Issues must use this same association name for XPO to pair the two
        /// ends.
        /// </summary>
        [Association("ActivitiesReferencesIssues")]
        public Issues IssueId {
            get { return fIssueId; }
            set { SetPropertyValue<Issues>(nameof(IssueId), ref fIssueId, value); }
        }

        public Activities(Session session) : base(session) { }
        public override void AfterConstruction() { base.AfterConstruction(); }
    }
}
