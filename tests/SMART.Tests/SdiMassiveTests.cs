using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>
    /// The stand-in server (SDI "servizi massivi" + EU-QES) on the port that tests/SMART.Tests/App.config names,
    /// with a data folder of its own, the SDI client certificate where App.config looks for it and the signer's.
    /// </summary>
    public sealed class SdiStandIn : IDisposable
    {
        const string CertDir = "/var/tmp/smart-tests/sdi";
        public readonly string Data = Path.Combine(Path.GetTempPath(), "smart-sdi-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public SdiStandIn()
        {
            Directory.CreateDirectory(CertDir);
            Directory.CreateDirectory(Path.Combine(Data, "euqes"));
            Directory.CreateDirectory(Path.Combine(Data, "sdi", "corrispettivi"));
            MakePfx(Path.Combine(CertDir, "client.p12"), "SMART SDI client");
            MakePfx(Path.Combine(Data, "euqes", "signer.pfx"), "SMART EU-QES signer");
            File.WriteAllText(Path.Combine(Data, "euqes", "signer-password.txt"), "smart");
            // The plain values of the encrypted EUQES:Local:Certificate* keys in App.config.
            File.WriteAllText(Path.Combine(Data, "euqes", "account.json"), "{\"username\":\"smart-signer\",\"password\":\"smart-signer-password\"}");

            int port = new Uri(ConfigurationManager.AppSettings["EUQES:Local:BaseUrl"]).Port;
            server = Process.Start(new ProcessStartInfo("mono", $"\"{ServerExe()}\" --port {port} --data \"{Data}\"")
            { UseShellExecute = false, RedirectStandardOutput = true });
            Assert.StartsWith("RemoteServices listening", server.StandardOutput.ReadLine());
        }

        /// <summary>A self-signed certificate in a PFX with the legacy encryption Mono reads (password "smart").</summary>
        static void MakePfx(string pfx, string name)
        {
            string pem = pfx + ".pem";
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN={name}\" -keyout \"{pem}\" -out \"{pem}.crt\"");
            Run("openssl", $"pkcs12 -export -in \"{pem}.crt\" -inkey \"{pem}\" -out \"{pfx}\" -passout pass:smart -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            File.Delete(pem);
            File.Delete(pem + ".crt");
        }

        static void Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true });
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception(file + " " + args + ": " + err);
        }

        /// <summary>The stand-in built beside the tests (artifacts layout), else in its own bin folder (built with SMART.sln).</summary>
        static string ServerExe() =>
            new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "RemoteServices"), Path.Combine(TestDb.RepoRoot, "stubs", "RemoteServices", "bin") }
                .Where(Directory.Exists)
                .Select(d => Directory.GetFiles(d, "RemoteServices.exe", SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault())
                .FirstOrDefault(f => f != null) ?? throw new FileNotFoundException("RemoteServices.exe not built: build SMART.sln");

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Data, true);
        }
    }

    public class SdiMassiveTests : IClassFixture<SdiStandIn>
    {
        readonly SdiStandIn sdi;
        public SdiMassiveTests(SdiStandIn sdi) { this.sdi = sdi; }

        static Companies NewCompany(UnitOfWork uow, string vatCode)
        {
            var account = new Accounts(uow) { FirstName = "Account" };
            return new Companies(uow) { AccountId = account, Code = vatCode, Name = "Company " + vatCode, VatCode = vatCode,
                AEMassiveDownloadType = 1, LastMassiveDownloadTime = DateTime.Now.AddDays(-10) };
        }

        static SDIMassiveRequests RequestOf(Session session, string vatCode) =>
            new XPCollection<SDIMassiveRequests>(session, CriteriaOperator.Parse("FileName LIKE ?", vatCode + "_%")).Single();

        [Fact]
        public void DownloadFromTalbeNoSignsSubmitsPollsAndImportsTheClosures()
        {
            TestDb.Reset();
            DateTime detected = DateTime.Today.AddDays(-1).AddHours(21);
            File.WriteAllText(Path.Combine(sdi.Data, "sdi", "corrispettivi", "c1.json"), $@"{{""partitaIva"":""01234567890"",""idDispositivo"":""99MEX000001"",
                ""tipo"":""RT"",""progressivo"":""7"",""dataOraRilevazione"":""{detected:yyyy-MM-ddTHH:mm:ss}"",
                ""datiRT"":{{""Totali"":{{""PagatoContanti"":80.00,""PagatoElettronico"":42.00}},
                ""Riepilogo"":[{{""IVA"":{{""AliquotaIVA"":22.00,""Imposta"":22.00}},""Ammontare"":100.00}},{{""Natura"":""N4"",""Ammontare"":10.00,""TotaleAmmontareResi"":10.00}}]}}}}");
            int vatId;
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var store = new Stores(uow) { CompanyId = NewCompany(uow, "01234567890"), Code = "S1" };
                new Devices(uow) { StoreId = store, SerialNumber = "99MEX000001", IsEnabled = true };
                var vat = new Vats(uow) { Rate = 22 };
                uow.CommitChanges();
                vatId = vat.VatId;
            }

            // First run: the request is made, signed, submitted and found still in progress; the second downloads it.
            ServiceSteps.Run("DownloadFromTalbeNo");
            using (var session = XpoHelper.GetNewSession())
            {
                var request = RequestOf(session, "01234567890");
                Assert.Equal("ST01", request.StatusCode);
                Assert.EndsWith(".xml.p7m", request.FileName);
            }
            ServiceSteps.Run("DownloadFromTalbeNo");

            using (var session = XpoHelper.GetNewSession())
            {
                var request = RequestOf(session, "01234567890");
                Assert.Equal("ST03", request.StatusCode);
                Assert.Equal("Download Successful", request.StatusMessage);
                var header = new XPCollection<AEDeviceDayHeaders>(session).Single();
                Assert.Equal("99MEX000001", header.DeviceId.SerialNumber);
                Assert.Equal(detected, header.CreateTime);
                Assert.Equal(80m, header.CashPayment);
                Assert.Equal(110m, header.TotalSalesVatExcluded);
                Assert.Equal(10m, header.TotalReturnsVatExcluded);
                Assert.Equal(122m, header.TotalNetSalesVatIncluded);
                var vats = header.AEDeviceDayVatsCollection.OrderByDescending(v => v.VatRate).ToList();
                Assert.Equal(2, vats.Count);
                Assert.Equal(vatId, vats[0].VatId);
                Assert.Equal("N4", vats[1].ExemptionNature);
                Assert.Equal(detected, session.GetObjectByKey<Companies>(header.StoreId.CompanyId.CompanyId).LastMassiveDownloadTime);
            }
        }

        [Fact]
        public void FailedRequestKeepsItsErrorAndFutureRequestIsRefused()
        {
            TestDb.Reset();
            string future = $"09876543210_{DateTime.Today.AddDays(1):yyyyMMdd}_{DateTime.Today.AddDays(30):yyyyMMdd}.xml";
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // No closure of this VAT number in the data folder: the service answers ST02.
                NewCompany(uow, "09876543210");
                new SDIMassiveRequests(uow) { FileName = future, RequestFile = new byte[] { 1 }, StatusCode = "USGN" };
                uow.CommitChanges();
            }

            ServiceSteps.Run("DownloadFromTalbeNo");
            ServiceSteps.Run("DownloadFromTalbeNo");

            using (var session = XpoHelper.GetNewSession())
            {
                var requests = new XPCollection<SDIMassiveRequests>(session).ToList();
                var failed = requests.Single(r => r.FileName != future);
                Assert.Equal("ST02", failed.StatusCode);
                Assert.StartsWith("ER05 - ", failed.StatusMessage);
                var refused = requests.Single(r => r.FileName == future);
                Assert.Equal("ST00", refused.StatusCode);
                Assert.Null(refused.RequestId);
            }
        }
    }
}
