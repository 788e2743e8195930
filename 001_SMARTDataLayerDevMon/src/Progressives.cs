/*
 * Persists a counter row owned by an account and identified in its own columns by a table label
 * and a year, holding the current count and a maximum. The class only stores these values;
 * incrementing Counter and checking it against MaxCount are left to the code that uses it.
 */
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    public class Progressives : XPLiteObject {
        int fProgressiveId;
        [Key(true)]
        public int ProgressiveId {
            get { return fProgressiveId; }
            set { SetPropertyValue(nameof(ProgressiveId), ref fProgressiveId, value); }
        }
        Accounts fAccountId;
        [Association("ProgressivesReferencesAccounts")]
        public Accounts AccountId {
            get { return fAccountId; }
            set { SetPropertyValue(nameof(AccountId), ref fAccountId, value); }
        }
        string fKeyTable;
        [Size(50)]
        public string KeyTable {
            get { return fKeyTable; }
            set { SetPropertyValue(nameof(KeyTable), ref fKeyTable, value); }
        }
        /// <summary>
        /// A short holds values up to 32767, enough for four-digit years.
        /// </summary>
        short fKeyYear;
        public short KeyYear {
            get { return fKeyYear; }
            set { SetPropertyValue(nameof(KeyYear), ref fKeyYear, value); }
        }
        int fCounter;
        public int Counter {
            get { return fCounter; }
            set { SetPropertyValue(nameof(Counter), ref fCounter, value); }
        }
        int fMaxCount;
        public int MaxCount {
            get { return fMaxCount; }
            set { SetPropertyValue(nameof(MaxCount), ref fMaxCount, value); }
        }

        public Progressives(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
