/*
 * Central XPO setup for one SQL Server catalog, driven by a fixed list of persistent entity types
 * and one connection string. Connect installs a process-wide data layer in XpoDefault, then clears
 * the default session. With threadSafe set, that layer is a ThreadSafeDataLayer built from a
 * dictionary prefilled with every listed type; otherwise it is a simple layer that learns types as
 * they are used. The other methods return a provider or data layer for the same string without
 * touching the global state.
 */
namespace SMART.DataLayer.DevMon {
	using DevExpress.Xpo;
	using DevExpress.Xpo.DB;
	using DevExpress.Xpo.Metadata;
	using System;
	
	
	public static class ConnectionHelper {
		
		/// <summary>
		/// Every type the thread-safe layer must know before it starts. Connect fills that layer's
		/// dictionary once from this array, so a new entity class has to be added here to be usable
		/// through it.
		/// </summary>
		private static System.Type[] persistentTypes = new Type[] {
				typeof(SMART.DataLayer.DevMon.Accounts),
				typeof(SMART.DataLayer.DevMon.Alerts),
				typeof(SMART.DataLayer.DevMon.ApplicationLog),
				typeof(SMART.DataLayer.DevMon.AspNetRoles),
				typeof(SMART.DataLayer.DevMon.AspNetUserClaims),
				typeof(SMART.DataLayer.DevMon.AspNetUserLogins),
				typeof(SMART.DataLayer.DevMon.AspNetUserRoles),
				typeof(SMART.DataLayer.DevMon.AspNetUsers),
				typeof(SMART.DataLayer.DevMon.CashRegisterStatus),
				typeof(SMART.DataLayer.DevMon.Companies),
				typeof(SMART.DataLayer.DevMon.Countries),
				typeof(SMART.DataLayer.DevMon.DataCollectors),
				typeof(SMART.DataLayer.DevMon.DeviceDayVats),
				typeof(SMART.DataLayer.DevMon.DeviceFiles),
				typeof(SMART.DataLayer.DevMon.Devices),
				typeof(SMART.DataLayer.DevMon.FPDeviceStatus),
				typeof(SMART.DataLayer.DevMon.Issues),
				typeof(SMART.DataLayer.DevMon.Layouts),
				typeof(SMART.DataLayer.DevMon.Licenses),
				typeof(SMART.DataLayer.DevMon.Producers),
				typeof(SMART.DataLayer.DevMon.ProductFamilies),
				typeof(SMART.DataLayer.DevMon.ProductGroups),
				typeof(SMART.DataLayer.DevMon.Products),
				typeof(SMART.DataLayer.DevMon.ProductSubfamilies),
				typeof(SMART.DataLayer.DevMon.Progressives),
				typeof(SMART.DataLayer.DevMon.Sessions),
				typeof(SMART.DataLayer.DevMon.Stores),
				typeof(SMART.DataLayer.DevMon.Time),
				typeof(SMART.DataLayer.DevMon.UserStores),
				typeof(SMART.DataLayer.DevMon.Vats),
				typeof(SMART.DataLayer.DevMon.RTDeviceStatus),
				typeof(SMART.DataLayer.DevMon.IssueTypes),
				typeof(SMART.DataLayer.DevMon.DeviceDayHeaders),
				typeof(SMART.DataLayer.DevMon.ERPDayVats),
				typeof(SMART.DataLayer.DevMon.Settings),
				typeof(SMART.DataLayer.DevMon.Permissions),
				typeof(SMART.DataLayer.DevMon.RolePermissions),
				typeof(SMART.DataLayer.DevMon.DeviceVats),
				typeof(SMART.DataLayer.DevMon.Departments),
				typeof(SMART.DataLayer.DevMon.DeviceDepartments),
				typeof(SMART.DataLayer.DevMon.AEDeviceDayVats),
				typeof(SMART.DataLayer.DevMon.AEDeviceDayHeaders),
				typeof(SMART.DataLayer.DevMon.ProducerVats),
				typeof(SMART.DataLayer.DevMon.DeviceTasks),
				typeof(SMART.DataLayer.DevMon.Tasks),
				typeof(SMART.DataLayer.DevMon.TaskTypes),
				typeof(SMART.DataLayer.DevMon.Activities),
				typeof(SMART.DataLayer.DevMon.Brands),
				typeof(SMART.DataLayer.DevMon.RTDayChecks),
				typeof(SMART.DataLayer.DevMon.LotteryReceiptDetails),
				typeof(SMART.DataLayer.DevMon.LotteryReceipts),
				typeof(SMART.DataLayer.DevMon.Appointments),
				typeof(SMART.DataLayer.DevMon.Resources),
				typeof(SMART.DataLayer.DevMon.ERPResult),
				typeof(SMART.DataLayer.DevMon.DeviceHistory),
				typeof(SMART.DataLayer.DevMon.DeviceSettings),
				typeof(SMART.DataLayer.DevMon.ERPFiscalDayHeaders),
				typeof(SMART.DataLayer.DevMon.ERPHeaderResult),
				typeof(SMART.DataLayer.DevMon.sysdiagrams)};
		
		/// <summary>
		/// Every helper below uses this string; the XpoProvider entry selects the MSSqlServer
		/// provider, and integrated security means the process's Windows identity authenticates.
		/// </summary>
		public const string ConnectionString = "XpoProvider=MSSqlServer;data source=localhost;integrated security=SSPI;initial catalog=DevMonQLTTest";
		
		/// <summary>
		/// Returns a new array holding the same Type references, so a caller that overwrites or
		/// reorders entries cannot change the list Connect relies on.
		/// </summary>
		public static System.Type[] GetPersistentTypes() {
			System.Type[] result = new System.Type[persistentTypes.Length];
			System.Array.Copy(persistentTypes, result, persistentTypes.Length);
			return result;
		}
		
		/// <summary>
		/// Must run before sessions are created without an explicit data layer. autoCreateOption
		/// controls whether missing schema may be created in the database, and threadSafe picks a
		/// layer that many threads can share.
		/// </summary>
		public static void Connect(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption, bool threadSafe = false) {
			if(threadSafe) {
				IDataStore ds = XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption);
				ReflectionDictionary dict = new ReflectionDictionary();
				// Builds metadata for all listed types up front, because the thread-safe layer is
				// handed a finished dictionary rather than growing it per query.
				dict.GetDataStoreSchema(persistentTypes);
				XpoDefault.DataLayer = new ThreadSafeDataLayer(dict, ds);
			}
			else
				XpoDefault.DataLayer = XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
			// Clears the static default session so that a session bound to an earlier data layer
			// is not handed out after reconnecting.
			XpoDefault.Session = null;
		}
		
		public static DevExpress.Xpo.DB.IDataStore GetConnectionProvider(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption) {
			return XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption);
		}
		
		/// <summary>
		/// The out array holds objects, such as open connections, that the caller must dispose when
		/// it stops using the returned store.
		/// </summary>
		public static DevExpress.Xpo.DB.IDataStore GetConnectionProvider(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption, out System.IDisposable[] objectsToDisposeOnDisconnect) {
			return XpoDefault.GetConnectionProvider(ConnectionString, autoCreateOption, out objectsToDisposeOnDisconnect);
		}
		
		/// <summary>
		/// Unlike Connect, this returns the layer without assigning XpoDefault.DataLayer, so it
		/// suits a caller that manages its own sessions.
		/// </summary>
		public static DevExpress.Xpo.IDataLayer GetDataLayer(DevExpress.Xpo.DB.AutoCreateOption autoCreateOption) {
			return XpoDefault.GetDataLayer(ConnectionString, autoCreateOption);
		}
	}
}
