/*
 * Runs the DownloadFromFiscalAuthority service step against a local HTTP server on the port of
 * AdEApiHost from the application config, fed with JSON files for users, devices and closures.
 * Seed resets the database, starts that server, creates the company certificate under the
 * CertificatesPath directory, and stores matching credentials, devices, VAT rates and any open
 * issues. The tests then check AEDeviceDayHeaders, AEDeviceDayVats, RTDeviceStatus, DeviceFiles
 * and Issues. Two tests also check, through PlaywrightProcesses reading /proc, that a run leaves
 * no Playwright process, and one checks that a second run imports nothing twice.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>DownloadFromFiscalAuthority against the AdE stand-in (stubs/RemoteServices) on the port of the AdE hosts in App.config.</summary>
    public class FiscalAuthorityTests : IDisposable
    {
        /// <summary>
        /// Set by Seed and disposed by Dispose. xUnit creates a new instance for each test, so each
        /// test gets its own server.
        /// </summary>
        RemoteServicesStandIn ade;

        [Fact]
        public void DownloadImportsClosuresOnce()
        {
            Seed("pw");
            // OP1 is on device 000001 four days ago with a 22% row and an exempt row, OP2 is three
            // days ago, and OP3 is on device 000002 two days ago, rejected and without detail.
            // Amounts use dot thousands separators and comma decimals.
            ade.Write("ade/corrispettivi/c.json", new object[] {
                Closure("OP1", "99MEX000001", -4, "ELABORATO", new { matricolaCassa = "99MEX000001", imponibile = "1.000,00", imposta = "220,00", resi = "10,00", annullato = "0,00",
                    datiContabiliRT_MC = new object[] { new { aliquota = "22.00", imponibile = "1.000,00", imposta = "220,00", resi = "10,00", natura = "", progressivo = "1" },
                        new { aliquota = "0.00", imponibile = "50,00", imposta = "0,00", natura = "Esenti", progressivo = "2" } } }),
                Closure("OP2", "99MEX000001", -3, "ELABORATO", new { imponibile = "100,00", imposta = "22,00",
                    datiContabiliRT_MC = new object[] { new { aliquota = "22.00", imponibile = "100,00", imposta = "22,00", natura = "", progressivo = "1" } } }),
                Closure("OP3", "99MEX000002", -2, "SCARTATO", null) });

            ServiceSteps.Run("DownloadFromFiscalAuthority");
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var headers = new XPCollection<AEDeviceDayHeaders>(uow).OrderBy(h => h.OperationId).ToList();
                Assert.Equal(new[] { "OP1", "OP2", "OP3" }, headers.Select(h => h.OperationId));
                Assert.Equal(new[] { "ELABORATO", "ELABORATO", "SCARTATO" }, headers.Select(h => h.State));
                // 1210 = 1000 taxable + 220 tax - 10 returns of OP1.
                Assert.Equal(1210m, headers[0].TotalNetSalesVatIncluded);
                // CreateTime comes from dataRilevazione (21:00 four days ago), not from the 22:00
                // transmission time.
                Assert.Equal(DateTime.Today.AddDays(-4).AddHours(21), headers[0].CreateTime);
                var vats = new XPCollection<AEDeviceDayVats>(uow).OrderBy(v => v.AEDeviceDayVatId).ToList();
                Assert.Equal(new[] { "OP1", "OP1", "OP2" }, vats.Select(v => v.AEDeviceDayHeaderId.OperationId));
                // Per row: OP1's 22% row is 1000 + 220 - 10 = 1210, its exempt row is 50 + 0 = 50,
                // and OP2's row is 100 + 22 = 122. OP3 has no detail and so no rows.
                Assert.Equal(new[] { 1000m, 50m, 100m }, vats.Select(v => v.SalesVatExcluded));
                Assert.Equal(new[] { 1210m, 50m, 122m }, vats.Select(v => v.NetSalesVatIncluded));
                // The exempt row's nature "Esenti" resolves to the seeded rate-0 Vats row whose
                // EIVatExemptionCode is N4.
                Assert.Equal(new[] { "N4" }, vats.Where(v => v.ExemptionNature == "Esenti").Select(v => uow.GetObjectByKey<Vats>(v.VatId).EIVatExemptionCode));
                var status = new XPCollection<RTDeviceStatus>(uow).OrderBy(s => s.DeviceId.SerialNumber).ToList();
                // Ordered by serial: first 000001, listed IN_SERVIZIO in the device file, then
                // 000002, listed ATTIVATO.
                Assert.Equal(new[] { "02", "01" }, status.Select(s => s.RTMainStatus));
                Assert.Equal(new[] { null, "07" }, status.Select(s => s.RTSubStatus));
                // The rejected closure was detected before it was transmitted: a REJ file of the second device.
                var file = Assert.Single(new XPCollection<DeviceFiles>(uow));
                Assert.Equal(("OP3", "REJ", "99MEX000002"), (file.OperationId, file.FileStatus, file.DeviceId.SerialNumber));
            }

            // Nothing of the run is left behind: no Playwright driver or browser, no extra certificate handler.
            Assert.Equal(0, PlaywrightProcesses());
            // Counted after the first run, so the second run can be checked to add no net handler
            // to the certificate validation callback.
            int handlers = ServicePointManager.ServerCertificateValidationCallback.GetInvocationList().Length;

            // The next run finds the same closures again: none is imported twice.
            ServiceSteps.Run("DownloadFromFiscalAuthority");
            Assert.Equal(0, PlaywrightProcesses());
            Assert.Equal(handlers, ServicePointManager.ServerCertificateValidationCallback.GetInvocationList().Length);
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // Three of each, although the second run sees the same three closures.
                Assert.Equal(3, new XPCollection<AEDeviceDayHeaders>(uow).Count);
                Assert.Equal(3, new XPCollection<AEDeviceDayVats>(uow).Count);
                Assert.Single(new XPCollection<DeviceFiles>(uow));
            }
        }

        [Fact]
        public void WrongCredentialsOpenAE1AndLeaveAE3Open()
        {
            // The password "wrong" does not match the server's users.json, and AE2 and AE3 are
            // open company issues before the run.
            Seed("wrong", "AE2", "AE3");

            ServiceSteps.Run("DownloadFromFiscalAuthority");
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // The type codes of every issue still open, sorted so the assertion does not
                // depend on order.
                var open = new XPCollection<Issues>(uow, CriteriaOperator.Parse("CloseTime IS NULL")).Select(i => i.IssueTypeId.IssueTypeId).OrderBy(t => t);
                // AE2 (password expiring) gives way to AE1; the connection issue AE3 is not closed by a failed login.
                Assert.Equal(new[] { "AE1", "AE3" }, open);
            }
        }

        [Fact]
        public void FailedDeviceListingAfterLoginClosesTheBrowser()
        {
            Seed("pw");
            // A lone "{" is not valid JSON, so the device listing fails after a successful login.
            ade.Write("ade/dispositivi/d.json", "{");

            ServiceSteps.Run("DownloadFromFiscalAuthority");
            Assert.Equal(0, PlaywrightProcesses());
        }

        /// <summary>Live processes started under this one whose command line names Playwright (its driver, the browser it launched).</summary>
        static int PlaywrightProcesses()
        {
            var procs = new Dictionary<int, (int parent, string cmd)>();
            // Each numeric directory under /proc is a live or zombie process, so this count works
            // only on Linux.
            foreach (var dir in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
                try
                {
                    // Splitting after the last ')' skips the command name, which may itself
                    // contain spaces or parentheses. The remaining text starts with a space, so
                    // item 0 is empty, item 1 is the state and item 2 the parent pid.
                    string[] stat = File.ReadAllText(dir + "/stat").Split(')').Last().Split(' ');
                    // Zombies (state Z) have already exited and are left out. A process that ends
                    // during the scan makes its files unreadable, and the swallowed IOException
                    // leaves it out too.
                    if (stat[1] != "Z") procs[int.Parse(Path.GetFileName(dir))] = (int.Parse(stat[2]), File.ReadAllText(dir + "/cmdline"));
                }
                catch (IOException) { }
            int self = Process.GetCurrentProcess().Id;
            // Declared before it is assigned so the lambda can call itself.
            Func<int, bool> mine = null;
            // Walks parent links up to this test process. Pid 1 or an unknown parent ends the walk
            // with false, so only descendants count.
            mine = pid => pid == self || (pid > 1 && procs.TryGetValue(pid, out var p) && mine(p.parent));
            // /proc cmdline separates arguments with NUL characters, which does not stop Contains
            // from finding the text.
            return procs.Count(p => p.Value.cmd.Contains("playwright") && mine(p.Key));
        }

        /// <summary>An account, a company with AdE credentials and its certificate, two disabled AdE devices and the settings the download reads.</summary>
        void Seed(string password, params string[] openIssues)
        {
            TestDb.Reset();
            // Using the port of AdEApiHost lets the step's configured hosts reach this server
            // without changing any setting.
            ade = new RemoteServicesStandIn(new Uri(ConfigurationManager.AppSettings["AdEApiHost"]).Port);
            string certs = Path.Combine(ade.Data, "certs");
            // The certificate lands at certs/C1/Certificate.pfx with passphrase "secret", matching
            // the company's Code and AECertPassphrase below.
            RemoteServicesStandIn.MakePfx(Path.Combine(certs, "C1", "Certificate.pfx"), "C1", "secret");
            // A single user, USR0001, with password "pw" and PIN 1234, delegated as DLGCF0001 for
            // VAT number 01234567890; these are the values the company stores.
            ade.Write("ade/users.json", new[] { new { login = "USR0001", password = "pw", pin = "1234",
                incarichi = new[] { new { codiceFiscale = "DLGCF0001", denominazione = "Negozi Srl", partiteIva = new[] { "01234567890" } } } } });
            ade.Write("ade/dispositivi/d.json", new[] { new { idDispositivo = "99MEX000001", uid = "u1", stato = "IN_SERVIZIO", tipologia = "RT" },
                new { idDispositivo = "99MEX000002", uid = "u2", stato = "ATTIVATO", tipologia = "RT" } });
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var account = new Accounts(uow) { FirstName = "Account" };
                // AEPassword is the only credential the tests vary.
                var company = new Companies(uow) { AccountId = account, Code = "C1", Name = "Negozi Srl", VatCode = "01234567890", AELogin = "USR0001",
                    AEPassword = password, AEPin = "1234", AECertPassphrase = "secret", AEDelegateFiscalCode = "DLGCF0001", IsEncrypted = false };
                var store = new Stores(uow) { CompanyId = company, Code = "S1", Name = "Negozio 1" };
                var product = new Products(uow) { Code = "RTP" };
                for (int i = 1; i <= 2; i++)
                    new Devices(uow) { StoreId = store, ProductId = product, SerialNumber = "99MEX00000" + i, CashRegister = i, IsAdEEnabled = true, CreateTime = DateTime.Now };
                new Settings(uow) { SettingName = "CertificatesPath", SettingValue = certs };
                // Ten days back, earlier than every closure the tests write.
                new Settings(uow) { SettingName = "ClosureDownloadStartDate", SettingValue = DateTime.Today.AddDays(-10).ToString() };
                new Vats(uow) { Rate = 22 };
                // The rate-0 row with code N4 is what the exempt VAT row resolves to.
                new Vats(uow) { Rate = 0, EIVatExemptionCode = "N4" };
                // Issue types are fetched by key, so each code passed must already exist in the
                // reset database.
                foreach (var type in openIssues)
                    new Issues(uow) { CompanyId = company, IssueTypeId = uow.GetObjectByKey<IssueTypes>(type), OpenTime = DateTime.Now };
                uow.CommitChanges();
            }
        }

        /// <summary>
        /// A closure the given number of days from today (negative means past), detected at 21:00
        /// and transmitted at 22:00, both written as local time without an offset.
        /// </summary>
        static object Closure(string id, string device, int day, string state, object detail) => new
        {
            idOperazione = id, idDispositivo = device, stato = state, dettaglio = detail,
            dataRilevazione = DateTime.Today.AddDays(day).AddHours(21).ToString("yyyy-MM-ddTHH:mm:ss"),
            dataOraTrasmissione = DateTime.Today.AddDays(day).AddHours(22).ToString("yyyy-MM-ddTHH:mm:ss"),
        };

        /// <summary>
        /// ade is null if a test never called Seed.
        /// </summary>
        public void Dispose() => ade?.Dispose();
    }
}
