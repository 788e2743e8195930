/*
 * Maps user, brand, cash-register-status and company records to database tables through DevExpress
 * XPO, and adds user-side helpers that work out roles, permissions and the stores and companies a
 * user may see. Every persistent property writes through SetPropertyValue, so the session owning
 * the object sees the change and saves it on commit. Each XPCollection is loaded by GetCollection
 * and linked to its reference on the other class by a shared Association name. The store and
 * company helpers walk those collections from the user to brands, companies and stores, and the
 * Create*Criteria methods flatten the resulting ids into comma-separated strings.
 */
#pragma warning disable 1591

namespace SMART.DataLayer.DevMon {
	using System;
	using System.Linq;
	using DevExpress.Xpo;
	using DevExpress.Xpo.Metadata;
	using DevExpress.Data.Filtering;
	using System.Collections.Generic;
	
	/// <summary>
	/// Persistent user row with a caller-assigned string key; role, permission and scoping checks
	/// read its association collections, which XPO loads from the user's session on first access.
	/// </summary>
	public class AspNetUsers : XPLiteObject {
		public AspNetUsers(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }

		/// <summary>
		/// Walks user-to-role links, then each role's permission links, and returns true on the
		/// first permission whose Name matches ignoring case, so "reports" matches "REPORTS". With
		/// no roles it returns false without touching permissionName; once a role with permissions
		/// exists, permissionName must not be null because ToLower is called on it.
		/// </summary>
		public bool HasPermission(string permissionName) {
			foreach (AspNetUserRoles userRole in AspNetUserRolesCollection) {
				foreach (RolePermissions rolePermission in userRole.RoleId.RolePermissionsCollection) {
					// Both sides are lowercased on every comparison, so the match follows the
					// current culture's casing rules.
					if (rolePermission.PermissionId.Name.ToLower() == permissionName.ToLower())
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Scans every role link and reports whether any has exactly this Id; the comparison is
		/// ordinal and case-sensitive, and there is no early exit, so the whole collection is
		/// always enumerated.
		/// </summary>
		bool HasRole(string roleId) {
			bool result = false;
			foreach (AspNetUserRoles userRole in AspNetUserRolesCollection) {
				if (userRole.RoleId.Id == roleId)
					result = true;
			}
			return result;
		}

		/// <summary>
		/// Each of these wrappers tests membership in one fixed role Id; a user holding several
		/// roles can make more than one of them return true.
		/// </summary>
		public bool isAdmin() { return HasRole("1"); }
		public bool isMonitor() { return HasRole("2"); }
		public bool isMonitorService() { return HasRole("4"); }
		public bool isSeniorAccountant() { return HasRole("5"); }
		public bool isAccountant() { return HasRole("3"); }
		public bool isService() { return HasRole("6"); }

		/// <summary>
		/// Returns the StoreIds the user may see. Admins get every store of every company under
		/// their AccountId and their personal links are ignored. Other users get the union of
		/// stores from their brand links, company links and direct store links, in that order. The
		/// list is not de-duplicated, so store 7 reached through company 3 and also linked directly
		/// appears twice. Any store whose Code contains "9999-" is left out on every path. An admin
		/// with a null AccountId would fail at the account lookup.
		/// </summary>
		public List<int> GetUserStoresList() {
			// The admin check is done once up front because HasRole enumerates the role collection
			// each time.
			bool admin = isAdmin();
			List<int> stores = new List<int>();
			if (!admin) {
				foreach (UserBrands userBrand in UserBrandsCollection) {
					// Stores reached through a brand get the same "9999-" code filter as the
					// company and store paths.
					foreach (Stores store in userBrand.BrandId.StoresCollection)
						if (!store.Code.Contains("9999-"))
							stores.Add(store.StoreId);
				}
				// Every store owned by each linked company is included, whether or not the user is
				// also linked to the brand or to the store itself.
				foreach (UserCompanies userCompany in UserCompaniesCollection) {
					foreach (Stores store in userCompany.CompanyId.StoresCollection) {
						if (!store.Code.Contains("9999-"))
							stores.Add(store.StoreId);
					}
				}
				// Direct links hold a Stores reference, so the id is read through
				// userStore.StoreId.StoreId.
				foreach (UserStores userStore in UserStoresCollection) {
					if (!userStore.StoreId.Code.Contains("9999-"))
						stores.Add(userStore.StoreId.StoreId);
				}
			} else {
				// Admin scope comes only from the account's companies; brand and direct store
				// links play no part here.
				foreach (Companies company in AccountId.CompaniesCollection)
					stores.AddRange(company.StoresCollection.Where(x => !x.Code.Contains("9999-")).Select(x => x.StoreId));
			}
			return stores;
		}

		/// <summary>
		/// Builds a comma-joined id string with no spaces, e.g. stores [4, 7, 9] give "4,7,9", and
		/// a user with no visible stores gives an empty string.
		/// </summary>
		public string CreateStoresCriteria() {
			List<int> stores = GetUserStoresList();
			if (stores != null)
				return string.Join(",", GetUserStoresList().Select(n => n.ToString()).ToArray());
			return string.Empty;
		}

		/// <summary>
		/// Returns the company ids the user may see, each at most once among the user links.
		/// Non-admins get the owning company of each directly linked store plus each directly
		/// linked company; brand links are not consulted, unlike GetUserStoresList. Admins get all
		/// companies of their account and then any linked company not already listed. For example,
		/// an admin whose account owns companies 1 and 2 and who is also linked to company 5 gets
		/// [1, 2, 5].
		/// </summary>
		public List<int> GetCompaniesList() {
			bool admin = isAdmin();
			List<int> companies = new List<int>();
			if (!admin) {
				// Each store link contributes its owning company, reached through
				// StoreId.CompanyId; Contains keeps one entry per company, so two linked stores of
				// company 3 add 3 once.
				foreach (UserStores userStore in UserStoresCollection) {
					int companyId = userStore.StoreId.CompanyId.CompanyId;
					if (!companies.Contains(companyId))
						companies.Add(companyId);
				}
				foreach (UserCompanies userCompany in UserCompaniesCollection) {
					int companyId = userCompany.CompanyId.CompanyId;
					if (!companies.Contains(companyId))
						companies.Add(companyId);
				}
			} else {
				// Added without a Contains check, since these come straight from the account's own
				// collection and the list is empty at this point.
				foreach (Companies company in AccountId.CompaniesCollection)
					companies.Add(company.CompanyId);
				// Linked companies outside the admin's account are still included, which widens
				// admin scope beyond AccountId.
				foreach (UserCompanies userCompany in UserCompaniesCollection) {
					int companyId = userCompany.CompanyId.CompanyId;
					if (!companies.Contains(companyId))
						companies.Add(companyId);
				}
			}
			return companies;
		}

		/// <summary>
		/// Joins with ", " rather than the plain "," used for stores, e.g. [3, 5] gives "3, 5"; an
		/// empty list gives an empty string.
		/// </summary>
		public string CreateCompaniesCriteria() {
			return string.Join(", ", GetCompaniesList());
		}

		/// <summary>
		/// Marks the user deleted in its session; XPO also deletes the objects in the Aggregated
		/// collections (alerts, layouts, store, brand and company links, activities), while the
		/// non-aggregated claim and role links are not cascaded.
		/// </summary>
		public void Deleteusers() {
			Delete();
		}

		string fId;
        [Key, Size(128)]
        public string Id {
			get { return fId; }
			set { SetPropertyValue<string>(nameof(Id), ref fId, value); }
		}
		string fEmail;
		[Size(256)]
		public string Email {
			get { return fEmail; }
			set { SetPropertyValue<string>(nameof(Email), ref fEmail, value); }
		}
		bool fEmailConfirmed;
		public bool EmailConfirmed {
			get { return fEmailConfirmed; }
			set { SetPropertyValue<bool>(nameof(EmailConfirmed), ref fEmailConfirmed, value); }
		}
		string fPasswordHash;
		[Size(SizeAttribute.Unlimited)]
		public string PasswordHash {
			get { return fPasswordHash; }
			set { SetPropertyValue<string>(nameof(PasswordHash), ref fPasswordHash, value); }
		}
		string fSecurityStamp;
		[Size(SizeAttribute.Unlimited)]
		public string SecurityStamp {
			get { return fSecurityStamp; }
			set { SetPropertyValue<string>(nameof(SecurityStamp), ref fSecurityStamp, value); }
		}
		string fPhoneNumber;
		[Size(SizeAttribute.Unlimited)]
		public string PhoneNumber {
			get { return fPhoneNumber; }
			set { SetPropertyValue<string>(nameof(PhoneNumber), ref fPhoneNumber, value); }
		}
		bool fPhoneNumberConfirmed;
		public bool PhoneNumberConfirmed {
			get { return fPhoneNumberConfirmed; }
			set { SetPropertyValue<bool>(nameof(PhoneNumberConfirmed), ref fPhoneNumberConfirmed, value); }
		}
		bool fTwoFactorEnabled;
		public bool TwoFactorEnabled {
			get { return fTwoFactorEnabled; }
			set { SetPropertyValue<bool>(nameof(TwoFactorEnabled), ref fTwoFactorEnabled, value); }
		}
		/// <summary>
		/// A plain DateTime, so an unset value is DateTime.MinValue rather than null; the other
		/// non-nullable DateTime fields below behave the same way.
		/// </summary>
		DateTime fLockoutEndDateUtc;
		public DateTime LockoutEndDateUtc {
			get { return fLockoutEndDateUtc; }
			set { SetPropertyValue<DateTime>(nameof(LockoutEndDateUtc), ref fLockoutEndDateUtc, value); }
		}
		bool fLockoutEnabled;
		public bool LockoutEnabled {
			get { return fLockoutEnabled; }
			set { SetPropertyValue<bool>(nameof(LockoutEnabled), ref fLockoutEnabled, value); }
		}
		int fAccessFailedCount;
		public int AccessFailedCount {
			get { return fAccessFailedCount; }
			set { SetPropertyValue<int>(nameof(AccessFailedCount), ref fAccessFailedCount, value); }
		}
		string fUserName;
		[Size(256)]
		public string UserName {
			get { return fUserName; }
			set { SetPropertyValue<string>(nameof(UserName), ref fUserName, value); }
		}
		/// <summary>
		/// Association name pairs this reference with the collection of the same association on
		/// Accounts; both admin scoping helpers read through it.
		/// </summary>
		Accounts fAccountId;
		[Association(@"AspNetUsersReferencesAccounts")]
		public Accounts AccountId {
			get { return fAccountId; }
			set { SetPropertyValue<Accounts>(nameof(AccountId), ref fAccountId, value); }
		}
		int fResendAlertFrequency;
		public int ResendAlertFrequency {
			get { return fResendAlertFrequency; }
			set { SetPropertyValue<int>(nameof(ResendAlertFrequency), ref fResendAlertFrequency, value); }
		}
		string fTheme;
		[Size(50)]
		public string Theme {
			get { return fTheme; }
			set { SetPropertyValue<string>(nameof(Theme), ref fTheme, value); }
		}
		bool fIsEmailAlertEnabled;
		public bool IsEmailAlertEnabled {
			get { return fIsEmailAlertEnabled; }
			set { SetPropertyValue<bool>(nameof(IsEmailAlertEnabled), ref fIsEmailAlertEnabled, value); }
		}
		bool fIsWebServiceAlertEnabled;
		public bool IsWebServiceAlertEnabled {
			get { return fIsWebServiceAlertEnabled; }
			set { SetPropertyValue<bool>(nameof(IsWebServiceAlertEnabled), ref fIsWebServiceAlertEnabled, value); }
		}
		bool fIsChromeAlertEnabled;
		public bool IsChromeAlertEnabled {
			get { return fIsChromeAlertEnabled; }
			set { SetPropertyValue<bool>(nameof(IsChromeAlertEnabled), ref fIsChromeAlertEnabled, value); }
		}
		string fWebServiceAlertAddress;
		[Size(500)]
		public string WebServiceAlertAddress {
			get { return fWebServiceAlertAddress; }
			set { SetPropertyValue<string>(nameof(WebServiceAlertAddress), ref fWebServiceAlertAddress, value); }
		}
		bool fIsReportAlertEnabled;
		public bool IsReportAlertEnabled {
			get { return fIsReportAlertEnabled; }
			set { SetPropertyValue<bool>(nameof(IsReportAlertEnabled), ref fIsReportAlertEnabled, value); }
		}
		DateTime fLastReportTime;
		public DateTime LastReportTime {
			get { return fLastReportTime; }
			set { SetPropertyValue<DateTime>(nameof(LastReportTime), ref fLastReportTime, value); }
		}
		int fResendReportFrequency;
		public int ResendReportFrequency {
			get { return fResendReportFrequency; }
			set { SetPropertyValue<int>(nameof(ResendReportFrequency), ref fResendReportFrequency, value); }
		}
		DateTime fLastNotifyLicenseExpirationTime;
		public DateTime LastNotifyLicenseExpirationTime {
			get { return fLastNotifyLicenseExpirationTime; }
			set { SetPropertyValue<DateTime>(nameof(LastNotifyLicenseExpirationTime), ref fLastNotifyLicenseExpirationTime, value); }
		}
		/// <summary>
		/// Stored as a byte, not a bool, so callers compare it against numeric values.
		/// </summary>
		byte fIsFinancialReportEnabled;
		public byte IsFinancialReportEnabled {
			get { return fIsFinancialReportEnabled; }
			set { SetPropertyValue<byte>(nameof(IsFinancialReportEnabled), ref fIsFinancialReportEnabled, value); }
		}
		DateTime fLastFinancialReportTime;
		public DateTime LastFinancialReportTime {
			get { return fLastFinancialReportTime; }
			set { SetPropertyValue<DateTime>(nameof(LastFinancialReportTime), ref fLastFinancialReportTime, value); }
		}
		/// <summary>
		/// Nullable, so it has three states; null is distinct from false.
		/// </summary>
		Nullable<bool> fIsFeesBalancingReportEnabled;
		public Nullable<bool> IsFeesBalancingReportEnabled {
			get { return fIsFeesBalancingReportEnabled; }
			set { SetPropertyValue<Nullable<bool>>(nameof(IsFeesBalancingReportEnabled), ref fIsFeesBalancingReportEnabled, value); }
		}
		DateTime fLastFeesBalancingReportTime;
		public DateTime LastFeesBalancingReportTime {
			get { return fLastFeesBalancingReportTime; }
			set { SetPropertyValue<DateTime>(nameof(LastFeesBalancingReportTime), ref fLastFeesBalancingReportTime, value); }
		}
		/// <summary>
		/// Aggregated marks these child rows as owned by the user, so deleting the user deletes
		/// them too.
		/// </summary>
		[Aggregated, Association(@"AlertsReferencesAspNetUsers")]
		public XPCollection<Alerts> AlertsCollection { get { return GetCollection<Alerts>(nameof(AlertsCollection)); } }
		/// <summary>
		/// Not aggregated, so claim rows are not deleted together with the user.
		/// </summary>
		[Association(@"AspNetUserClaimsReferencesAspNetUsers")]
		public XPCollection<AspNetUserClaims> AspNetUserClaimsCollection { get { return GetCollection<AspNetUserClaims>(nameof(AspNetUserClaimsCollection)); } }
		[Aggregated, Association(@"LayoutsReferencesAspNetUsers")]
		public XPCollection<Layouts> LayoutsCollection { get { return GetCollection<Layouts>(nameof(LayoutsCollection)); } }
		[Aggregated, Association(@"UserStoresReferencesAspNetUsers")]
		public XPCollection<UserStores> UserStoresCollection { get { return GetCollection<UserStores>(nameof(UserStoresCollection)); } }
		[Aggregated, Association(@"UserBrandsReferencesAspNetUsers")]
		public XPCollection<UserBrands> UserBrandsCollection { get { return GetCollection<UserBrands>(nameof(UserBrandsCollection)); } }
		[Aggregated, Association(@"UserCompaniesReferencesAspNetUsers")]
		public XPCollection<UserCompanies> UserCompaniesCollection { get { return GetCollection<UserCompanies>(nameof(UserCompaniesCollection)); } }
		/// <summary>
		/// Read by HasPermission and HasRole; not aggregated, so role links outlive a deleted user.
		/// </summary>
		[Association(@"AspNetUserRolesReferencesAspNetUsers")]
		public XPCollection<AspNetUserRoles> AspNetUserRolesCollection { get { return GetCollection<AspNetUserRoles>(nameof(AspNetUserRolesCollection)); } }
		[Aggregated, Association(@"ActivitiesReferencesAspNetUsers")]
		public XPCollection<Activities> ActivitiesCollection { get { return GetCollection<Activities>(nameof(ActivitiesCollection)); } }
	}

	/// <summary>
	/// DeferredDeletion makes XPO mark a deleted brand rather than remove its row at once, so the
	/// record remains in the table after Delete.
	/// </summary>
	[DeferredDeletion(true)]
	public class Brands : XPLiteObject {
		public Brands() { }
		public Brands(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }

		int fBrandId;
		/// <summary>
		/// Key(true) lets XPO generate the id on save, so a new brand has BrandId 0 until it is
		/// committed.
		/// </summary>
		[Key(true)]
		public int BrandId {
			get { return fBrandId; }
			set { SetPropertyValue<int>(nameof(BrandId), ref fBrandId, value); }
		}
		string fName;
		[Size(50)]
		public string Name {
			get { return fName; }
			set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
		}
		Accounts fAccountId;
		[Association(@"BrandsReferencesAccounts")]
		public Accounts AccountId {
			get { return fAccountId; }
			set { SetPropertyValue<Accounts>(nameof(AccountId), ref fAccountId, value); }
		}
		/// <summary>
		/// Unlimited size maps the image bytes to a large binary column.
		/// </summary>
		byte[] fFiscalPrinterLogo;
		[Size(SizeAttribute.Unlimited)]
		public byte[] FiscalPrinterLogo {
			get { return fFiscalPrinterLogo; }
			set { SetPropertyValue<byte[]>(nameof(FiscalPrinterLogo), ref fFiscalPrinterLogo, value); }
		}
		/// <summary>
		/// Aggregated, so deleting a brand deletes its stores and departments along with it.
		/// </summary>
		[Aggregated, Association(@"StoresReferencesBrands")]
		public XPCollection<Stores> StoresCollection { get { return GetCollection<Stores>(nameof(StoresCollection)); } }
		[Aggregated, Association(@"DepartmentsReferencesBrands")]
		public XPCollection<Departments> DepartmentsCollection { get { return GetCollection<Departments>(nameof(DepartmentsCollection)); } }
		/// <summary>
		/// XPO pairs this collection with the UserBrands reference that carries the same
		/// association name; GetUserStoresList reaches stores from the other side through
		/// UserBrands.BrandId.
		/// </summary>
		[Association(@"UserBrandsReferencesStores")]
		public XPCollection<UserBrands> UserBrandsCollection { get { return GetCollection<UserBrands>(nameof(UserBrandsCollection)); } }
	}

	/// <summary>
	/// One status row per cash register per device, keyed by a generated integer id.
	/// </summary>
	public class CashRegisterStatus : XPLiteObject {
		public CashRegisterStatus(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }

		string fCashRegisterId;
		/// <summary>
		/// The unique index spans CashRegisterId and DeviceId together, so the same register id may
		/// repeat across devices but not within one device.
		/// </summary>
		[Indexed(@"DeviceId", Name="IX_CashRegisterStatus_CashRegisterIdDeviceId", Unique=true), Size(50)]
		public string CashRegisterId {
			get { return fCashRegisterId; }
			set { SetPropertyValue<string>(nameof(CashRegisterId), ref fCashRegisterId, value); }
		}
		/// <summary>
		/// Reference column that also takes part in the unique index above.
		/// </summary>
		Devices fDeviceId;
		[Association(@"CashRegisterStatusReferencesDevices")]
		public Devices DeviceId {
			get { return fDeviceId; }
			set { SetPropertyValue<Devices>(nameof(DeviceId), ref fDeviceId, value); }
		}
		DateTime fLastUpdateTime;
		public DateTime LastUpdateTime {
			get { return fLastUpdateTime; }
			set { SetPropertyValue<DateTime>(nameof(LastUpdateTime), ref fLastUpdateTime, value); }
		}
		bool fDayOpen;
		public bool DayOpen {
			get { return fDayOpen; }
			set { SetPropertyValue<bool>(nameof(DayOpen), ref fDayOpen, value); }
		}
		int fClosureNumber;
		public int ClosureNumber {
			get { return fClosureNumber; }
			set { SetPropertyValue<int>(nameof(ClosureNumber), ref fClosureNumber, value); }
		}
		int fReceiptsCount;
		public int ReceiptsCount {
			get { return fReceiptsCount; }
			set { SetPropertyValue<int>(nameof(ReceiptsCount), ref fReceiptsCount, value); }
		}
		decimal fDayTotalAmount;
		public decimal DayTotalAmount {
			get { return fDayTotalAmount; }
			set { SetPropertyValue<decimal>(nameof(DayTotalAmount), ref fDayTotalAmount, value); }
		}
		string fStatus;
		[Size(50)]
		public string Status {
			get { return fStatus; }
			set { SetPropertyValue<string>(nameof(Status), ref fStatus, value); }
		}
		int fCashRegisterStatusId;
		/// <summary>
		/// Generated on save, so new rows start at 0 until committed.
		/// </summary>
		[Key(true)]
		public int CashRegisterStatusId {
			get { return fCashRegisterStatusId; }
			set { SetPropertyValue<int>(nameof(CashRegisterStatusId), ref fCashRegisterStatusId, value); }
		}
	}

	/// <summary>
	/// Persistent company row; GetCompaniesList and GetUserStoresList reach its stores and ids
	/// through the account and user link collections.
	/// </summary>
	public class Companies : XPLiteObject {
		public Companies(Session session) : base(session) { }
		public override void AfterConstruction() { base.AfterConstruction(); }

		int fCompanyId;
		/// <summary>
		/// Generated on save; this id is what GetCompaniesList returns and CreateCompaniesCriteria
		/// joins.
		/// </summary>
		[Key(true)]
		public int CompanyId {
			get { return fCompanyId; }
			set { SetPropertyValue<int>(nameof(CompanyId), ref fCompanyId, value); }
		}
		Accounts fAccountId;
		[Association(@"CompaniesReferencesAccounts")]
		public Accounts AccountId {
			get { return fAccountId; }
			set { SetPropertyValue<Accounts>(nameof(AccountId), ref fAccountId, value); }
		}
		string fCode;
		/// <summary>
		/// Unique index, so saving two companies with the same Code fails in the database.
		/// </summary>
		[Indexed(Name = "IdxCompanies_Code", Unique = true), Size(50)]
		public string Code {
			get { return fCode; }
			set { SetPropertyValue<string>(nameof(Code), ref fCode, value); }
		}
		string fExternalCode;
		[Size(500)]
		public string ExternalCode {
			get { return fExternalCode; }
			set { SetPropertyValue<string>(nameof(ExternalCode), ref fExternalCode, value); }
		}
		string fName;
		[Size(500)]
		public string Name {
			get { return fName; }
			set { SetPropertyValue<string>(nameof(Name), ref fName, value); }
		}
		string fVatCode;
		[Size(500)]
		public string VatCode {
			get { return fVatCode; }
			set { SetPropertyValue<string>(nameof(VatCode), ref fVatCode, value); }
		}
		string fFiscalCode;
		[Size(500)]
		public string FiscalCode {
			get { return fFiscalCode; }
			set { SetPropertyValue<string>(nameof(FiscalCode), ref fFiscalCode, value); }
		}
		string fStreetName;
		[Size(500)]
		public string StreetName {
			get { return fStreetName; }
			set { SetPropertyValue<string>(nameof(StreetName), ref fStreetName, value); }
		}
		string fStreetNumber;
		[Size(50)]
		public string StreetNumber {
			get { return fStreetNumber; }
			set { SetPropertyValue<string>(nameof(StreetNumber), ref fStreetNumber, value); }
		}
		string fPostalCode;
		[Size(50)]
		public string PostalCode {
			get { return fPostalCode; }
			set { SetPropertyValue<string>(nameof(PostalCode), ref fPostalCode, value); }
		}
		string fCity;
		[Size(500)]
		public string City {
			get { return fCity; }
			set { SetPropertyValue<string>(nameof(City), ref fCity, value); }
		}
		string fRegionCode;
		[Size(5)]
		public string RegionCode {
			get { return fRegionCode; }
			set { SetPropertyValue<string>(nameof(RegionCode), ref fRegionCode, value); }
		}
		/// <summary>
		/// Association name pairs this reference with the collection of the same association on
		/// Countries.
		/// </summary>
		Countries fCountryId;
		[Association(@"CompaniesReferencesCountries")]
		public Countries CountryId {
			get { return fCountryId; }
			set { SetPropertyValue<Countries>(nameof(CountryId), ref fCountryId, value); }
		}
		string fTel;
		[Size(500)]
		public string Tel {
			get { return fTel; }
			set { SetPropertyValue<string>(nameof(Tel), ref fTel, value); }
		}
		string fEmail;
		[Size(500)]
		public string Email {
			get { return fEmail; }
			set { SetPropertyValue<string>(nameof(Email), ref fEmail, value); }
		}
		DateTime fCreateTime;
		public DateTime CreateTime {
			get { return fCreateTime; }
			set { SetPropertyValue<DateTime>(nameof(CreateTime), ref fCreateTime, value); }
		}
		DateTime fDisableTime;
		public DateTime DisableTime {
			get { return fDisableTime; }
			set { SetPropertyValue<DateTime>(nameof(DisableTime), ref fDisableTime, value); }
		}
		string fAELogin;
		[Size(50)]
		public string AELogin {
			get { return fAELogin; }
			set { SetPropertyValue<string>(nameof(AELogin), ref fAELogin, value); }
		}
		string fAEPin;
		[Size(50)]
		public string AEPin {
			get { return fAEPin; }
			set { SetPropertyValue<string>(nameof(AEPin), ref fAEPin, value); }
		}
		string fAEPassword;
		[Size(50)]
		public string AEPassword {
			get { return fAEPassword; }
			set { SetPropertyValue<string>(nameof(AEPassword), ref fAEPassword, value); }
		}
		string fAEDelegateFiscalCode;
		[Size(50)]
		public string AEDelegateFiscalCode {
			get { return fAEDelegateFiscalCode; }
			set { SetPropertyValue<string>(nameof(AEDelegateFiscalCode), ref fAEDelegateFiscalCode, value); }
		}
		string fAECertPassphrase;
		[Size(50)]
		public string AECertPassphrase {
			get { return fAECertPassphrase; }
			set { SetPropertyValue<string>(nameof(AECertPassphrase), ref fAECertPassphrase, value); }
		}
		int fAEAssigningType;
		public int AEAssigningType {
			get { return fAEAssigningType; }
			set { SetPropertyValue<int>(nameof(AEAssigningType), ref fAEAssigningType, value); }
		}
		/// <summary>
		/// Nullable, so null stands apart from any real timestamp, unlike the plain DateTime fields
		/// above.
		/// </summary>
		Nullable<DateTime> fAEPasswordModifyTime;
		public Nullable<DateTime> AEPasswordModifyTime {
			get { return fAEPasswordModifyTime; }
			set { SetPropertyValue<Nullable<DateTime>>(nameof(AEPasswordModifyTime), ref fAEPasswordModifyTime, value); }
		}
		Nullable<DateTime> fDataRetentionDate;
		public Nullable<DateTime> DataRetentionDate {
			get { return fDataRetentionDate; }
			set { SetPropertyValue<Nullable<DateTime>>(nameof(DataRetentionDate), ref fDataRetentionDate, value); }
		}
		Nullable<bool> fIsEncrypted;
		public Nullable<bool> IsEncrypted {
			get { return fIsEncrypted; }
			set { SetPropertyValue<Nullable<bool>>(nameof(IsEncrypted), ref fIsEncrypted, value); }
		}
		string fErpApiKey;
		[Size(500)]
		public string ErpApiKey {
			get { return fErpApiKey; }
			set { SetPropertyValue<string>(nameof(ErpApiKey), ref fErpApiKey, value); }
		}
		Nullable<DateTime> fLastMassiveDownloadTime;
		public Nullable<DateTime> LastMassiveDownloadTime {
			get { return fLastMassiveDownloadTime; }
			set { SetPropertyValue<Nullable<DateTime>>(nameof(LastMassiveDownloadTime), ref fLastMassiveDownloadTime, value); }
		}
		Nullable<int> fAEMassiveDownloadType;
		public Nullable<int> AEMassiveDownloadType {
			get { return fAEMassiveDownloadType; }
			set { SetPropertyValue<Nullable<int>>(nameof(AEMassiveDownloadType), ref fAEMassiveDownloadType, value); }
		}
		/// <summary>
		/// Aggregated, so deleting a company deletes its stores; the admin path of
		/// GetUserStoresList enumerates this collection.
		/// </summary>
		[Aggregated, Association(@"StoresReferencesCompanies")]
		public XPCollection<Stores> StoresCollection { get { return GetCollection<Stores>(nameof(StoresCollection)); } }
		/// <summary>
		/// Not aggregated, so issue and user-company link rows are not deleted together with the
		/// company.
		/// </summary>
		[Association(@"IssuesReferencesCompanies")]
		public XPCollection<Issues> IssuesCollection { get { return GetCollection<Issues>(nameof(IssuesCollection)); } }
		[Association(@"UserCompaniesReferencesCompanies")]
		public XPCollection<UserCompanies> UserCompaniesCollection { get { return GetCollection<UserCompanies>(nameof(UserCompaniesCollection)); } }
	}
	
}
#pragma warning restore 1591
