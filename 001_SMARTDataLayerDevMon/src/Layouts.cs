/*
 * Persistent record of a saved layout: the serialized layout text in Content, the form it belongs
 * to, the owning user, a layout name, a default flag and the time it was last written. The class
 * only holds and persists these values and sets none of them itself. Callers therefore assign
 * LastUpdateTime and DefaultLayout when they save.
 */
namespace SMART.DataLayer.DevMon
{
    using System;
    using DevExpress.Xpo;

    public class Layouts : XPLiteObject
    {
        public Layouts(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Place your initialization code here.
        }
        int fLayoutId;
        /// <summary>
        /// Generated by the database on first save.
        /// </summary>
        [Key(true)]
        public int LayoutId
        {
            get { return fLayoutId; }
            set { SetPropertyValue<int>(nameof(LayoutId), ref fLayoutId, value); }
        }

        string fFormName;
        public string FormName
        {
            get { return fFormName; }
            set { SetPropertyValue<string>(nameof(FormName), ref fFormName, value); }
        }

        AspNetUsers fUserId;
        /// <summary>
        /// Size(128) sets the width of the foreign-key column that holds the user's key. The
        /// association name pairs this reference with a collection on AspNetUsers.
        /// </summary>
        [Size(128)]
        [Association(@"LayoutsReferencesAspNetUsers")]
        public AspNetUsers UserId
        {
            get { return fUserId; }
            set { SetPropertyValue<AspNetUsers>(nameof(UserId), ref fUserId, value); }
        }

        string fContent;
        [Size(SizeAttribute.Unlimited)]
        public string Content
        {
            get { return fContent; }
            set { SetPropertyValue<string>(nameof(Content), ref fContent, value); }
        }

        DateTime fLastUpdateTime;
        public DateTime LastUpdateTime
        {
            get { return fLastUpdateTime; }
            set { SetPropertyValue<DateTime>(nameof(LastUpdateTime), ref fLastUpdateTime, value); }
        }

        string fLayoutName;
        public string LayoutName
        {
            get { return fLayoutName; }
            set { SetPropertyValue<string>(nameof(LayoutName), ref fLayoutName, value); }
        }

        bool fDefaultLayout;
        public bool DefaultLayout
        {
            get { return fDefaultLayout; }
            set { SetPropertyValue<bool>(nameof(DefaultLayout), ref fDefaultLayout, value); }
        }

    }
}
