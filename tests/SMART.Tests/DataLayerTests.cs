using DevExpress.Data.Filtering;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    public class DataLayerTests
    {
        [Fact]
        public void PersistentClassesRoundTripThroughXpoHelper()
        {
            TestDb.Reset();
            int accountId;
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                var company = new Companies(uow) { AccountId = account, Code = "C1" };
                var store = new Stores(uow) { CompanyId = company, Code = "S1" };
                new Devices(uow) { StoreId = store, SerialNumber = "99MEX000001", IsEnabled = true };
                new Licenses(uow) { AccountId = account, LicenseKey = "" };
                uow.CommitChanges();
                accountId = account.AccountId;
            }
            using (var session = XpoHelper.GetNewSession())
            {
                var device = session.FindObject<Devices>(CriteriaOperator.Parse("SerialNumber = ?", "99MEX000001"));
                Assert.Equal(accountId, device.StoreId.CompanyId.AccountId.AccountId);
                Assert.Single(device.StoreId.DevicesCollection);
                // No valid licence key: the licence check counts no device.
                Assert.Equal(0, Licenses.GetDeviceCount(session, accountId));
            }
        }
    }
}
