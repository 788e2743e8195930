/*
 * Tests the UploadDeviceFilesToDatabase service step end to end. Each test creates devices in a
 * freshly reset database, copies JSON samples into a temp folder that Settings names as the upload
 * source, and runs the step. It then checks which files moved to the Done subfolder and which rows
 * were written. NewDevice and Drop must run before ServiceSteps.Run, and Done reads the outcome
 * afterwards. xUnit builds a new instance for every test, so each one gets its own folder, removed
 * in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>UploadDeviceFilesToDatabase: device files (JSON wrappers) from the DeviceFileServerPath folder into the database.</summary>
    public class UploadTests : IDisposable
    {
        /// <summary>
        /// The GUID keeps this instance's folder apart from other tests and from leftovers in the
        /// temp directory.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "smart-upload-" + Guid.NewGuid().ToString("N"));

        public UploadTests()
        {
            // Reset comes first, so the settings and VAT rows below are the only rows the step
            // finds, apart from IssueTypes.
            TestDb.Reset();
            Directory.CreateDirectory(folder);
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // This flag set to true is what the step checks; SettingOffLeavesTheFilesAlone
                // turns it to false to show the folder is then left untouched.
                new Settings(uow) { SettingName = "SavingDeviceFilesToLocalFolder", SettingValue = "true" };
                new Settings(uow) { SettingName = "DeviceFileServerPath", SettingValue = folder };
                // The 22 rate and the N4 exemption are the VAT codes the samples use; the first
                // test checks each stored VAT line got a non-zero VatId.
                new Vats(uow) { Code = "22", Rate = 22.00m };
                new Vats(uow) { Code = "N4", Rate = 0, EIVatExemptionCode = "N4" };
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// A recursive delete also removes Done and any file the step left behind.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>A committed device of the given maker and subfamily; optionally with a committed RT status.</summary>
        static int NewDevice(string producer, string subfamily, string serial, int? rtClosures = null)
        {
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // Each call makes its own producer, subfamily and S1 store rows, so a test with
                // two devices gets two of each.
                var product = new Products(uow)
                {
                    Code = producer + "-" + subfamily,
                    ProducerId = new Producers(uow) { Code = producer },
                    ProductSubfamilyId = new ProductSubfamilies(uow) { Code = subfamily }
                };
                var device = new Devices(uow) { StoreId = new Stores(uow) { Code = "S1" }, ProductId = product, SerialNumber = serial, CashRegister = 1 };
                // An RT status row exists only when rtClosures is given; tests that need an
                // existing row or stored closures count pass it.
                if (rtClosures != null)
                    new RTDeviceStatus(uow) { DeviceId = device, RTClosuresCount = rtClosures.Value };
                uow.CommitChanges();
                // The key is read after CommitChanges, once saving has assigned it.
                return device.DeviceId;
            }
        }

        /// <summary>Copies a sample wrapper of Data/upload into the upload folder, addressed to the device, with optional (old, new) text replacements.</summary>
        void Drop(string sample, int deviceId, params string[] replace)
        {
            // Samples come from the source tree through RepoRoot, not from the build output.
            string json = File.ReadAllText(Path.Combine(TestDb.RepoRoot, "tests", "SMART.Tests", "Data", "upload", sample));
            // replace is read in pairs: replace[0] is swapped for replace[1], replace[2] for
            // replace[3], so its length must be even.
            for (int i = 0; i < replace.Length; i += 2)
                json = json.Replace(replace[i], replace[i + 1]);
            // The quoted placeholder "DEVICE" becomes the id, still a JSON string (id 7 gives
            // "7"); the file keeps the sample's name.
            File.WriteAllText(Path.Combine(folder, sample), json.Replace("\"DEVICE\"", "\"" + deviceId + "\""));
        }

        /// <summary>
        /// Returns names only, sorted, so asserts can compare fixed arrays; a missing Done folder
        /// reads as empty.
        /// </summary>
        string[] Done() => Directory.Exists(Path.Combine(folder, "Done")) ? Directory.GetFiles(Path.Combine(folder, "Done")).Select(Path.GetFileName).OrderBy(x => x).ToArray() : new string[0];

        [Fact]
        public void VatClosureAndRtStatusEndInTheirRowsAndTheFilesInDone()
        {
            int id = NewDevice("EPS", "RTP", "99MEX012345");
            Drop("vat.json", id);
            Drop("rts-epson.json", id);

            // The asserts follow Run directly, so the step's work is finished by the time Run
            // returns.
            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            // Both files are expected in Done in name order, with none left in the folder.
            Assert.Equal(new[] { "rts-epson.json", "vat.json" }, Done());
            Assert.Empty(Directory.GetFiles(folder));
            using (var session = XpoHelper.GetNewSession())
            {
                var file = session.FindObject<DeviceFiles>(CriteriaOperator.Parse("DeviceId.DeviceId = ?", id));
                Assert.Equal(("SNT", "OK", "RECEIVED OK", "123456789"), (file.FileStatus, file.ResultCode, file.AdEStatus, file.OperationId));
                var header = file.DeviceDayHeadersCollection.Single();
                // The cash register matches the serial's first eight characters rather than the
                // device's CashRegister of 1.
                Assert.Equal(("123", "99MEX012", new DateTime(2024, 5, 1, 21, 0, 0)), (header.ClosureNumber, header.CashRegister, header.CreateTime));
                // The totals add up: 92.00 excluded plus 18.04 VAT gives 110.04 included.
                Assert.Equal((92.00m, 18.04m, 110.04m), (header.TotalSalesVatExcluded, header.TotalNetVatValue, header.TotalNetSalesVatIncluded));
                // Sorted by rate, the N4 line comes first and the 22 line second; 10.00 plus 82.00
                // makes the header's 92.00, and 82.00 at 22% is 18.04.
                var vats = header.DeviceDayVatsCollection.OrderBy(v => v.VatRate).ToList();
                Assert.Equal(("N4", 10.00m), (vats[0].ExemptionNature, vats[0].SalesVatExcluded));
                Assert.Equal((22.00m, 82.00m, 100.04m), (vats[1].VatRate, vats[1].SalesVatExcluded, vats[1].NetSalesVatIncluded));
                // A VatId of zero would mean the line was not linked to a Vats row from the
                // constructor.
                Assert.True(vats[0].VatId != 0 && vats[1].VatId != 0);

                var rt = session.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", id));
                Assert.Equal(("02", "08", 'M', 123, "OK"), (rt.RTMainStatus, rt.RTSubStatus, rt.RTType, rt.RTClosuresCount, rt.LastReadResultMessage));
                Assert.Equal(new DateTime(2026, 12, 31), rt.RTExpiryCD);
                Assert.Equal(new DateTime(2026, 6, 1), rt.RTNextFiscalVisit);
                // An empty ApplicationLog shows the step wrote no log rows for these files.
                Assert.Empty(new XPCollection<ApplicationLog>(session));
            }
        }

        [Fact]
        public void V7ClosureWithRejectedResultStoresTotalsActivityAndNextFiscalVisit()
        {
            // rtClosures: 0 creates the RT status row in advance, and the next fiscal visit from
            // the file is expected on that row.
            int id = NewDevice("EPS", "RTP", "99MEX012345", rtClosures: 0);
            Drop("vat-v7.json", id);

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            using (var session = XpoHelper.GetNewSession())
            {
                var file = session.FindObject<DeviceFiles>(CriteriaOperator.Parse("DeviceId.DeviceId = ?", id));
                // A rejected result still stores the file row, with REJ status and the result's
                // code and text.
                Assert.Equal(("REJ", "200", "Dispositivo non attivo", "NOT RECEIVED"), (file.FileStatus, file.ResultCode, file.ResultDescription, file.AdEStatus));
                var header = file.DeviceDayHeadersCollection.Single();
                // These fields exist only in the v7 sample; 60.04 cash plus 50.00 electronic makes
                // 110.04.
                Assert.Equal((10, 60.04m, 50.00m), (header.CommercialDocumentCount, header.CashPayment, header.ElectronicPayment));
                var vat = header.DeviceDayVatsCollection.Single(v => v.VatRate == 22.00m);
                // PartialAmount equals the 22 line's 82.00 excluded amount, and the activity code
                // is stored as a number.
                Assert.Equal((471100, 82.00m, 100.04m), (vat.ActivityCode, vat.PartialAmount, vat.NetSalesVatIncluded));
                var rt = session.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", id));
                Assert.Equal(new DateTime(2026, 4, 1, 10, 0, 0), rt.RTNextFiscalVisit);
            }
        }

        [Fact]
        public void NonAsciiResultTextAndAxonVatWithoutResultAreStored()
        {
            int id = NewDevice("EPS", "RTP", "99MEX012345", rtClosures: 0);
            // The accented replacement text checks that non-ASCII characters are stored unchanged.
            Drop("vat-v7.json", id, "Dispositivo non attivo", "Attività già sospesa");
            int axon = NewDevice("AXN", "RTP", "8AMTN012345");
            // An Axon VAT file whose result has not come back yet.
            Drop("vat.json", axon, "\"ResultFile", "\"NoResultFile");

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            using (var session = XpoHelper.GetNewSession())
            {
                var file = session.FindObject<DeviceFiles>(CriteriaOperator.Parse("DeviceId.DeviceId = ?", id));
                Assert.Equal("Attività già sospesa", file.ResultDescription);
                file = session.FindObject<DeviceFiles>(CriteriaOperator.Parse("DeviceId.DeviceId = ?", axon));
                // Every key starting with ResultFile is renamed, so ResultFileContent stays null
                // while FileName is still stored.
                Assert.Equal(("99MEX012345_20240501T210000_0123_CORRISP.xml", null), (file.FileName, file.ResultFileContent));
                // Totals are stored even when no result is present.
                Assert.Equal(92.00m, file.DeviceDayHeadersCollection.Single().TotalSalesVatExcluded);
            }
        }

        [Fact]
        public void FilesReadBeforeABadFileAreSavedWhenMovedToDone()
        {
            int id = NewDevice("EPS", "RTP", "99MEX012345");
            Drop("rts-epson.json", id);
            // Id 999999 matches no device, since Reset emptied Devices and only one device was
            // created.
            Drop("vat.json", 999999);
            // The good file goes where the job reads first (the folder's own listing order), the unknown device's file after it.
            string[] order = Directory.GetFiles(folder), text = order.Select(File.ReadAllText).OrderBy(t => t.Contains("999999")).ToArray();
            // Texts ordered by whether they contain 999999 (false first) are written back over the
            // listed paths, so the first listed path holds the good content; if vat.json is listed
            // first, it now holds the RT status text.
            File.WriteAllText(order[0], text[0]);
            File.WriteAllText(order[1], text[1]);

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            // Only the first listed file reaches Done, and its RT status is still saved although
            // the batch stops at the bad file.
            Assert.Equal(new[] { Path.GetFileName(order[0]) }, Done());
            using (var session = XpoHelper.GetNewSession())
                Assert.Equal("02", session.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", id)).RTMainStatus);
        }

        [Fact]
        public void EpsonFpStatusTakesClosuresLeftFromTheStoredRtStatus()
        {
            // The stored count of 123 closures is what the FP status upload reads; the expected
            // 2177 depends on it.
            int id = NewDevice("EPS", "RTP", "99MEX-500123", rtClosures: 123);
            Drop("fps-epson.json", id);

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            using (var session = XpoHelper.GetNewSession())
            {
                var fp = session.FindObject<FPDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", id));
                Assert.Equal(("TTTK 1.5.5 build 193", '0', 2177), (fp.CpuRel, fp.MfStatus, fp.DGFEAvailableClosures));
                // The int casts compare the three DGFE values as whole numbers, whatever their
                // stored numeric type.
                Assert.Equal((45, 2, 8), ((int)fp.DGFEUsePercentage, (int)fp.DGFECardSequenceNumber, (int)fp.DGFESize));
            }
        }

        [Fact]
        public void EpsonCashRegisterStatusSavesListedTillsAndDeletesTheMissingOne()
        {
            int id = NewDevice("EPS", "RTS", "99MEX012345");
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // Till 02 exists before the upload but is missing from the sample; Single below
                // fails if it is still there.
                new CashRegisterStatus(uow) { DeviceId = uow.GetObjectByKey<Devices>(id), CashRegisterId = "02" };
                uow.CommitChanges();
            }
            Drop("crs-epson.json", id);

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            using (var session = XpoHelper.GetNewSession())
            {
                var till = new XPCollection<CashRegisterStatus>(session, CriteriaOperator.Parse("DeviceId = ?", id)).Single();
                Assert.Equal(("01", true, 12, 34, 123.45m, "0"), (till.CashRegisterId, till.DayOpen, till.ClosureNumber, till.ReceiptsCount, till.DayTotalAmount, till.Status));
            }
        }

        [Fact]
        public void RejectedLotteryFileStoresItsErrorAndLotteryReceipts()
        {
            // The lottery sample is sent to a DTR device, and its lottery row is found through the
            // device file's key.
            int id = NewDevice("DTR", "RTP", "99MEX012345");
            Drop("lot.json", id);

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            using (var session = XpoHelper.GetNewSession())
            {
                var file = session.FindObject<DeviceFiles>(CriteriaOperator.Parse("DeviceId.DeviceId = ?", id));
                Assert.Equal(("REJ", "00100", "bad", "987"), (file.FileStatus, file.ResultCode, file.ResultDescription, file.OperationId));
                var lottery = session.FindObject<LotteryReceipts>(CriteriaOperator.Parse("DeviceFileId = ?", file.DeviceFileId));
                Assert.Equal(("0123", "SC", 3, 1), (lottery.ClosureNumber, lottery.State, lottery.ReceiptsCount, lottery.ErrorCount));
            }
        }

        [Fact]
        public void FileForAnUnknownDeviceStopsTheBatchAndStaysInTheFolder()
        {
            // No device has id 999999, so this file is expected to stop the batch.
            Drop("rts-epson.json", 999999);

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            // The file stays in the folder under its own name, not moved to Done.
            Assert.Equal(new[] { "rts-epson.json" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.Empty(Done());
            using (var session = XpoHelper.GetNewSession())
                Assert.Empty(new XPCollection<RTDeviceStatus>(session));
        }

        [Fact]
        public void SettingOffLeavesTheFilesAlone()
        {
            int id = NewDevice("EPS", "RTP", "99MEX012345");
            // Plain SQL changes the committed setting after the constructor, so the step reads
            // false.
            TestDb.Exec("UPDATE Settings SET SettingValue = 'false' WHERE SettingName = 'SavingDeviceFilesToLocalFolder'");
            Drop("rts-epson.json", id);

            ServiceSteps.Run("UploadDeviceFilesToDatabase");

            // One file is still in the folder, so nothing was moved.
            Assert.Single(Directory.GetFiles(folder));
            using (var session = XpoHelper.GetNewSession())
                Assert.Empty(new XPCollection<RTDeviceStatus>(session));
        }
    }
}
