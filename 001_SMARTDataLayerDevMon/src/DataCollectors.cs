/*
 * Persistent data collector row: a name, a web-service address of up to 500 characters, a send
 * interval, a three-character type and an owning account. The devices that reference a collector
 * are exposed as a lazily loaded collection.
 */
namespace SMART.DataLayer.DevMon {
    using System;
    using DevExpress.Xpo;
    
    
    public class DataCollectors : XPLiteObject {
        
        private int fDataCollectorId;
        
        private string fName;
        
        private string fWSAddress;
        
        private int fSendInterval;
        
        private Accounts fAccountId;
        
        private string fType;
        
        public DataCollectors(DevExpress.Xpo.Session session) : 
                base(session) {
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        
        [Key(true)]
        public int DataCollectorId {
            get {
                return this.fDataCollectorId;
            }
            set {
                SetPropertyValue<int>("DataCollectorId", ref this.fDataCollectorId, value);
            }
        }
        
        /// <summary>
        /// There is no Size attribute, so XPO maps this string at its default length of 100
        /// characters.
        /// </summary>
        public string Name {
            get {
                return this.fName;
            }
            set {
                SetPropertyValue<string>("Name", ref this.fName, value);
            }
        }
        
        [Size(500)]
        public string WSAddress {
            get {
                return this.fWSAddress;
            }
            set {
                SetPropertyValue<string>("WSAddress", ref this.fWSAddress, value);
            }
        }
        
        /// <summary>
        /// Stored as a bare integer; this file gives it no unit or range.
        /// </summary>
        public int SendInterval {
            get {
                return this.fSendInterval;
            }
            set {
                SetPropertyValue<int>("SendInterval", ref this.fSendInterval, value);
            }
        }
        
        /// <summary>
        /// Many-to-one side of the account association. Despite the property name, it holds the
        /// Accounts object itself, not its numeric key.
        /// </summary>
        [Association("DataCollectorsReferencesAccounts")]
        public Accounts AccountId {
            get {
                return this.fAccountId;
            }
            set {
                SetPropertyValue<Accounts>("AccountId", ref this.fAccountId, value);
            }
        }
        
        [Size(3)]
        public string Type {
            get {
                return this.fType;
            }
            set {
                SetPropertyValue<string>("Type", ref this.fType, value);
            }
        }
        
        /// <summary>
        /// Filled from the Devices rows whose collector reference points here. It is not marked
        /// Aggregated, so those devices are not deleted along with the collector.
        /// </summary>
        [Association("DevicesReferencesDataCollectors")]
        public XPCollection<Devices> DevicesCollection {
            get {
                return GetCollection<Devices>("DevicesCollection");
            }
        }
    }
}
