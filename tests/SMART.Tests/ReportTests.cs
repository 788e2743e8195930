/*
 * Drives Service1's GenerateReport step against a reset database and an SmtpListener, then checks
 * the mails it sends and the PDF files it writes. Each test seeds rows through a unit of work with
 * Scene and Setting, commits, runs the step by reflection and waits on the listener for the
 * expected number of messages. Pdf finds attachments in the raw message text and base64-decodes
 * them, and Mail picks mails by a subject or attachment-name fragment. A second run, or a short
 * WaitFor that must time out, shows what the step does not send again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>Service1's GenerateReport step: issues, financial and fees-balancing reports, licence and new-device mails.</summary>
    public class ReportTests
    {
        /// <summary>Account 1 (the licence and new-device mails read that key only) with its SMTP, one company, store and device.</summary>
        static Devices Scene(UnitOfWork uow, SmtpListener smtp, out Accounts account)
        {
            // Restarts account numbering at 1 so the Accounts row created below gets that key.
            TestDb.Exec("ALTER TABLE Accounts AUTO_INCREMENT = 1");
            // The account's SMTP fields point at the test listener, so every mail the step sends
            // for this account lands in smtp.Messages.
            account = new Accounts(uow) { FirstName = "Acme", SMTPHost = "127.0.0.1", SMTPPort = smtp.Port, SMTPReportEmailSource = "smart@test.local" };
            var store = new Stores(uow) { CompanyId = new Companies(uow) { AccountId = account, Code = "C1", Name = "Acme Spa" }, Code = "S1", Name = "Store 1" };
            // The device is enabled and was created an hour ago. A test that must not see a
            // new-device mail moves CreateTime back.
            return new Devices(uow) { StoreId = store, SerialNumber = "99MEX000001", IsEnabled = true, CreateTime = DateTime.Now.AddHours(-1) };
        }

        /// <summary>
        /// The setting is only attached to the unit of work; the caller's CommitChanges saves it.
        /// </summary>
        static void Setting(UnitOfWork uow, Accounts account, string name, string value) =>
            new Settings(uow) { AccountId = account, SettingName = name, SettingValue = value };

        /// <summary>
        /// Single fails unless exactly one received message contains the fragment, so each fragment
        /// used must be unique among the run's mails.
        /// </summary>
        static string Mail(SmtpListener smtp, string subject) => smtp.Messages.Single(m => m.Contains(subject));

        /// <summary>The text of a PDF attachment of a raw message.</summary>
        static string Pdf(string message, string fileName)
        {
            // Matches the attachment's name= parameter, quoted or not, and skips the rest of that
            // line and any further header lines up to the blank line. It then captures the base64
            // block. The \r? parts let it match both CRLF and the line ends the listener stores.
            var part = Regex.Match(message, "name=\"?" + Regex.Escape(fileName) + "[^\\n]*\\n(?:[^\\r\\n]+\\r?\\n)*\\r?\\n([A-Za-z0-9+/=\\r\\n]+)");
            Assert.True(part.Success, fileName + " attached");
            // Line breaks are stripped before decoding. The bytes are read as code page 1252 so
            // ASCII text inside the PDF, such as serial numbers, can be searched as a string.
            return Encoding.GetEncoding(1252).GetString(Convert.FromBase64String(part.Groups[1].Value.Replace("\r", "").Replace("\n", "")));
        }

        [Fact]
        public void GenerateReportSendsEveryPartOnceADay()
        {
            TestDb.Reset();
            // A unique folder for the fees-balancing PDFs. It reaches the service through the
            // ServerPath setting and is deleted in finally.
            string serverPath = Path.Combine(Path.GetTempPath(), "smart-fb-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var smtp = new SmtpListener())
                {
                    using (var uow = XpoHelper.GetNewUnitOfWork())
                    {
                        var device = Scene(uow, smtp, out var account);
                        // A status row for the first device. The third test shows that the
                        // new-device mail waits for one.
                        new RTDeviceStatus(uow) { DeviceId = device, ReadTime = DateTime.Now };
                        // IsEnabled is left unset on this device, and its issue must not appear in
                        // the issues report.
                        var disabled = new Devices(uow) { StoreId = device.StoreId, SerialNumber = "99MEX000002", CreateTime = new DateTime(2020, 1, 1) };
                        // Of the three issues, only this open one on the enabled device is
                        // expected in Report.pdf.
                        new Issues(uow) { DeviceId = device, Subject = "Open issue", OpenTime = DateTime.Now.AddMinutes(-30) };
                        new Issues(uow) { DeviceId = device, Subject = "Closed issue", OpenTime = DateTime.Now.AddHours(-2), CloseTime = DateTime.Now.AddHours(-1) };
                        new Issues(uow) { DeviceId = disabled, Subject = "Disabled device issue", OpenTime = DateTime.Now.AddMinutes(-30) };
                        // The UserStores row below links this user to the store, and the financial
                        // mail must carry the user's address.
                        var user = new AspNetUsers(uow) { Id = "u1", UserName = "user1", Email = "user1@test.local", AccountId = account,
                            IsReportAlertEnabled = true, LastReportTime = DateTime.Now.Date.AddDays(-1),
                            IsFinancialReportEnabled = 3, LastFinancialReportTime = DateTime.Now.Date.AddDays(-1), IsFeesBalancingReportEnabled = true };
                        new UserStores(uow) { UserId = user, StoreId = device.StoreId };
                        DateTime yesterday = DateTime.Now.Date.AddDays(-1);
                        // Yesterday's rows: RTDIFF has only an ERP vs RT difference and ADEDIFF
                        // only an ERP vs AdE one, so each appears in exactly one mailed PDF.
                        // NODIFF is dated the day before, has neither difference and must stay out
                        // of the fees PDF.
                        new ERPHeaderResult(uow) { RowId = 1, StoreId = device.StoreId, Day = yesterday, SerialNumber = "RTDIFF", DiffSalesVatIncluded = 5 };
                        new ERPHeaderResult(uow) { RowId = 2, StoreId = device.StoreId, Day = yesterday, SerialNumber = "ADEDIFF", ErpAEDiffSalesVatIncluded = 7 };
                        new ERPHeaderResult(uow) { RowId = 3, StoreId = device.StoreId, Day = yesterday.AddDays(-1), SerialNumber = "NODIFF" };
                        // Ends three days and one hour from now. The licence mail is then matched
                        // by a subject fragment carrying 3.
                        new Licenses(uow) { AccountId = account, EndDay = DateTime.Now.AddDays(3).AddHours(1), DeviceCount = 10 };
                        // A comma-and-space separated list. The check on admin2 below shows the
                        // second address is read as well.
                        Setting(uow, account, "LicenseExpiryAlertEmails", "admin1@test.local, admin2@test.local");
                        Setting(uow, account, "NewDeviceAlertEmail", "ops@test.local");
                        // The last fees report is set to the day before yesterday, in yyyy-MM-dd
                        // HH:mm:ss, which starts the one-PDF-per-day run checked below.
                        Setting(uow, account, "FeesBalancingLastReportTime", yesterday.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));
                        Setting(uow, account, "ServerPath", serverPath);
                        uow.CommitChanges();
                    }

                    ServiceSteps.Run("GenerateReport");
                    // Five mails are expected: issues, ERP vs RT, ERP vs AdE, licence expiry and
                    // new device. The count is asserted again after the PDF checks.
                    smtp.WaitFor(5);

                    string issues = Pdf(Mail(smtp, "[1 Nuovo problema] - SMA.RT Report Giornaliero Acme"), "Report.pdf");
                    Assert.Contains("Open issue", issues);
                    Assert.DoesNotContain("Closed issue", issues);
                    Assert.DoesNotContain("Disabled device issue", issues);
                    // Kept as the raw message because its recipient header is checked as well as
                    // its attachment.
                    string financial = Mail(smtp, "ReportERPvsRT.pdf");
                    Assert.Contains("user1@test.local", financial);
                    Assert.Contains("RTDIFF", Pdf(financial, "ReportERPvsRT.pdf"));
                    Assert.DoesNotContain("ADEDIFF", Pdf(financial, "ReportERPvsRT.pdf"));
                    string ade = Pdf(Mail(smtp, "ReportERPvsAdE.pdf"), "ReportERPvsAdE.pdf");
                    Assert.Contains("ADEDIFF", ade);
                    Assert.DoesNotContain("RTDIFF", ade);
                    string licence = Mail(smtp, "scade tra 3 giorni");
                    Assert.Contains("admin2@test.local", licence);
                    Assert.Contains("99MEX000001", Mail(smtp, "Nuovo dispositivo aggiunto - Acme"));

                    // One PDF per day from the last report time up to now: the day before yesterday, yesterday, today.
                    string folder = Path.Combine(serverPath, "S1");
                    Assert.Equal(3, Directory.GetFiles(folder, "S1-*.pdf").Length);
                    // Yesterday's fees PDF holds both RTDIFF and ADEDIFF, unlike the two mailed
                    // PDFs, which each hold only one.
                    string fees = File.ReadAllText(Path.Combine(folder, "S1-" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + ".pdf"), Encoding.GetEncoding(1252));
                    Assert.StartsWith("%PDF-", fees);
                    Assert.Contains("RTDIFF", fees);
                    Assert.Contains("ADEDIFF", fees);
                    Assert.DoesNotContain("NODIFF", fees);
                    Assert.Equal(5, smtp.Messages.Count);

                    // Already sent today: nothing goes out again and no PDF is rewritten.
                    File.Delete(Path.Combine(folder, "S1-" + DateTime.Now.ToString("yyyy-MM-dd") + ".pdf"));
                    // Today's file was deleted first, so a rewrite would bring the file count back
                    // to three.
                    ServiceSteps.Run("GenerateReport");
                    // Waiting 1.5 s for a sixth message must time out and return the same five.
                    Assert.Equal(5, smtp.WaitFor(6, 1500).Count);
                    Assert.Equal(2, Directory.GetFiles(folder, "S1-*.pdf").Length);
                }
            }
            finally
            {
                if (Directory.Exists(serverPath)) Directory.Delete(serverPath, true);
            }
        }

        [Fact]
        public void EmptyIssuesReportSendsNoMailAndDeviceCountOverLicenceWarns()
        {
            TestDb.Reset();
            using (var smtp = new SmtpListener())
            {
                using (var uow = XpoHelper.GetNewUnitOfWork())
                {
                    var device = Scene(uow, smtp, out var account);
                    // An old CreateTime keeps the only device out of any new-device mail.
                    device.CreateTime = new DateTime(2020, 1, 1);
                    // The only issue is closed, so the issues report is empty.
                    new Issues(uow) { DeviceId = device, Subject = "Closed issue", OpenTime = DateTime.Now.AddHours(-2), CloseTime = DateTime.Now.AddHours(-1) };
                    new AspNetUsers(uow) { Id = "u1", UserName = "user1", Email = "user1@test.local", AccountId = account,
                        IsReportAlertEnabled = true, LastReportTime = DateTime.Now.Date.AddDays(-1) };
                    // A licence for zero devices while one device is enabled should produce the
                    // single expected mail, the licence limit warning. An EndDay 30 days away
                    // sends no expiry mail.
                    new Licenses(uow) { AccountId = account, EndDay = DateTime.Now.AddDays(30), DeviceCount = 0 };
                    Setting(uow, account, "LicenseExpiryAlertEmails", "admin1@test.local");
                    // Fees balancing is recorded as run just now.
                    Setting(uow, account, "FeesBalancingLastReportTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    uow.CommitChanges();
                }

                ServiceSteps.Run("GenerateReport");

                Assert.Contains("Limite della licenza per Acme", smtp.WaitFor(1).Single());
                // A second message is waited for over 1.5 s and must not arrive.
                Assert.Single(smtp.WaitFor(2, 1500));
                using (var session = XpoHelper.GetNewSession())
                    Assert.Equal(DateTime.Now.Date.AddDays(-1), session.FindObject<AspNetUsers>(CriteriaOperator.Parse("Id = ?", "u1")).LastReportTime);
            }
        }

        [Fact]
        public void NewDevicesMailGoesOutWhenANewDeviceHasNoStatusRowYet()
        {
            TestDb.Reset();
            using (var smtp = new SmtpListener())
            {
                using (var uow = XpoHelper.GetNewUnitOfWork())
                {
                    Scene(uow, smtp, out var account);
                    new Licenses(uow) { AccountId = account, EndDay = DateTime.Now.AddDays(30), DeviceCount = 10 };
                    Setting(uow, account, "NewDeviceAlertEmail", "ops@test.local");
                    Setting(uow, account, "FeesBalancingLastReportTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    uow.CommitChanges();
                }

                // The only new device has no status yet: no mail, and the 24-hour gap does not start.
                ServiceSteps.Run("GenerateReport");
                Assert.Empty(smtp.WaitFor(1, 1500));
                using (var uow = XpoHelper.GetNewUnitOfWork())
                {
                    Assert.Null(uow.GetObjectByKey<Accounts>(1).LastNewEmailSentTime);
                    var device = uow.FindObject<Devices>(CriteriaOperator.Parse("SerialNumber = '99MEX000001'"));
                    // Now the first device has a status row, and a second new device without one
                    // is added.
                    new RTDeviceStatus(uow) { DeviceId = device, ReadTime = DateTime.Now };
                    new Devices(uow) { StoreId = device.StoreId, SerialNumber = "99MEX000002", IsEnabled = true, CreateTime = DateTime.Now };
                    uow.CommitChanges();
                }

                ServiceSteps.Run("GenerateReport");
                // Exactly one mail goes out, and it names the device that now has a status row.
                Assert.Contains("99MEX000001", Assert.Single(smtp.WaitFor(1, 1500)));
            }
        }
    }
}
