/*
 * Lookup table of issue categories, keyed by a three-character code. Each row carries a name, a
 * severity that is indexed for lookups, and a level. It also lists the Issues that point to it,
 * paired through the association name both sides share.
 */
namespace SMART.DataLayer.DevMon
{
    using DevExpress.Xpo;

    public class IssueTypes : XPLiteObject
    {
        public IssueTypes(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        string fIssueTypeId;
        /// <summary>
        /// Plain [Key] without true means the code is not generated, so it must be set before
        /// saving. Issues.IssueTypeId uses the same size of 3 for its foreign key.
        /// </summary>
        [Key]
        [Size(3)]
        public string IssueTypeId
        {
            get { return fIssueTypeId; }
            set { SetPropertyValue<string>(nameof(IssueTypeId), ref fIssueTypeId, value); }
        }

        string fName;
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
        }

        byte fSeverity;
        [Indexed(Name = @"IX_IssueTypes")]
        public byte Severity
        {
            get { return fSeverity; }
            set { SetPropertyValue<byte>(nameof(Severity), ref fSeverity, value); }
        }
        string fIssueLevel;
        public string IssueLevel
        {
            get { return fIssueLevel; }
            set { SetPropertyValue<string>(nameof(IssueLevel), ref fIssueLevel, value); }
        }
        [Association(@"IssuesReferencesIssueTypes")]
        public XPCollection<Issues> IssuesCollection { get { return GetCollection<Issues>(nameof(IssuesCollection)); } }
    }
}
