/*
 * Exercises rules kept by data-layer entities. Most tests reset the database, commit through a
 * unit of work, and then read the results back. The rules covered are licence counting and key
 * decoding, permissions reached through user roles, and per-device setting overrides that fall
 * back to global Settings rows. They also cover store visibility through brands, full-length
 * storage of long text columns, and the round trip of XmlManager serialization.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DevExpress.Data.Filtering;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>The data layer's own rules, through XpoHelper on MariaDB.</summary>
    public class DataLayerTests
    {
        [Fact]
        public void WithoutALicenceNoDeviceIsCountedAndAnEmptyKeyIsRefused()
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                uow.CommitChanges();
                // The account has no licence rows, so the device count is expected to be zero
                // rather than an error.
                Assert.Equal(0, Licenses.GetDeviceCount(uow, account.AccountId));
                Assert.False(Licenses.DecodeLicenseKey(account, "").isValid);
            }
        }

        /// <summary>
        /// The user reaches permission 7 only through role r1. Permission 8 hangs off role r2,
        /// which the user does not hold.
        /// </summary>
        [Fact]
        public void UserPermissionIsFoundThroughItsRoles()
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var user = new AspNetUsers(uow) { Id = "u1", UserName = "user" };
                var role = new AspNetRoles(uow) { Id = "r1", Name = "Role" };
                new AspNetUserRoles(uow) { UserId = user, RoleId = role };
                new RolePermissions(uow) { RoleId = role, PermissionId = new Permissions(uow) { PermissionId = 7, Name = "Reports" } };
                // Role r2 is given its permission through the collection rather than a RoleId
                // assignment, so the user must not inherit Admin from a role that is merely
                // present in the database.
                new AspNetRoles(uow) { Id = "r2", Name = "Other" }.RolePermissionsCollection.Add(new RolePermissions(uow) { PermissionId = new Permissions(uow) { PermissionId = 8, Name = "Admin" } });
                uow.CommitChanges();
            }
            using (var session = XpoHelper.GetNewSession())
            {
                var user = session.GetObjectByKey<AspNetUsers>("u1");
                // The permission is stored as "Reports" but looked up as "REPORTS", so the name
                // match is expected to ignore case.
                Assert.True(user.HasPermission("REPORTS"));
                Assert.False(user.HasPermission("Admin"));
            }
        }

        /// <summary>
        /// The device reads its firmware password from the global Settings row until an override is
        /// stored, and an empty override brings the global value back. The issue has no company of
        /// its own, so its Company is expected to come from the device's store.
        /// </summary>
        [Fact]
        public void DitronPasswordOverrideRoundTripsThroughDeviceSettingsAndIssueCompanyFallsBackToTheStore()
        {
            TestDb.Reset();
            int deviceId;
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                var company = new Companies(uow) { AccountId = account, Code = "C1" };
                var product = new Products(uow) { Code = "RTP", ProducerId = new Producers(uow) { Code = "DTR" } };
                var device = new Devices(uow) { StoreId = new Stores(uow) { CompanyId = company, Code = "S1" }, ProductId = product,
                    DataCollectorId = new DataCollectors(uow) { AccountId = account }, SerialNumber = "DT1" };
                new Settings(uow) { SettingName = "DitronUpdateFirmwarePassword", SettingValue = "default" };
                new Issues(uow) { DeviceId = device };
                uow.CommitChanges();
                deviceId = device.DeviceId;
                // There is no override yet, so the value comes from the
                // DitronUpdateFirmwarePassword setting.
                Assert.Equal("default", device.DitronUpdateFirmwarePassword);
                device.DitronUpdateFirmwarePassword = "override";
                uow.CommitChanges();
            }
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // A new unit of work proves that the override was saved and is not just held in
                // memory.
                var device = uow.GetObjectByKey<Devices>(deviceId);
                Assert.Equal("override", device.DitronUpdateFirmwarePassword);
                Assert.Equal("C1", uow.FindObject<Issues>(CriteriaOperator.Parse("DeviceId = ?", deviceId)).Company.Code);
                // Assigning an empty string is expected to drop the override rather than store an
                // empty password, as the read in the next session shows.
                device.DitronUpdateFirmwarePassword = "";
                uow.CommitChanges();
            }
            using (var session = XpoHelper.GetNewSession())
                Assert.Equal("default", session.GetObjectByKey<Devices>(deviceId).DitronUpdateFirmwarePassword);
        }

        [Fact]
        public void HeaderLinesSkipLinesWithoutASettingRowAndClearOnlyTheOverrides()
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                var device = new Devices(uow) { StoreId = new Stores(uow) { CompanyId = new Companies(uow) { AccountId = account }, Code = "S1" },
                    DataCollectorId = new DataCollectors(uow) { AccountId = account }, SerialNumber = "H1" };
                new Settings(uow) { SettingName = "HeaderLine1", SettingValue = "A" };
                new Settings(uow) { SettingName = "HeaderLine3", SettingValue = "C" };
                uow.CommitChanges();
                Assert.Equal("A\nC\n", device.HeaderLines);
                // The three lines target HeaderLine1 to HeaderLine3. HeaderLine2 has no setting
                // row, so Y is dropped and the getter returns X and Z.
                device.HeaderLines = "X\nY\nZ";
                uow.CommitChanges();
                Assert.Equal("X\nZ\n", device.HeaderLines);
                // Setting null clears the overrides, so the values of the global setting rows A
                // and C come back.
                device.HeaderLines = null;
                uow.CommitChanges();
                Assert.Equal("A\nC\n", device.HeaderLines);
            }
        }

        /// <summary>
        /// The user is linked to the stores only through the brand. Only the store coded S1 is
        /// expected in the list, and the store coded 9999-S2 is left out.
        /// </summary>
        [Fact]
        public void StoresWithTheExcludedCodeAreHiddenOnTheBrandPathToo()
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                var brand = new Brands(uow) { AccountId = account };
                var company = new Companies(uow) { AccountId = account };
                var visible = new Stores(uow) { CompanyId = company, BrandId = brand, Code = "S1" };
                new Stores(uow) { CompanyId = company, BrandId = brand, Code = "9999-S2" };
                var user = new AspNetUsers(uow) { Id = "u1", UserName = "user", AccountId = account };
                new UserBrands(uow) { UserId = user, BrandId = brand };
                uow.CommitChanges();
                Assert.Equal(new[] { visible.StoreId }, user.GetUserStoresList());
            }
        }

        [Fact]
        public void BulkRequestCompaniesAndStatusMessageKeepTheirFullLength()
        {
            TestDb.Reset();
            // The lengths are 300 and 400 characters, so any truncation of the Companies or
            // StatusMessage column would show in the comparison after reload.
            string companies = new string('1', 300), message = new string('m', 400);
            int requestId;
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var request = new SDIMassiveRequests(uow) { Companies = companies, StatusMessage = message };
                uow.CommitChanges();
                requestId = request.PendingSDIRequestId;
            }
            using (var session = XpoHelper.GetNewSession())
            {
                var request = session.GetObjectByKey<SDIMassiveRequests>(requestId);
                Assert.Equal(companies, request.Companies);
                Assert.Equal(message, request.StatusMessage);
            }
        }

        /// <summary>
        /// No database is used. The non-ASCII character checks that the bytes XmlManager writes
        /// carry an encoding a standard XmlReader decodes correctly, and that XmlManager reads its
        /// own output back.
        /// </summary>
        [Fact]
        public void DefaultSerializeGivesBytesThatAStandardXmlReaderParses()
        {
            byte[] xml = XmlManager<DWSSettings>.Serialize(new DWSSettings { DWSAddress = "caff\u00e8" });
            using (var reader = XmlReader.Create(new MemoryStream(xml)))
                Assert.Equal("caff\u00e8", ((DWSSettings)new XmlSerializer(typeof(DWSSettings)).Deserialize(reader)).DWSAddress);
            Assert.Equal("caff\u00e8", XmlManager<DWSSettings>.Deserialize(xml).DWSAddress);
        }
    }
}
