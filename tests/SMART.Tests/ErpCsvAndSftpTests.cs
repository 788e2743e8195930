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
        const string Header = "SerialNumber,StoreCode,FiscalClosureDate,VatRate,VatExceptionCode,SalesVatExcluded,ReturnsVatExcluded,VoidsVatExcluded,NetSalesVatIncluded,FiscalClosureNumber\n";
        static readonly string Yesterday = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy"), Today = DateTime.Today.ToString("dd/MM/yyyy");

        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "smart-" + Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void Setting(UnitOfWork uow, string name, string value, Accounts account = null) =>
            new Settings(uow) { AccountId = account, SettingName = name, SettingValue = value };

        /// <summary>Account 1 (the import reads its settings), a store and the device 99MEX000001 of an EPS product; returns the device.</summary>
        static Devices NewDevice(UnitOfWork uow, string serialNumber = "99MEX000001", DateTime? lastReceiptCSVCreateTime = null)
        {
            var account = uow.GetObjectByKey<Accounts>(1);
            var product = uow.FindObject<Products>(CriteriaOperator.Parse("Code = 'EPS01'")) ?? new Products(uow) { Code = "EPS01", Name = "Epson" };
            var store = new Stores(uow) { CompanyId = new Companies(uow) { AccountId = account, Code = "C1" }, Code = "S1" };
            return new Devices(uow) { StoreId = store, ProductId = product, SerialNumber = serialNumber, CashRegister = 1, IsEnabled = true,
                CreateTime = DateTime.Now, LastReceiptCSVCreateTime = lastReceiptCSVCreateTime };
        }

        static string ImportFolder()
        {
            TestDb.Reset();
            TestDb.Exec("INSERT INTO Accounts (AccountId, FirstName) VALUES (1, 'Account')");
            string dir = NewFolder();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = uow.GetObjectByKey<Accounts>(1);
                NewDevice(uow);
                Setting(uow, "ImportERPFromCSVEnabled", "True", account);
                Setting(uow, "ImportERPFromCSVDirectory", dir, account);
                uow.CommitChanges();
            }
            return dir;
        }

        static ERPFiscalDayHeaders[] Headers(DevExpress.Xpo.Session session) =>
            new XPCollection<ERPFiscalDayHeaders>(session).OrderBy(h => h.ClosureNumber).ToArray();

        [Fact]
        public void SaveERPFiscalDayHeadersImportsEachClosureOfACsvAndMovesTheFileToDone()
        {
            string dir = ImportFolder();
            File.WriteAllText(dir + "erp.csv", Header
                + $"99MEX000001,S1,{Yesterday},22,,100.00,10.00,0,109.80,12\n"
                + $"99MEX000001,S1,{Yesterday},22,N4,50.00,0,0,50.00,12\n"
                + $"99MEX000001,S1,{Today},10,,200.00,0,0,220.00,13\n");

            ServiceSteps.Run("SaveERPFiscalDayHeaders");

            using (var session = XpoHelper.GetNewSession())
            {
                var headers = Headers(session);
                Assert.Equal(new[] { "12", "13" }, headers.Select(h => h.ClosureNumber));
                Assert.Equal(DateTime.Today.AddDays(-1), headers[0].ClosureDate);
                Assert.Equal(150m, headers[0].TotalSalesVatExcluded);
                Assert.Equal(19.8m, headers[0].TotalNetVatValue);
                Assert.Equal("1", headers[0].CashRegister);
                Assert.Equal(0m, headers[0].ERPFiscalDayVatsCollection.Single(v => v.VatExemptionCode == "N4").VatRate);
                Assert.Equal(20m, Assert.Single(headers[1].ERPFiscalDayVatsCollection).NetVatValue);
            }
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
            File.WriteAllText(dir + "erp.csv", Header + $"99MEX000001,S1,{Yesterday},22,,300.00,0,0,366.00,12\n");
            ServiceSteps.Run("SaveERPFiscalDayHeaders");
            File.WriteAllText(dir + "future.csv", Header + $"99MEX000001,S1,{Yesterday},22,,1.00,0,0,1.22,14\n"
                + $"99MEX000001,S1,{DateTime.Today.AddDays(1):dd/MM/yyyy},22,,1.00,0,0,1.22,15\n");
            ServiceSteps.Run("SaveERPFiscalDayHeaders");

            using (var session = XpoHelper.GetNewSession())
            {
                var header = Assert.Single(Headers(session));
                Assert.Equal(300m, header.TotalSalesVatExcluded);
                Assert.Equal(300m, Assert.Single(header.ERPFiscalDayVatsCollection).SalesVatExcluded);
                Assert.Single(new XPCollection<ERPFiscalDayVats>(session));
            }
            Assert.Equal(new[] { dir + "future.csv" }, Directory.GetFiles(dir));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SaveERPFiscalDayHeadersComputesAMissingGrossAmountFromTheVatRate()
        {
            string dir = ImportFolder();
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
            DateTime readTime = DateTime.Today.AddHours(10.5).AddMilliseconds(123);
            int deviceId, skippedDeviceId;
            using (var sftp = new SftpClient("127.0.0.1", int.Parse(port), user, password))
            {
                sftp.Connect();
                sftp.CreateDirectory(remoteDir);
                using (var uow = XpoHelper.GetNewUnitOfWork())
                {
                    var device = NewDevice(uow);
                    var skipped = NewDevice(uow, "99MEX000002", readTime.AddMinutes(1));
                    foreach (var d in new[] { device, skipped })
                        new DeviceFiles(uow) { DeviceId = d, FileType = "RPT", FileStatus = "OK", FileName = "RPT_" + d.SerialNumber, FileContent = receipt,
                            ReadTime = readTime, CreateTime = readTime };
                    Setting(uow, "IsUploadDGFEToSFTPEnabled", "True");
                    Setting(uow, "LastReceiptReportTime", null);
                    Setting(uow, "CSVFilePath", csvDir);
                    Setting(uow, "DGFEReceiptSFTPURL", "127.0.0.1");
                    Setting(uow, "DGFEReceiptSFTPPort", port);
                    Setting(uow, "DGFEReceiptSFTPUsername", user);
                    Setting(uow, "DGFEReceiptSFTPPassword", EncryptionManager.EncryptStringAES(password));
                    Setting(uow, "DGFEReceiptSFTPRemoteDirectory", sftp.WorkingDirectory + "/" + remoteDir);
                    uow.CommitChanges();
                    deviceId = device.DeviceId;
                    skippedDeviceId = skipped.DeviceId;
                }

                ServiceSteps.Run("SendReceiptCSVToSFTP");

                var uploaded = sftp.ListDirectory(remoteDir).Where(f => f.IsRegularFile).ToArray();
                Assert.Equal("RPT_99MEX000001.csv", Assert.Single(uploaded).Name);
                string csv = sftp.ReadAllText(uploaded[0].FullName);
                Assert.StartsWith("MATRICOLA DISPOSITIVO;DOCUMENTO;", csv);
                Assert.Contains("99MEX000001;0001-0001;004711;\"NEGOZIO01\";POS01 CASSA 1    ;", csv);
                Assert.Contains("\"CAFFE ESPRESSO\"", csv);
                sftp.DeleteFile(uploaded[0].FullName);
                sftp.DeleteDirectory(remoteDir);
            }
            Assert.Empty(Directory.GetFiles(csvDir));
            Directory.Delete(csvDir, true);
            using (var session = XpoHelper.GetNewSession())
            {
                Assert.Equal(readTime, session.GetObjectByKey<Devices>(deviceId).LastReceiptCSVCreateTime);
                Assert.Equal(readTime.AddMinutes(1), session.GetObjectByKey<Devices>(skippedDeviceId).LastReceiptCSVCreateTime);
                Assert.NotNull(session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'LastReceiptReportTime'")).SettingValue);
            }
        }
    }
}
