/*
 * Maps one visitor-count record to a database row through XPO. Each row ties a Stores object to a
 * date and an entrance number, and it holds the in and out counts and an IP address string. The
 * object lives in the Session passed to its constructor. Each setter goes through
 * SetPropertyValue, so the Session sees the change when it next commits.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon
{
    public class StoreVisitors : XPLiteObject
    {
        int fStoreVisitorId;
        Stores fStoreId;
        DateTime fDate;
        short fCountIn;
        short fCountOut;
        short fEntranceNumber;
        string fIpAddress;

        public StoreVisitors(Session session)
            : base(session)
        {
        }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        [Key(true)]
        public int StoreVisitorId
        {
            get { return fStoreVisitorId; }
            set { SetPropertyValue<int>(nameof(StoreVisitorId), ref fStoreVisitorId, value); }
        }

        /// <summary>
        /// This is a composite unique index on StoreId, Date and EntranceNumber. A second row for
        /// the same store with the same Date value and entrance 1 is rejected by the database on
        /// commit, while a row for entrance 2 at that moment is accepted.
        /// </summary>
        [Indexed(nameof(Date), nameof(EntranceNumber), Name = "IX_StoreVisitors", Unique = true)]
        [Association("StoreVisitorsReferencesStores")]
        public Stores StoreId
        {
            get { return fStoreId; }
            set { SetPropertyValue<Stores>(nameof(StoreId), ref fStoreId, value); }
        }
        public DateTime Date
        {
            get { return fDate; }
            set { SetPropertyValue<DateTime>(nameof(Date), ref fDate, value); }
        }
        public short CountIn
        {
            get { return fCountIn; }
            set { SetPropertyValue<short>(nameof(CountIn), ref fCountIn, value); }
        }
        public short CountOut
        {
            get { return fCountOut; }
            set { SetPropertyValue<short>(nameof(CountOut), ref fCountOut, value); }
        }
        public short EntranceNumber
        {
            get { return fEntranceNumber; }
            set { SetPropertyValue<short>(nameof(EntranceNumber), ref fEntranceNumber, value); }
        }
        public string IpAddress
        {
            get { return fIpAddress; }
            set { SetPropertyValue<string>(nameof(IpAddress), ref fIpAddress, value); }
        }
    }

}
