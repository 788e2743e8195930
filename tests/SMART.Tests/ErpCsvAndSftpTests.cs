using System;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Renci.SshNet;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>SaveERPFiscalDayHeaders (ERP CSV import) and SendReceiptCSVToSFTP (receipt CSVs to the sshd of scripts/sshd.sh).</summary>
    public class ErpCsvAndSftpTests
    {
        /// <summary>
        /// This is the column order of the ERP CSV. Each import test appends its data rows after
        /// this line, with dates written as dd/MM/yyyy.
        /// </summary>
        const string Header = "SerialNumber,StoreCode,FiscalClosureDate,VatRate,VatExceptionCode,SalesVatExcluded,ReturnsVatExcluded,VoidsVatExcluded,NetSalesVatIncluded,FiscalClosureNumber\n";
        /// <summary>
        /// Both dates are formatted once, when the class is first used, in the day/month/year form
        /// the CSV rows carry.
        /// </summary>
        static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy"), Today = DateTime.Today.ToString("dd/MM/yyyy");

        static string NewFolder()
        {
            // The GUID makes the folder unique per call. The trailing slash lets callers append
            // file names and "done/" by plain concatenation.
            string dir = Path.Combine(Path.GetTempPath(), "smart-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Without an account the setting row has a null AccountId. The import settings pass
        /// account 1, whose settings the import reads.
        /// </summary>
        static void Setting(UnitOfWork uow, string name, string value, Accounts account = null) =>
            new Settings(uow) { AccountId = account, SettingName = name, SettingValue = value };

        /// <summary>Account 1 (the import reads its settings), a store and the device 99MEX000001 of an EPS product; returns the device.</summary>
        static Devices NewDevice(UnitOfWork uow, string serialNumber = "99MEX000001", DateTime? lastReceiptCSVCreateTime = null)
        {
            // Account 1 must already exist. Callers insert it with raw SQL so that its key is
            // fixed at 1.
            var account = uow.GetObjectByKey<Accounts>(1);
            // An existing EPS01 product is reused when FindObject returns one; otherwise a new
            // product is created.
            var product = uow.FindObject<Products>(CriteriaOperator.Parse("Code = 'EPS01'")) ?? new Products(uow) { Code = "EPS01", Name = "Epson" };
            // Each call creates its own company and store, both reusing the codes C1 and S1.
            var store = new Stores(uow) { CompanyId = new Companies(uow) { AccountId = account, Code = "C1" }, Code = "S1" };
            return new Devices(uow) { StoreId = store, ProductId = product, SerialNumber = serialNumber, CashRegister = 1, IsEnabled = true,
                CreateTime = DateTime.Now, LastReceiptCSVCreateTime = lastReceiptCSVCreateTime };
        }

        static string ImportFolder()
        {
            // The account is inserted with an explicit id, which XPO object creation alone would
            // not guarantee.
            TestDb.Reset();
            TestDb.Exec("INSERT INTO Accounts (AccountId, FirstName) VALUES (1, 'Account')");
            string dir = NewFolder();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = uow.GetObjectByKey<Accounts>(1);
                NewDevice(uow);
                // Both import settings are scoped to account 1: the enable flag and the folder the
                // import scans.
                Setting(uow, "ImportERPFromCSVEnabled", "True", account);
                Setting(uow, "ImportERPFromCSVDirectory", dir, account);
                uow.CommitChanges();
            }
            return dir;
        }

        /// <summary>
        /// Ordering by closure number makes headers[0] closure 12 and headers[1] closure 13 in the
        /// assertions.
        /// </summary>
        static ERPFiscalDayHeaders[] Headers(DevExpress.Xpo.Session session) =>
            new XPCollection<ERPFiscalDayHeaders>(session).OrderBy(h => h.ClosureNumber).ToArray();

        [Fact]
        public void SaveERPFiscalDayHeadersImportsEachClosureOfACsvAndMovesTheFileToDone()
        {
            string dir = ImportFolder();
            // Yesterday's two rows share closure 12, one at 22% and one with exemption code N4.
            // Today's row is closure 13 at 10%.
            File.WriteAllText(dir + "erp.csv", Header
                + $"99MEX000001,S1,{Yesterday},22,,100.00,10.00,0,109.80,12\n"
                + $"99MEX000001,S1,{Yesterday},22,N4,50.00,0,0,50.00,12\n"
                + $"99MEX000001,S1,{Today},10,,200.00,0,0,220.00,13\n");

            ServiceSteps.Run("SaveERPFiscalDayHeaders");

            using (var session = XpoHelper.GetNewSession())
            {
                var headers = Headers(session);
                // Rows of the same closure merge into one header, so three CSV rows give two
                // headers.
                Assert.Equal(new[] { "12", "13" }, headers.Select(h => h.ClosureNumber));
                Assert.Equal(DateTime.Today.AddDays(-1), headers[0].ClosureDate);
                // The sales of closure 12 add up as 100 + 50 = 150.
                Assert.Equal(150m, headers[0].TotalSalesVatExcluded);
                // 19.8 is 22% of 100 − 10 = 90, which is also 109.80 − 90. The N4 row adds no VAT
                // because its gross equals its net.
                Assert.Equal(19.8m, headers[0].TotalNetVatValue);
                // The header takes the device's integer CashRegister as the string "1".
                Assert.Equal("1", headers[0].CashRegister);
                // The N4 row is listed at 22 in the CSV but is expected to be stored with rate 0.
                Assert.Equal(0m, headers[0].ERPFiscalDayVatsCollection.Single(v => v.VatExemptionCode == "N4").VatRate);
                // For closure 13, 220 − 200 gives 20 of VAT on its single rate.
                Assert.Equal(20m, Assert.Single(headers[1].ERPFiscalDayVatsCollection).NetVatValue);
            }
            // GetFiles does not descend into subfolders, so the moved file appears only under
            // done.
            Assert.Empty(Directory.GetFiles(dir));
            Assert.True(File.Exists(dir + "done/erp.csv"));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SaveERPFiscalDayHeadersReplacesAReimportedClosureAndRejectsAFileWithAFutureDate()
        {
            string dir = ImportFolder();
            File.WriteAllText(dir + "erp.csv", Header + $"99MEX000001,S1,{Yesterday},22,,100.00,0,0,122.00,12\n");
            ServiceSteps.Run("SaveERPFiscalDayHeaders");
            // This is the same closure 12 with sales of 300. It must replace the first import
            // rather than add a second header.
            File.WriteAllText(dir + "erp.csv", Header + $"99MEX000001,S1,{Yesterday},22,,300.00,0,0,366.00,12\n");
            ServiceSteps.Run("SaveERPFiscalDayHeaders");
            // Closure 14 is valid on its own, but the row for closure 15 is dated tomorrow. The
            // whole file is expected to be refused, so 14 is not imported either.
            File.WriteAllText(dir + "future.csv", Header + $"99MEX000001,S1,{Yesterday},22,,1.00,0,0,1.22,14\n"
                + $"99MEX000001,S1,{DateTime.Today.AddDays(1):dd/MM/yyyy},22,,1.00,0,0,1.22,15\n");
            ServiceSteps.Run("SaveERPFiscalDayHeaders");

            using (var session = XpoHelper.GetNewSession())
            {
                var header = Assert.Single(Headers(session));
                Assert.Equal(300m, header.TotalSalesVatExcluded);
                Assert.Equal(300m, Assert.Single(header.ERPFiscalDayVatsCollection).SalesVatExcluded);
                // Only one VAT row remains in the table, so replacing a closure also removes the
                // VAT rows of the earlier import.
                Assert.Single(new XPCollection<ERPFiscalDayVats>(session));
            }
            // Both erp.csv imports went to done, while the refused future.csv stays where it was.
            Assert.Equal(new[] { dir + "future.csv" }, Directory.GetFiles(dir));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SaveERPFiscalDayHeadersComputesAMissingGrossAmountFromTheVatRate()
        {
            string dir = ImportFolder();
            // The gross column is empty, so the import is expected to compute it as 100 × 1.22 =
            // 122.
            File.WriteAllText(dir + "erp.csv", Header + $"99MEX000001,S1,{Yesterday},22,,100.00,0,0,,12\n");
            ServiceSteps.Run("SaveERPFiscalDayHeaders");

            using (var session = XpoHelper.GetNewSession())
            {
                var header = Assert.Single(Headers(session));
                Assert.Equal(122m, header.TotalNetSalesVatIncluded);
                Assert.Equal(122m, Assert.Single(header.ERPFiscalDayVatsCollection).NetSalesVatIncluded);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SendReceiptCSVToSFTPUploadsTheCsvOfEachNewEpsonRptFileAndSkipsFilesReadBeforeTheLastCsvTime()
        {
            TestDb.Reset();
            TestDb.Exec("INSERT INTO Accounts (AccountId, FirstName) VALUES (1, 'Account')");
            string csvDir = NewFolder(), remoteDir = "upload-" + Guid.NewGuid().ToString("N");
            string port = Environment.GetEnvironmentVariable("SMART_SFTP_PORT") ?? "2222";
            string user = Environment.GetEnvironmentVariable("SMART_SFTP_USER") ?? "smartsftp";
            string password = Environment.GetEnvironmentVariable("SMART_SFTP_PASSWORD") ?? "smartsftp";
            string receipt = File.ReadAllText(Path.Combine(TestDb.RepoRoot, "tests", "SMART.Tests", "Data", "ErpCsvAndSftp", "receipt.txt"));
            // The 123 milliseconds make the final equality check fail if the stored
            // LastReceiptCSVCreateTime loses sub-second precision.
            DateTime readTime = DateTime.Today.AddHours(10.5).AddMilliseconds(123);
            int deviceId, skippedDeviceId;
            using (var sftp = new SftpClient("127.0.0.1", int.Parse(port), user, password))
            {
                sftp.Connect();
                // A remote directory named with a GUID keeps this run's uploads apart from other
                // files on the server.
                sftp.CreateDirectory(remoteDir);
                using (var uow = XpoHelper.GetNewUnitOfWork())
                {
                    var device = NewDevice(uow);
                    // The second device's LastReceiptCSVCreateTime is one minute after its file's
                    // ReadTime, so its file counts as already handled.
                    var skipped = NewDevice(uow, "99MEX000002", readTime.AddMinutes(1));
                    foreach (var d in new[] { device, skipped })
                        new DeviceFiles(uow) { DeviceId = d, FileType = "RPT", FileStatus = "OK", FileName = "RPT_" + d.SerialNumber, FileContent = receipt,
                            ReadTime = readTime, CreateTime = readTime };
                    Setting(uow, "IsUploadDGFEToSFTPEnabled", "True");
                    // The report time starts null; the last assertion checks that the step fills
                    // it in.
                    Setting(uow, "LastReceiptReportTime", null);
                    Setting(uow, "CSVFilePath", csvDir);
                    Setting(uow, "DGFEReceiptSFTPURL", "127.0.0.1");
                    Setting(uow, "DGFEReceiptSFTPPort", port);
                    Setting(uow, "DGFEReceiptSFTPUsername", user);
                    // The password setting is stored in the form
                    // EncryptionManager.EncryptStringAES produces.
                    Setting(uow, "DGFEReceiptSFTPPassword", EncryptionManager.EncryptStringAES(password));
                    // The remote directory is given as an absolute path built from the SFTP
                    // login's working directory.
                    Setting(uow, "DGFEReceiptSFTPRemoteDirectory", sftp.WorkingDirectory + "/" + remoteDir);
                    uow.CommitChanges();
                    deviceId = device.DeviceId;
                    skippedDeviceId = skipped.DeviceId;
                }

                ServiceSteps.Run("SendReceiptCSVToSFTP");

                var uploaded = sftp.ListDirectory(remoteDir).Where(f => f.IsRegularFile).ToArray();
                // Only the first device's file is uploaded, named after the RPT file with a .csv
                // extension.
                Assert.Equal("RPT_99MEX000001.csv", Assert.Single(uploaded).Name);
                string csv = sftp.ReadAllText(uploaded[0].FullName);
                Assert.StartsWith("MATRICOLA DISPOSITIVO;DOCUMENTO;", csv);
                // The fields are separated by semicolons, and the store name is quoted.
                Assert.Contains("99MEX000001;0001-0001;004711;\"NEGOZIO01\";POS01 CASSA 1    ;", csv);
                Assert.Contains("\"CAFFE ESPRESSO\"", csv);
                sftp.DeleteFile(uploaded[0].FullName);
                sftp.DeleteDirectory(remoteDir);
            }
            // After the upload no CSV is left at the top level of the local folder.
            Assert.Empty(Directory.GetFiles(csvDir));
            Directory.Delete(csvDir, true);
            using (var session = XpoHelper.GetNewSession())
            {
                // The processed device's last CSV time moves to its file's ReadTime, while the
                // skipped device keeps its later value.
                Assert.Equal(readTime, session.GetObjectByKey<Devices>(deviceId).LastReceiptCSVCreateTime);
                Assert.Equal(readTime.AddMinutes(1), session.GetObjectByKey<Devices>(skippedDeviceId).LastReceiptCSVCreateTime);
                Assert.NotNull(session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'LastReceiptReportTime'")).SettingValue);
            }
        }

        /// <summary>
        /// These properties give the same environment lookups and defaults as the locals of the
        /// previous test, for the tests that follow.
        /// </summary>
        static string SftpPort => Environment.GetEnvironmentVariable("SMART_SFTP_PORT") ?? "2222";
        static string SftpUser => Environment.GetEnvironmentVariable("SMART_SFTP_USER") ?? "smartsftp";
        static string SftpPassword => Environment.GetEnvironmentVariable("SMART_SFTP_PASSWORD") ?? "smartsftp";

        /// <summary>The CSVFilePath setting and the DGFEReceiptSFTP* settings of the sshd of scripts/sshd.sh.</summary>
        static void SftpSettings(UnitOfWork uow, string csvDir, string remoteDir)
        {
            Setting(uow, "CSVFilePath", csvDir);
            Setting(uow, "DGFEReceiptSFTPURL", "127.0.0.1");
            Setting(uow, "DGFEReceiptSFTPPort", SftpPort);
            Setting(uow, "DGFEReceiptSFTPUsername", SftpUser);
            Setting(uow, "DGFEReceiptSFTPPassword", EncryptionManager.EncryptStringAES(SftpPassword));
            Setting(uow, "DGFEReceiptSFTPRemoteDirectory", remoteDir);
        }

        /// <summary>
        /// Neither the upload flag nor any SFTP setting is present. The CSV is still expected in
        /// CSVFilePath, and the device's last CSV time is still expected to be set.
        /// </summary>
        [Fact]
        public void SendReceiptCSVToSFTPWithoutSftpSettingsStillWritesTheCsvAndAdvancesTheLastCsvTime()
        {
            TestDb.Reset();
            TestDb.Exec("INSERT INTO Accounts (AccountId, FirstName) VALUES (1, 'Account')");
            string csvDir = NewFolder();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                new DeviceFiles(uow) { DeviceId = NewDevice(uow), FileType = "RPT", FileStatus = "OK", FileName = "RPT_1", ReadTime = DateTime.Now, CreateTime = DateTime.Now,
                    FileContent = File.ReadAllText(Path.Combine(TestDb.RepoRoot, "tests", "SMART.Tests", "Data", "ErpCsvAndSftp", "receipt.txt")) };
                Setting(uow, "LastReceiptReportTime", null);
                Setting(uow, "CSVFilePath", csvDir);
                uow.CommitChanges();
            }

            ServiceSteps.Run("SendReceiptCSVToSFTP");

            Assert.True(File.Exists(csvDir + "RPT_1.csv"));
            using (var session = XpoHelper.GetNewSession())
                Assert.NotNull(session.FindObject<Devices>(null).LastReceiptCSVCreateTime);
            Directory.Delete(csvDir, true);
        }

        /// <summary>
        /// No database is used. The password is passed in plain text through SFTPSettings, and the
        /// name is given without its extension, as the expected A1.csv path shows.
        /// </summary>
        [Fact]
        public void SendCSVManuallyUploadsTheNamedCsvAndMovesItToDone()
        {
            string csvDir = NewFolder(), remoteDir = "manual-" + Guid.NewGuid().ToString("N");
            File.WriteAllText(csvDir + "A1.csv", "MATRICOLA DISPOSITIVO");
            using (var sftp = new SftpClient("127.0.0.1", int.Parse(SftpPort), SftpUser, SftpPassword))
            {
                sftp.Connect();
                sftp.CreateDirectory(remoteDir);
                new Models.CreateReceiptCSV().SendCSVManually(new Models.SFTPSettings { SFTPURL = "127.0.0.1", SFTPPort = int.Parse(SftpPort), SFTPUserName = SftpUser,
                    SFTPPassword = SftpPassword, CSVPath = csvDir, SFTPRemoteDirectory = sftp.WorkingDirectory + "/" + remoteDir }, "A1");
                Assert.Equal("MATRICOLA DISPOSITIVO", sftp.ReadAllText(remoteDir + "/A1.csv"));
                sftp.DeleteFile(remoteDir + "/A1.csv");
                sftp.DeleteDirectory(remoteDir);
            }
            // After the upload the file has moved from the CSV folder into its done subfolder.
            Assert.Empty(Directory.GetFiles(csvDir));
            Assert.True(File.Exists(csvDir + "done/A1.csv"));
            Directory.Delete(csvDir, true);
        }

        /// <summary>
        /// The first call finds none of the closure's files and is expected to queue one FS_EX task
        /// carrying closure number 7. The second call runs once the ZRP, VAT and RPT files exist.
        /// It must log that the task already exists instead of queueing another, and it uploads all
        /// three files.
        /// </summary>
        [Fact]
        public void SendFiscalExpertFilesToSFTPQueuesOneFetchTaskWhileFilesAreMissingAndUploadsThemOnceAllArePresent()
        {
            string csvDir = NewFolder(), remoteDir = "expert-" + Guid.NewGuid().ToString("N");
            TestDb.Reset();
            TestDb.Exec("INSERT INTO Accounts (AccountId, FirstName) VALUES (1, 'Account')");
            // A memory target captures every NLog message, so the test can look for the "already
            // exists" log line.
            var log = new NLog.Targets.MemoryTarget { Layout = "${message}" };
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(log);
            NLog.LogManager.Configuration = config;
            using (var sftp = new SftpClient("127.0.0.1", int.Parse(SftpPort), SftpUser, SftpPassword))
            using (var uow = XpoHelper.GetNewUnitOfWork())
            try
            {
                sftp.Connect();
                sftp.CreateDirectory(remoteDir);
                var device = NewDevice(uow);
                new TaskTypes(uow) { Code = "FS_EX", Name = "Fiscal expert" };
                SftpSettings(uow, csvDir, sftp.WorkingDirectory + "/" + remoteDir);
                uow.CommitChanges();
                // The alerter works in this test's unit of work, so it sees the device and files
                // created here.
                var alerter = new AlertsService.Alerter { unitOfWork = uow };

                alerter.SendFiscalExpertFilesToSFTP(device, DateTime.Today, 7);
                using (var session = XpoHelper.GetNewSession())
                {
                    // Exactly one device task must exist, and its type and parameters are read
                    // through DeviceTasks.TaskId.
                    var task = Assert.Single(new XPCollection<DeviceTasks>(session)).TaskId;
                    Assert.Equal("FS_EX", task.TaskTypeId.Code);
                    Assert.Contains("<ClosureNumber>7</ClosureNumber>", task.TaskParameters);
                }
                // No task existed before the first call, so that call must not log the duplicate
                // message.
                Assert.DoesNotContain(log.Logs, l => l.StartsWith("Fiscal Expert task already exists"));

                foreach (var type in new[] { "ZRP", "VAT", "RPT" })
                    new DeviceFiles(uow) { DeviceId = device, FileType = type, FileName = "99MEX000001_0007_" + type, FileContent = type, CreateTime = DateTime.Now };
                uow.CommitChanges();
                alerter.SendFiscalExpertFilesToSFTP(device, DateTime.Today, 7);
                Assert.Contains(log.Logs, l => l.StartsWith("Fiscal Expert task already exists"));
                // The uploaded names take their extension from the file type: .xml for VAT and
                // .txt for ZRP and RPT.
                Assert.Equal(new[] { "99MEX000001_0007_RPT.txt", "99MEX000001_0007_VAT.xml", "99MEX000001_0007_ZRP.txt" },
                    sftp.ListDirectory(remoteDir).Where(f => f.IsRegularFile).Select(f => f.Name).OrderBy(n => n));
                Assert.Equal("VAT", sftp.ReadAllText(remoteDir + "/99MEX000001_0007_VAT.xml"));
                foreach (var f in sftp.ListDirectory(remoteDir).Where(f => f.IsRegularFile))
                    sftp.DeleteFile(f.FullName);
                sftp.DeleteDirectory(remoteDir);
            }
            finally
            {
                // Clearing the configuration stops later tests from logging into this memory
                // target.
                NLog.LogManager.Configuration = null;
            }
            Directory.Delete(csvDir, true);
        }

        /// <summary>An Epson journal line: left text and right-aligned amount in 46 columns.</summary>
        static string Line(string left, string right = "") => left.PadRight(46 - right.Length) + right;

        /// <summary>
        /// Amounts in the journal use the Italian form 1.201,20, which must decode to 1201.2.
        /// GetReceiptsNew is called twice, and the second result must still hold exactly one
        /// receipt with one payment row.
        /// </summary>
        [Fact]
        public void EpsonDecoderDecodesAJournalTwiceAndWritesItsRowsWithPointDecimalsUnderAnItalianCulture()
        {
            var decoder = new Models.EpsonReceiptDecoder(string.Join("\n", Line("NEGOZIO01 MILANO"), Line("DOCUMENTO  COMMERCIALE"),
                Line("DESCRIZIONE                 IVA      Prezzo(€)"), Line("CAFFE ESPRESSO           22,00", "1.201,20"),
                Line("TOTALE COMPLESSIVO", "1.201,20"), Line("13-12-2026 10:30"), Line("DOCUMENTO N. 0001-0001"), Line("99MEX000001"),
                Line("DETTAGLIO FORME di PAGAMENTO"), Line("CONTANTI", "1.201,20")));
            decoder.GetReceiptsNew();
            var receipts = decoder.GetReceiptsNew();
            Assert.Equal(1201.2m, Assert.Single(Assert.Single(receipts).PaymentRows).Value);

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The output strings are built under it-IT, where the default decimal separator is a
            // comma. The expected rows use points, so the formatting must not depend on the thread
            // culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("it-IT");
            string products, payments;
            try
            {
                products = decoder.GetProductsString(receipts);
                payments = decoder.GetPaymentsString(receipts);
            }
            finally
            {
                // The original culture is restored even if building the strings throws, so later
                // tests keep the culture they started with.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            // Row 0 of each string is a header line. TrimEnd drops any trailing line-end character
            // before the suffix compare.
            Assert.EndsWith(",0001-0001,,CAFFE ESPRESSO,1.00,22.00,1201.20,1201.20", products.Split('\n')[1].TrimEnd());
            Assert.EndsWith(",0001-0001,,CONTANTI,1201.20,0.00", payments.Split('\n')[1].TrimEnd());
        }
    }
}
