/*
 * Maps an account record to a table through XPO. It holds identity and contact fields, an address
 * with a country reference, consent flags, timestamps, per-account SMTP mail settings and two
 * nullable notification times. It is the parent end of nine one-to-many associations (alerts,
 * logs, users, companies, data collectors, licenses, progressives, settings, brands). None of
 * these is aggregated, so deleting an account does not cascade to them through XPO. Two indexes
 * cover the fiscal code: a plain one and a unique composite one with IsLegalPerson. All writes go
 * through SetPropertyValue, so the owning Session tracks them.
 */
using System;
using DevExpress.Xpo;

namespace SMART.DataLayer.DevMon {
    /// <summary>
    /// Adds a non-unique index on FiscalCode alone, separate from the unique composite index
    /// declared on the property itself.
    /// </summary>
    [Indices("FiscalCode")]
    public class Accounts : XPLiteObject {

        private int fAccountId;
        [Key(true)]
        public int AccountId {
            get { return fAccountId; }
            set { SetPropertyValue<int>(nameof(AccountId), ref fAccountId, value); }
        }
        private string fExternalCode;
        [Size(500)]
        public string ExternalCode {
            get { return fExternalCode; }
            set { SetPropertyValue<string>(nameof(ExternalCode), ref fExternalCode, value); }
        }
        private string fFirstName;
        /// <summary>
        /// The index name is given explicitly, so XPO uses it as written instead of deriving one.
        /// Renaming it produces a differently named index when the schema is updated.
        /// </summary>
        [Indexed(Name = "IX_Contacts_FirstName"), Size(400)]
        public string FirstName {
            get { return fFirstName; }
            set { SetPropertyValue<string>(nameof(FirstName), ref fFirstName, value); }
        }
        private string fLastName;
        [Indexed(Name = "IX_Contacts_LastName"), Size(400)]
        public string LastName {
            get { return fLastName; }
            set { SetPropertyValue<string>(nameof(LastName), ref fLastName, value); }
        }
        private string fVatCode;
        [Size(500)]
        public string VatCode {
            get { return fVatCode; }
            set { SetPropertyValue<string>(nameof(VatCode), ref fVatCode, value); }
        }
        private string fFiscalCode;
        /// <summary>
        /// The unique index spans FiscalCode together with IsLegalPerson. For example, (ABC, true)
        /// and (ABC, false) can coexist, but a second (ABC, true) breaks the constraint when it is
        /// saved.
        /// </summary>
        [Indexed("IsLegalPerson", Unique = true, Name = "IX_Contacts_FiscalCode_Unique"), Size(50)]
        public string FiscalCode {
            get { return fFiscalCode; }
            set { SetPropertyValue<string>(nameof(FiscalCode), ref fFiscalCode, value); }
        }
        private string fStreetName;
        [Size(500)]
        public string StreetName {
            get { return fStreetName; }
            set { SetPropertyValue<string>(nameof(StreetName), ref fStreetName, value); }
        }
        private string fStreetNumber;
        [Size(50)]
        public string StreetNumber {
            get { return fStreetNumber; }
            set { SetPropertyValue<string>(nameof(StreetNumber), ref fStreetNumber, value); }
        }
        private string fApartmentNumber;
        [Size(50)]
        public string ApartmentNumber {
            get { return fApartmentNumber; }
            set { SetPropertyValue<string>(nameof(ApartmentNumber), ref fApartmentNumber, value); }
        }
        private string fPostalCode;
        [Size(50)]
        public string PostalCode {
            get { return fPostalCode; }
            set { SetPropertyValue<string>(nameof(PostalCode), ref fPostalCode, value); }
        }
        private string fCity;
        [Size(500)]
        public string City {
            get { return fCity; }
            set { SetPropertyValue<string>(nameof(City), ref fCity, value); }
        }
        private string fRegionCode;
        /// <summary>
        /// The column allows only 5 characters.
        /// </summary>
        [Size(5)]
        public string RegionCode {
            get { return fRegionCode; }
            set { SetPropertyValue<string>(nameof(RegionCode), ref fRegionCode, value); }
        }
        private Countries fCountryId;
        /// <summary>
        /// The country reference is the foreign key side of the association on Countries, and it
        /// gets its own named index for lookups by country.
        /// </summary>
        [Association("AccountsReferencesCountries"), Indexed(Name = "iCountryId_Contacts")]
        public Countries CountryId {
            get { return fCountryId; }
            set { SetPropertyValue<Countries>(nameof(CountryId), ref fCountryId, value); }
        }
        private string fTel;
        [Size(500)]
        public string Tel {
            get { return fTel; }
            set { SetPropertyValue<string>(nameof(Tel), ref fTel, value); }
        }
        private string fMobile;
        [Size(500)]
        public string Mobile {
            get { return fMobile; }
            set { SetPropertyValue<string>(nameof(Mobile), ref fMobile, value); }
        }
        private string fEmail;
        [Size(500)]
        public string Email {
            get { return fEmail; }
            set { SetPropertyValue<string>(nameof(Email), ref fEmail, value); }
        }
        private DateTime fCreateTime;
        public DateTime CreateTime {
            get { return fCreateTime; }
            set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
        }
        private DateTime fLastUpdateTime;
        /// <summary>
        /// Indexed for queries that filter or sort by this time. The property never updates itself,
        /// so callers must set it whenever they change the record.
        /// </summary>
        [Indexed(Name = "IX_Contacts_LastUpdateTime")]
        public DateTime LastUpdateTime {
            get { return fLastUpdateTime; }
            set { SetPropertyValue<DateTime>(nameof(LastUpdateTime), ref fLastUpdateTime, value); }
        }
        private string fNotes;
        [Size(1000)]
        public string Notes {
            get { return fNotes; }
            set { SetPropertyValue<string>(nameof(Notes), ref fNotes, value); }
        }
        private bool fIsLegalPerson;
        /// <summary>
        /// IsLegalPerson is part of the unique fiscal-code index, so flipping it can make a save
        /// fail if the other combination already exists.
        /// </summary>
        public bool IsLegalPerson {
            get { return fIsLegalPerson; }
            set { SetPropertyValue<bool>(nameof(IsLegalPerson), ref fIsLegalPerson, value); }
        }
        private DateTime fReceiveTime;
        public DateTime ReceiveTime {
            get { return fReceiveTime; }
            set { SetPropertyValue<DateTime>(nameof(ReceiveTime), ref fReceiveTime, value); }
        }
        /// <summary>
        /// The three consent flags start as false on a new account, because AfterConstruction
        /// assigns no defaults.
        /// </summary>
        private bool fAuthMarketingNotifications;
        public bool AuthMarketingNotifications {
            get { return fAuthMarketingNotifications; }
            set { SetPropertyValue<bool>(nameof(AuthMarketingNotifications), ref fAuthMarketingNotifications, value); }
        }
        private bool fAuthMarketingAnalysis;
        public bool AuthMarketingAnalysis {
            get { return fAuthMarketingAnalysis; }
            set { SetPropertyValue<bool>(nameof(AuthMarketingAnalysis), ref fAuthMarketingAnalysis, value); }
        }
        private bool fAuthSensitiveData;
        public bool AuthSensitiveData {
            get { return fAuthSensitiveData; }
            set { SetPropertyValue<bool>(nameof(AuthSensitiveData), ref fAuthSensitiveData, value); }
        }
        private string fEIDestinationCode;
        [Size(256)]
        public string EIDestinationCode {
            get { return fEIDestinationCode; }
            set { SetPropertyValue<string>(nameof(EIDestinationCode), ref fEIDestinationCode, value); }
        }
        private string fSMTPHost;
        /// <summary>
        /// SMTPHost and the other SMTP strings carry no Size attribute, so they take XPO's default
        /// string column length.
        /// </summary>
        public string SMTPHost {
            get { return fSMTPHost; }
            set { SetPropertyValue<string>(nameof(SMTPHost), ref fSMTPHost, value); }
        }
        private int fSMTPPort;
        /// <summary>
        /// A new account holds 0 here until a port is assigned.
        /// </summary>
        public int SMTPPort {
            get { return fSMTPPort; }
            set { SetPropertyValue<int>(nameof(SMTPPort), ref fSMTPPort, value); }
        }
        private string fSMTPUsername;
        public string SMTPUsername {
            get { return fSMTPUsername; }
            set { SetPropertyValue<string>(nameof(SMTPUsername), ref fSMTPUsername, value); }
        }
        private string fSMTPPassword;
        public string SMTPPassword {
            get { return fSMTPPassword; }
            set { SetPropertyValue<string>(nameof(SMTPPassword), ref fSMTPPassword, value); }
        }
        private bool fSMTPEnableSsl;
        public bool SMTPEnableSsl {
            get { return fSMTPEnableSsl; }
            set { SetPropertyValue<bool>(nameof(SMTPEnableSsl), ref fSMTPEnableSsl, value); }
        }
        /// <summary>
        /// Nullable, unlike CreateTime and the other plain DateTime fields, so a row can hold no
        /// time at all and readers must handle null.
        /// </summary>
        private DateTime? fLastNotifyLicenseExpirationTime;
        public DateTime? LastNotifyLicenseExpirationTime {
            get { return fLastNotifyLicenseExpirationTime; }
            set { SetPropertyValue<DateTime?>(nameof(LastNotifyLicenseExpirationTime), ref fLastNotifyLicenseExpirationTime, value); }
        }
        private DateTime? fLastNewEmailSentTime;
        public DateTime? LastNewEmailSentTime {
            get { return fLastNewEmailSentTime; }
            set { SetPropertyValue<DateTime?>(nameof(LastNewEmailSentTime), ref fLastNewEmailSentTime, value); }
        }
        private string fSMTPReportEmailSource;
        public string SMTPReportEmailSource {
            get { return fSMTPReportEmailSource; }
            set { SetPropertyValue<string>(nameof(SMTPReportEmailSource), ref fSMTPReportEmailSource, value); }
        }

        /// <summary>
        /// Each collection is the many side of a named association. The child class must declare a
        /// reference with the same association name, and XPO loads the collection on first access.
        /// </summary>
        [Association("AlertsReferencesAccounts")]
        public XPCollection<Alerts> AlertsCollection { get { return GetCollection<Alerts>(nameof(AlertsCollection)); } }
        [Association("ApplicationLogReferencesAccounts")]
        public XPCollection<ApplicationLog> ApplicationLogs { get { return GetCollection<ApplicationLog>(nameof(ApplicationLogs)); } }
        [Association("AspNetUsersReferencesAccounts")]
        public XPCollection<AspNetUsers> AspNetUsersCollection { get { return GetCollection<AspNetUsers>(nameof(AspNetUsersCollection)); } }
        [Association("CompaniesReferencesAccounts")]
        public XPCollection<Companies> CompaniesCollection { get { return GetCollection<Companies>(nameof(CompaniesCollection)); } }
        [Association("DataCollectorsReferencesAccounts")]
        public XPCollection<DataCollectors> DataCollectorsCollection { get { return GetCollection<DataCollectors>(nameof(DataCollectorsCollection)); } }
        [Association("LicensesReferencesAccounts")]
        public XPCollection<Licenses> LicensesCollection { get { return GetCollection<Licenses>(nameof(LicensesCollection)); } }
        [Association("ProgressivesReferencesAccounts")]
        public XPCollection<Progressives> ProgressivesCollection { get { return GetCollection<Progressives>(nameof(ProgressivesCollection)); } }
        [Association("SettingsReferencesAccounts")]
        public XPCollection<Settings> SettingsCollection { get { return GetCollection<Settings>(nameof(SettingsCollection)); } }
        [Association("BrandsReferencesAccounts")]
        public XPCollection<Brands> BrandsCollection { get { return GetCollection<Brands>(nameof(BrandsCollection)); } }

        /// <summary>
        /// The session passed in owns and tracks the object. Changes reach the database only
        /// through that session.
        /// </summary>
        public Accounts(Session session) : base(session) { }
        /// <summary>
        /// No defaults are set: a new account has false flags, DateTime.MinValue for plain times,
        /// and null for the nullable times and strings.
        /// </summary>
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
