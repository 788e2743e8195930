/*
 * Maps a table whose only column is a date that serves as its key.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon
{
    public class Time : XPLiteObject
    {
        DateTime fPK_Date;
        public Time(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        /// <summary>
        /// This is Key without true, so the value is not generated. The caller sets PK_Date before
        /// saving, and two objects with the same date clash on the key.
        /// </summary>
        [Key]
        public DateTime PK_Date
        {
            get { return fPK_Date; }
            set { SetPropertyValue<DateTime>(nameof(PK_Date), ref fPK_Date, value); }
        }
    }

}
