/*
 * Checks the old-data purge in Alerter.DeleteOldData against a real database. Two companies each
 * get one store and one device: one company has a data retention date 30 days back and the other
 * has none. Every table the purge covers is seeded with a row 60 days old and a row 5 days old for
 * each device. After the purge, counted per store code, the retained company should keep only its
 * recent rows and the other should keep both. RPT files are the exception: the 30-day
 * DGFERetentionDays setting trims them for both companies.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using SMART.AlertsService;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    public class CleanOldDataTests
    {
        /// <summary>A set of rows of every table the batch names for the store's device, all dated at day.</summary>
        static void Seed(UnitOfWork uow, Devices device, DateTime day, ref long rowId)
        {
            Stores store = device.StoreId;
            string code = store.Code;
            var vat = new DeviceFiles(uow) { DeviceId = device, FileType = "VAT", FileName = code + day.Ticks, CreateTime = day };
            var issue = new Issues(uow) { DeviceId = device, DeviceFileId = vat, OpenTime = day };
            new Activities(uow) { IssueId = issue, CreateTime = day };
            new LotteryReceipts(uow) { DeviceFileId = vat, DeviceId = device, CreateTime = day };
            var header = new DeviceDayHeaders(uow) { DeviceId = device, DeviceFileId = vat, StoreId = store, CreateTime = day };
            new DeviceDayVats(uow) { DeviceDayHeaderId = header, VatRate = 22 };
            var aeHeader = new AEDeviceDayHeaders(uow) { DeviceId = device, StoreId = store, CreateTime = day };
            new AEDeviceDayVats(uow) { AEDeviceDayHeaderId = aeHeader, VatRate = 22 };
            new ERPDayVats(uow) { StoreCode = code, ClosureDate = day, CreateTime = day, VatRate = 22 };
            // ERPResult takes a caller-supplied RowId and only the integer StoreId. The shared
            // counter is passed by ref, so the four seeds (two days times two devices) get RowIds
            // 1 to 4 with no clash.
            new ERPResult(uow) { RowId = ++rowId, StoreId = store.StoreId, Day = day };
            new RTDayChecks(uow) { StoreId = store, Day = day };
            new DeviceFiles(uow) { DeviceId = device, FileType = "RPT", FileName = code + "rpt" + day.Ticks, CreateTime = day };
        }

        /// <summary>
        /// The selector is a plain delegate rather than an expression, so all rows are loaded with
        /// ToList and filtered in memory. Returning null from the selector drops a row from every
        /// count, because the compared codes are never null.
        /// </summary>
        static int Count<T>(Session session, Func<T, string> storeCode, string code) => session.Query<T>().ToList().Count(x => storeCode(x) == code);

        [Fact]
        public void DeleteOldDataRemovesEachTableRowsOlderThanTheCompanyRetentionDate()
        {
            TestDb.Reset();
            // With a retention date of today minus 30, the 60-day-old rows fall before it and the
            // 5-day-old rows fall after it.
            DateTime old = DateTime.Today.AddDays(-60), recent = DateTime.Today.AddDays(-5);
            long rowId = 0;
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                var retained = new Companies(uow) { AccountId = account, Code = "R", DataRetentionDate = DateTime.Today.AddDays(-30) };
                var keepsAll = new Companies(uow) { AccountId = account, Code = "K" };
                // Each store's Code equals its company's Code, so the store code identifies the
                // company in every count below.
                var devices = new[] { retained, keepsAll }.Select(c => new Devices(uow) { StoreId = new Stores(uow) { CompanyId = c, Code = c.Code }, SerialNumber = c.Code }).ToList();
                new Settings(uow) { SettingName = "DGFERetentionDays", SettingValue = "30" };
                // The companies, stores and devices are committed before seeding, so the seeded
                // rows reference saved objects.
                uow.CommitChanges();
                foreach (var day in new[] { old, recent })
                    foreach (var device in devices)
                        Seed(uow, device, day, ref rowId);
                uow.CommitChanges();
            }

            // The step itself only runs between 02:00 and 05:59; it calls this.
            new Alerter().DeleteOldData();

            // A fresh session reads what the purge committed, not objects cached in the seeding
            // unit of work.
            using (var s = XpoHelper.GetNewSession())
            {
                foreach (var code in new[] { "R", "K" })
                {
                    // R should keep only the row dated 5 days ago, while K, which has no retention
                    // date, keeps both.
                    int expected = code == "R" ? 1 : 2;
                    Assert.Equal(expected, Count<DeviceFiles>(s, x => x.FileType == "VAT" ? x.DeviceId.StoreId.Code : null, code));
                    Assert.Equal(expected, Count<Issues>(s, x => x.DeviceId.StoreId.Code, code));
                    Assert.Equal(expected, Count<Activities>(s, x => x.IssueId.DeviceId.StoreId.Code, code));
                    Assert.Equal(expected, Count<LotteryReceipts>(s, x => x.DeviceId.StoreId.Code, code));
                    Assert.Equal(expected, Count<DeviceDayHeaders>(s, x => x.StoreId.Code, code));
                    Assert.Equal(expected, Count<DeviceDayVats>(s, x => x.DeviceDayHeaderId.StoreId.Code, code));
                    Assert.Equal(expected, Count<AEDeviceDayHeaders>(s, x => x.StoreId.Code, code));
                    Assert.Equal(expected, Count<AEDeviceDayVats>(s, x => x.AEDeviceDayHeaderId.StoreId.Code, code));
                    Assert.Equal(expected, Count<ERPDayVats>(s, x => x.StoreCode, code));
                    Assert.Equal(expected, Count<RTDayChecks>(s, x => x.StoreId.Code, code));
                    // ERPResult holds a store key rather than a reference, so its store is looked
                    // up by key to get the code.
                    Assert.Equal(expected, s.Query<ERPResult>().ToList().Count(x => s.GetObjectByKey<Stores>(x.StoreId).Code == code));
                    // RPT files older than DGFERetentionDays go for every company.
                    Assert.Equal(1, Count<DeviceFiles>(s, x => x.FileType == "RPT" ? x.DeviceId.StoreId.Code : null, code));
                }
                // Beyond the counts, the VAT file left for R must be the recent one and not the
                // old one.
                Assert.True(s.Query<DeviceFiles>().ToList().Where(x => x.FileType == "VAT").All(x => x.CreateTime == recent || x.DeviceId.StoreId.Code == "K"));
            }
        }
    }
}
