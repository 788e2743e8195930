/*
 * Tests Service1's DownloadFromTalbeNo step against the RemoteServicesStandIn process. SdiStandIn
 * starts that process once for the whole test class, on the port App.config gives for
 * EUQES:Local:BaseUrl. The fixture creates the client and signer certificates and the signer files
 * in place. Tests write closure JSON into sdi/corrispettivi of the shared data folder, seed a
 * company by VAT number and run the step twice: the first run creates, signs and submits the
 * request, and the second polls it. Results are read back from SDIMassiveRequests and the imported
 * AEDeviceDayHeaders rows. Because the folder is shared, each test uses its own VAT number so
 * closures from another test do not match.
 */
using System;
using System.Configuration;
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
    /// with the SDI client certificate where App.config looks for it and the signer's.
    /// </summary>
    public sealed class SdiStandIn : IDisposable
    {
        /// <summary>
        /// Taking the port from the EUQES:Local:BaseUrl setting points that URL at this process.
        /// </summary>
        public readonly RemoteServicesStandIn Server = new RemoteServicesStandIn(new Uri(ConfigurationManager.AppSettings["EUQES:Local:BaseUrl"]).Port);
        public string Data => Server.Data;

        public SdiStandIn()
        {
            // The client certificate goes to a fixed path outside Data, which Dispose does not
            // remove. The signer's PFX and its password go inside Data for the server.
            RemoteServicesStandIn.MakePfx("/var/tmp/smart-tests/sdi/client.p12", "SMART SDI client", "smart");
            RemoteServicesStandIn.MakePfx(Path.Combine(Data, "euqes", "signer.pfx"), "SMART EU-QES signer", "smart");
            Server.Write("euqes/signer-password.txt", "smart");
            // The plain values of the encrypted EUQES:Local:Certificate* keys in App.config.
            Server.Write("euqes/account.json", "{\"username\":\"smart-signer\",\"password\":\"smart-signer-password\"}");
            // Created empty so tests can drop closure files straight into it.
            Directory.CreateDirectory(Path.Combine(Data, "sdi", "corrispettivi"));
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// IClassFixture gives all tests here one SdiStandIn, so files one test writes to Data stay
    /// there for the next.
    /// </summary>
    public class SdiMassiveTests : IClassFixture<SdiStandIn>
    {
        readonly SdiStandIn sdi;
        public SdiMassiveTests(SdiStandIn sdi) { this.sdi = sdi; }

        /// <summary>
        /// Each company gets its own new account. The first test expects LastMassiveDownloadTime,
        /// set here to ten days back, to move to the closure's detection time.
        /// </summary>
        static Companies NewCompany(UnitOfWork uow, string vatCode)
        {
            var account = new Accounts(uow) { FirstName = "Account" };
            return new Companies(uow) { AccountId = account, Code = vatCode, Name = "Company " + vatCode, VatCode = vatCode,
                AEMassiveDownloadType = 1, LastMassiveDownloadTime = DateTime.Now.AddDays(-10) };
        }

        /// <summary>
        /// Single requires exactly one request whose file name begins with the VAT number.
        /// </summary>
        static SDIMassiveRequests RequestOf(Session session, string vatCode) =>
            new XPCollection<SDIMassiveRequests>(session, CriteriaOperator.Parse("FileName LIKE ?", vatCode + "_%")).Single();

        [Fact]
        public void DownloadFromTalbeNoSignsSubmitsPollsAndImportsTheClosures()
        {
            TestDb.Reset();
            // Detection time is 21:00 yesterday. It is formatted into the JSON and later expected
            // as the header's CreateTime and the company's LastMassiveDownloadTime.
            DateTime detected = DateTime.Today.AddDays(-1).AddHours(21);
            // Doubled braces in the interpolated verbatim string are literal braces in the JSON.
            File.WriteAllText(Path.Combine(sdi.Data, "sdi", "corrispettivi", "c1.json"), $@"{{""partitaIva"":""01234567890"",""idDispositivo"":""99MEX000001"",
                ""tipo"":""RT"",""progressivo"":""7"",""dataOraRilevazione"":""{detected:yyyy-MM-ddTHH:mm:ss}"",
                ""datiRT"":{{""Totali"":{{""PagatoContanti"":80.00,""PagatoElettronico"":42.00}},
                ""Riepilogo"":[{{""IVA"":{{""AliquotaIVA"":22.00,""Imposta"":22.00}},""Ammontare"":100.00}},{{""Natura"":""N4"",""Ammontare"":10.00,""TotaleAmmontareResi"":10.00}}]}}}}");
            int vatId;
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var store = new Stores(uow) { CompanyId = NewCompany(uow, "01234567890"), Code = "S1" };
                new Devices(uow) { StoreId = store, SerialNumber = "99MEX000001", IsEnabled = true };
                // A 22% rate row whose key the imported VAT line must reference.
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
                // The expected 110 is the sum of the two Ammontare amounts, 100 + 10, and the 10
                // of returns comes from the N4 line.
                Assert.Equal(110m, header.TotalSalesVatExcluded);
                Assert.Equal(10m, header.TotalReturnsVatExcluded);
                Assert.Equal(122m, header.TotalNetSalesVatIncluded);
                // Sorted by rate descending, the 22% line comes first and the N4 exemption line
                // second.
                var vats = header.AEDeviceDayVatsCollection.OrderByDescending(v => v.VatRate).ToList();
                Assert.Equal(2, vats.Count);
                Assert.Equal(vatId, vats[0].VatId);
                Assert.Equal("N4", vats[1].ExemptionNature);
                Assert.Equal(detected, session.GetObjectByKey<Companies>(header.StoreId.CompanyId.CompanyId).LastMassiveDownloadTime);
            }
        }

        [Fact]
        public void UnreadableReceiptLeavesTheRequestUndownloaded()
        {
            TestDb.Reset();
            // The cash amount is written with a decimal comma, so the receipt XML cannot be read.
            File.WriteAllText(Path.Combine(sdi.Data, "sdi", "corrispettivi", "c2.json"), $@"{{""partitaIva"":""01234567892"",""idDispositivo"":""99MEX000002"",
                ""tipo"":""RT"",""progressivo"":""3"",""dataOraRilevazione"":""{DateTime.Today.AddDays(-1).AddHours(21):yyyy-MM-ddTHH:mm:ss}"",
                ""datiRT"":{{""Totali"":{{""PagatoContanti"":""80,00""}},""Riepilogo"":[{{""IVA"":{{""AliquotaIVA"":22.00,""Imposta"":22.00}},""Ammontare"":100.00}}]}}}}");
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var store = new Stores(uow) { CompanyId = NewCompany(uow, "01234567892"), Code = "S2" };
                new Devices(uow) { StoreId = store, SerialNumber = "99MEX000002", IsEnabled = true };
                uow.CommitChanges();
            }

            // Two runs, as in the first test. The download fails on the second, so the request
            // keeps ST01 and no header is imported.
            ServiceSteps.Run("DownloadFromTalbeNo");
            ServiceSteps.Run("DownloadFromTalbeNo");

            using (var session = XpoHelper.GetNewSession())
            {
                var request = RequestOf(session, "01234567892");
                Assert.Equal("ST01", request.StatusCode);
                Assert.NotEqual("Download Successful", request.StatusMessage);
                Assert.Empty(new XPCollection<AEDeviceDayHeaders>(session));
            }
        }

        [Fact]
        public void FailedRequestKeepsItsErrorAndFutureRequestWaits()
        {
            TestDb.Reset();
            // A request file name for a period from tomorrow to 30 days out, following the
            // VAT_yyyyMMdd_yyyyMMdd.xml pattern.
            string future = $"09876543210_{DateTime.Today.AddDays(1):yyyyMMdd}_{DateTime.Today.AddDays(30):yyyyMMdd}.xml";
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // No closure of this VAT number in the data folder: the service answers ST02.
                NewCompany(uow, "09876543210");
                // A pre-seeded request with status USGN and a one-byte RequestFile, but no
                // RequestId.
                new SDIMassiveRequests(uow) { FileName = future, RequestFile = new byte[] { 1 }, StatusCode = "USGN" };
                uow.CommitChanges();
            }

            ServiceSteps.Run("DownloadFromTalbeNo");
            ServiceSteps.Run("DownloadFromTalbeNo");

            using (var session = XpoHelper.GetNewSession())
            {
                var requests = new XPCollection<SDIMassiveRequests>(session).ToList();
                // The other request is the one the runs created for the company.
                var failed = requests.Single(r => r.FileName != future);
                Assert.Equal("ST02", failed.StatusCode);
                Assert.StartsWith("ER05 - ", failed.StatusMessage);
                // Not due yet: left unsigned and unsubmitted for a later run, not refused.
                var waiting = requests.Single(r => r.FileName == future);
                Assert.Equal("USGN", waiting.StatusCode);
                Assert.Null(waiting.RequestId);
            }
        }
    }
}
