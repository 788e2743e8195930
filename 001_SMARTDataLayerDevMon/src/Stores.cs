/*
 * Maps a store row through XPO: its address, contact and location columns, its references to a
 * company, a country and a brand, and the collections of rows that point back at the store. XPO
 * pairs each reference and collection with the matching property on the other class by association
 * name, so the name strings on both sides must stay identical. Every collection here is
 * Aggregated, so deleting a store also deletes its devices, user links, day headers, checks,
 * histories, ERP results and visitor counts. Setters go through SetPropertyValue, so the owning
 * Session tracks changes until commit.
 */
using DevExpress.Xpo;
using System;

namespace SMART.DataLayer.DevMon
{
    public class Stores : XPLiteObject
    {
        int fStoreId;
        string fCode;
        string fExternalCode;
        string fName;
        Companies fCompanyId;
        string fStreetName;
        string fStreetNumber;
        string fPostalCode;
        string fCity;
        string fRegionCode;
        Countries fCountryId;
        string fTel;
        string fEmail;
        string fBusinessHours;
        decimal fLocationLat;
        decimal fLocationLong;
        DateTime fCreateTime;
        DateTime fDisableTime;
        Brands fBrandId;
        DateTime? fERPXYApiLastDownload;

        public Stores(Session session)
            : base(session)
        {
        }
        /// <summary>
        /// XPO calls this only for objects created in code, not for objects loaded from the
        /// database, so default values for new stores belong after the base call.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }
        /// <summary>
        /// Computed on each read and never stored: Name, a dash, then Code. Name "Main" and Code
        /// "S01" give "Main-S01", and two null values give just "-".
        /// </summary>
        [NonPersistent]
        public string Description { get { return Name + "-" + Code; } }

        /// <summary>
        /// Key(true) makes the database generate the identifier when the new object is first saved.
        /// Until that commit the property reads 0.
        /// </summary>
        [Key(true)]
        public int StoreId
        {
            get { return fStoreId; }
            set { SetPropertyValue<int>(nameof(StoreId), ref fStoreId, value); }
        }
        /// <summary>
        /// The column holds at most ten characters, and Code also appears in Description.
        /// </summary>
        [Size(10)]
        public string Code
        {
            get { return fCode; }
            set { SetPropertyValue<string>(nameof(Code), ref fCode, value); }
        }
        [Size(500)]
        public string ExternalCode
        {
            get { return fExternalCode; }
            set { SetPropertyValue<string>(nameof(ExternalCode), ref fExternalCode, value); }
        }
        [Size(500)]
        public string Name
        {
            get { return fName; }
            set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
        }

        /// <summary>
        /// This is the reference side of an association, and its name must match the collection on
        /// Companies. The column stores the company's key.
        /// </summary>
        [Association("StoresReferencesCompanies")]
        public Companies CompanyId
        {
            get { return fCompanyId; }
            set { SetPropertyValue<Companies>(nameof(CompanyId), ref fCompanyId, value); }
        }
        [Size(500)]
        public string StreetName
        {
            get { return fStreetName; }
            set { SetPropertyValue<string>(nameof(StreetName), ref fStreetName, value); }
        }
        [Size(50)]
        public string StreetNumber
        {
            get { return fStreetNumber; }
            set { SetPropertyValue<string>(nameof(StreetNumber), ref fStreetNumber, value); }
        }
        [Size(50)]
        public string PostalCode
        {
            get { return fPostalCode; }
            set { SetPropertyValue<string>(nameof(PostalCode), ref fPostalCode, value); }
        }
        [Size(500)]
        public string City
        {
            get { return fCity; }
            set { SetPropertyValue<string>(nameof(City), ref fCity, value); }
        }
        [Size(5)]
        public string RegionCode
        {
            get { return fRegionCode; }
            set { SetPropertyValue<string>(nameof(RegionCode), ref fRegionCode, value); }
        }
        [Association("StoresReferencesCountries")]
        public Countries CountryId
        {
            get { return fCountryId; }
            set { SetPropertyValue<Countries>(nameof(CountryId), ref fCountryId, value); }
        }
        [Size(500)]
        public string Tel
        {
            get { return fTel; }
            set { SetPropertyValue<string>(nameof(Tel), ref fTel, value); }
        }
        [Size(500)]
        public string Email
        {
            get { return fEmail; }
            set { SetPropertyValue<string>(nameof(Email), ref fEmail, value); }
        }
        [Size(1000)]
        public string BusinessHours
        {
            get { return fBusinessHours; }
            set { SetPropertyValue<string>(nameof(BusinessHours), ref fBusinessHours, value); }
        }
        /// <summary>
        /// Latitude and longitude are plain decimals with no range check here, so any value the
        /// caller sets is stored as given.
        /// </summary>
        public decimal LocationLat
        {
            get { return fLocationLat; }
            set { SetPropertyValue<decimal>(nameof(LocationLat), ref fLocationLat, value); }
        }
        public decimal LocationLong
        {
            get { return fLocationLong; }
            set { SetPropertyValue<decimal>(nameof(LocationLong), ref fLocationLong, value); }
        }
        public DateTime CreateTime
        {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }
        /// <summary>
        /// The property is non-nullable, so an unset disable time reads as DateTime.MinValue rather
        /// than null. ERPXYApiLastDownload below is nullable and stays null until it is assigned.
        /// </summary>
        public DateTime DisableTime
        {
            get { return fDisableTime; }
            set { SetPropertyValue<DateTime>(nameof(DisableTime), ref fDisableTime, value); }
        }

        [Association("StoresReferencesBrands")]
        public Brands BrandId
        {
            get { return fBrandId; }
            set { SetPropertyValue<Brands>(nameof(BrandId), ref fBrandId, value); }
        }
        public DateTime? ERPXYApiLastDownload
        {
            get { return fERPXYApiLastDownload; }
            set { SetPropertyValue<DateTime?>(nameof(ERPXYApiLastDownload), ref fERPXYApiLastDownload, value); }
        }
        /// <summary>
        /// GetCollection creates the collection on first access and loads the Devices rows whose
        /// association reference points at this store. Because it is Aggregated, those rows are
        /// deleted together with the store.
        /// </summary>
        [Association("DevicesReferencesStores"), Aggregated]
        public XPCollection<Devices> DevicesCollection
        {
            get { return GetCollection<Devices>(nameof(DevicesCollection)); }
        }
        [Association("UserStoresReferencesStores"), Aggregated]
        public XPCollection<UserStores> UserStoresCollection
        {
            get { return GetCollection<UserStores>(nameof(UserStoresCollection)); }
        }

        [Association("DeviceDayHeadersReferencesStores"), Aggregated]
        public XPCollection<DeviceDayHeaders> DeviceDayHeadersCollection
        {
            get { return GetCollection<DeviceDayHeaders>(nameof(DeviceDayHeadersCollection)); }
        }

        [Association("RTDayChecksReferencesStores"), Aggregated]
        public XPCollection<RTDayChecks> RTDayChecksCollection
        {
            get { return GetCollection<RTDayChecks>(nameof(RTDayChecksCollection)); }
        }

        [Association("AEDeviceDayHeadersReferencesStores"), Aggregated]
        public XPCollection<AEDeviceDayHeaders> AEDeviceDayHeadersCollection
        {
            get { return GetCollection<AEDeviceDayHeaders>(nameof(AEDeviceDayHeadersCollection)); }
        }

        /// <summary>
        /// DeviceHistory has two separate associations to this class. This collection and
        /// DeviceHistoriesOldStoreId below each pair with a different Stores reference on
        /// DeviceHistory, so one history row can point at two stores and appear in the matching
        /// collection of each.
        /// </summary>
        [Association("DeviceHistoryReferencesStores"), Aggregated]
        public XPCollection<DeviceHistory> DeviceHistories
        {
            get { return GetCollection<DeviceHistory>(nameof(DeviceHistories)); }
        }

        [Association("ERPHeaderResultReferencesStores"), Aggregated]
        public XPCollection<ERPHeaderResult> ERPHeaderResults
        {
            get { return GetCollection<ERPHeaderResult>(nameof(ERPHeaderResults)); }
        }

        [Association("ERPFiscalDayHeadersReferencesStores"), Aggregated]
        public XPCollection<ERPFiscalDayHeaders> ERPFiscalDayHeadersCollection
        {
            get { return GetCollection<ERPFiscalDayHeaders>(nameof(ERPFiscalDayHeadersCollection)); }
        }

        [Association("DeviceHistoryReferencesStoresOldStoreId"), Aggregated]
        public XPCollection<DeviceHistory> DeviceHistoriesOldStoreId
        {
            get { return GetCollection<DeviceHistory>(nameof(DeviceHistoriesOldStoreId)); }
        }

        /// <summary>
        /// Counterpart of StoreVisitors.StoreId. Because it is Aggregated, removing a store also
        /// removes its visitor counts.
        /// </summary>
        [Association("StoreVisitorsReferencesStores"), Aggregated]
        public XPCollection<StoreVisitors> StoreVisitorsCollection
        {
            get { return GetCollection<StoreVisitors>(nameof(StoreVisitorsCollection)); }
        }

    }
}
