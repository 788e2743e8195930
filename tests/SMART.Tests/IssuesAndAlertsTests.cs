/*
 * Seeds devices of an account with no licence, runs the GenerateIssues or GenerateAlerts service
 * step or an IssueManager check directly, then reads each device's open issues. NewDevices builds
 * the company, store, product and devices from the given enabled flags, and OpenIssues returns a
 * device's issues with no CloseTime. The alert tests catch outgoing mail with SmtpListener and
 * web-service posts with HttpRequestListener. Attachment decodes the mail's Issue.xml so it can be
 * compared with the posted body. Running a step or check twice shows that issues and alerts are
 * not repeated.
 */
using System;
using System.Linq;
using System.Text;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.AlertsService;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using Xunit;

namespace SMART.Tests
{
    /// <summary>GenerateIssues and GenerateAlerts on an account with no licence, and the database functions their checks call.</summary>
    public class IssuesAndAlertsTests
    {
        /// <summary>An account without a licence, its company and store, and one device per (RT enabled, AdE enabled) pair.</summary>
        static Devices[] NewDevices(UnitOfWork uow, Accounts account, params (bool rt, bool ade)[] flags)
        {
            var company = new Companies(uow) { AccountId = account, Code = "C1", Name = "Company" };
            var store = new Stores(uow) { CompanyId = company, Code = "S1", Name = "Store" };
            var product = new Products(uow) { Code = "EPS", Name = "Printer", ProducerId = new Producers(uow) { Code = "EPS" } };
            // Serials start at 99MEX000000, CashRegister is one above the index, IsEnabled takes
            // the rt flag and IsAdEEnabled the ade flag. All devices share one product whose
            // producer has code EPS.
            return flags.Select((f, i) => new Devices(uow) { StoreId = store, ProductId = product, SerialNumber = "99MEX00000" + i,
                CashRegister = i + 1, IsEnabled = f.rt, IsAdEEnabled = f.ade, CreateTime = DateTime.Now }).ToArray();
        }

        /// <summary>
        /// Matches by the device key and keeps only issues with no CloseTime.
        /// </summary>
        static Issues[] OpenIssues(Session session, Devices device) =>
            new XPCollection<Issues>(session, CriteriaOperator.Parse("DeviceId = ? AND CloseTime IS NULL", device.DeviceId)).ToArray();

        [Fact]
        public void GenerateIssuesGivesEachEnabledDeviceOfAnUnlicensedAccountOneNoLicenceIssue()
        {
            TestDb.Reset();
            Devices[] devices;
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                // Three devices: RT only, AdE only, and neither.
                devices = NewDevices(uow, new Accounts(uow) { FirstName = "Account" }, (true, false), (false, true), (false, false));
                uow.CommitChanges();
            }
            ServiceSteps.Run("GenerateIssues");
            // The second run lets the Single below show that no duplicate issue is added.
            ServiceSteps.Run("GenerateIssues");
            using (var session = XpoHelper.GetNewSession())
            {
                // An empty ApplicationLog means neither run wrote any log entry.
                Assert.Empty(new XPCollection<ApplicationLog>(session));
                // The two devices with one flag set each get exactly one NLS issue; the device
                // with neither flag gets none.
                foreach (var device in devices.Take(2))
                    Assert.Equal("NLS", Assert.Single(OpenIssues(session, device)).IssueTypeId.IssueTypeId);
                Assert.Empty(OpenIssues(session, devices[2]));
            }
        }

        [Fact]
        public void GenerateAlertsMailsAndPostsEachOpenIssueOfAnEnabledDeviceOncePerDay()
        {
            TestDb.Reset();
            using (var smtp = new SmtpListener())
            using (var http = new HttpRequestListener())
            {
                int issueId, disabledIssueId;
                using (var uow = XpoHelper.GetNewUnitOfWork())
                {
                    // SMTP host and port point at the local listener, and this user is set up for
                    // both mail and web-service alerts.
                    var account = new Accounts(uow) { FirstName = "Account", SMTPHost = "127.0.0.1", SMTPPort = smtp.Port, SMTPReportEmailSource = "smart@example.com" };
                    new AspNetUsers(uow) { Id = "u1", UserName = "user", AccountId = account, Email = "user@example.com", IsEmailAlertEnabled = true,
                        IsWebServiceAlertEnabled = true, WebServiceAlertAddress = http.Url };
                    // An enabled device and one with both flags off, each with an open NLS issue.
                    var devices = NewDevices(uow, account, (true, false), (false, false));
                    var issues = devices.Select(d => new Issues(uow) { DeviceId = d, IssueTypeId = uow.GetObjectByKey<IssueTypes>("NLS"), OpenTime = DateTime.Now }).ToArray();
                    uow.CommitChanges();
                    // Ids are read after the commit, once keys are assigned.
                    issueId = issues[0].IssueId;
                    disabledIssueId = issues[1].IssueId;
                }

                ServiceSteps.Run("GenerateAlerts");
                // Exactly one mail, sent to the user; the disabled device's issue produces none.
                string mail = Assert.Single(smtp.WaitFor(1));
                Assert.Contains("user@example.com", mail);
                string xml = Assert.Single(http.Bodies);
                Assert.Contains("<Code>NLS</Code>", xml);
                Assert.Contains("<IssueId>" + issueId + "</IssueId>", xml);
                // The Issue.xml attachment decodes to the same text as the web-service body.
                Assert.Equal(xml, Attachment(mail, "Issue.xml"));

                ServiceSteps.Run("GenerateAlerts");
                // Waits for a second mail with a limit of 1000 and still finds one, so a second
                // run on the same day sends nothing new.
                Assert.Single(smtp.WaitFor(2, 1000));
                Assert.Single(http.Bodies);
                using (var session = XpoHelper.GetNewSession())
                {
                    var issue = session.GetObjectByKey<Issues>(issueId);
                    // After two runs the count is 1 and both alert times are today. The disabled
                    // device's issue was never alerted, so its AlertCount stays null.
                    Assert.Equal(1, issue.AlertCount);
                    Assert.Equal(DateTime.Today, issue.FirstAlertTime.Value.Date);
                    Assert.Equal(DateTime.Today, issue.LastAlertTime.Value.Date);
                    Assert.Null(session.GetObjectByKey<Issues>(disabledIssueId).AlertCount);
                }
            }
        }

        [Fact]
        public void GenerateAlertsPostsEveryOpenIssueToTheSameWebService()
        {
            TestDb.Reset();
            using (var http = new HttpRequestListener())
            {
                using (var uow = XpoHelper.GetNewUnitOfWork())
                {
                    var account = new Accounts(uow) { FirstName = "Account" };
                    new AspNetUsers(uow) { Id = "u1", UserName = "user", AccountId = account, IsWebServiceAlertEnabled = true, WebServiceAlertAddress = http.Url };
                    foreach (var device in NewDevices(uow, account, (true, false), (true, false), (true, false)))
                        new Issues(uow) { DeviceId = device, IssueTypeId = uow.GetObjectByKey<IssueTypes>("NLS"), OpenTime = DateTime.Now };
                    uow.CommitChanges();
                }
                ServiceSteps.Run("GenerateAlerts");
                // Three enabled devices with one issue each and one user: one post per issue.
                Assert.Equal(3, http.Bodies.Count);
            }
        }

        /// <summary>The text of a base64 attachment of a raw MIME message, found by its file name.</summary>
        static string Attachment(string mail, string fileName)
        {
            // Starts at the attachment's name parameter. A missing name gives index -1, and
            // Substring then throws and fails the test.
            string part = mail.Substring(mail.IndexOf("name=" + fileName, StringComparison.Ordinal));
            // After dropping CRs, skips the part's header lines up to the first blank line, then
            // takes base64 lines until a blank line or a boundary line starting with "--".
            var lines = part.Replace("\r", "").Split('\n').SkipWhile(l => l != "").Skip(1).TakeWhile(l => l != "" && !l.StartsWith("--"));
            // The joined lines are decoded as UTF-8, and a leading byte-order mark is removed
            // before comparison.
            return Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(lines))).TrimStart('\uFEFF');
        }

        [Fact]
        public void DatabaseFunctionsAnswerTheChecksThatCallThem()
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var devices = NewDevices(uow, new Accounts(uow) { FirstName = "Account" }, (true, false), (true, false));
                var device = devices[0];
                var vat = new Vats(uow) { Code = "22", Rate = 22 };
                new ProducerVats(uow) { ProducerId = device.ProductId.ProducerId, VatId = vat, VatIndex = 1 };
                // The VAT rate matches at index 1 for both producer and device (22). The only SNT
                // VAT file is five days old, and the newest VAT file is OK and dated today.
                var deviceVat = new DeviceVats(uow) { DeviceId = device, VatId = vat, VatIndex = 1, VatRate = 22 };
                new DeviceFiles(uow) { DeviceId = device, FileType = "VAT", FileStatus = "SNT", CreateTime = DateTime.Today.AddDays(-5) };
                new DeviceFiles(uow) { DeviceId = device, FileType = "VAT", FileStatus = "OK", CreateTime = DateTime.Today };
                uow.CommitChanges();
                var manager = new IssueManager(uow);

                manager.CheckDeviceVATandDEPT(device);
                manager.CheckNoRecentVATReads(device);
                // With these rows the two checks leave exactly one open issue, NRV.
                Assert.Equal("NRV", Assert.Single(OpenIssues(uow, device)).IssueTypeId.IssueTypeId);

                // Rate 10 at index 1 no longer matches the producer's 22, and an SNT VAT file
                // dated today is added.
                deviceVat.VatRate = 10;
                new DeviceFiles(uow) { DeviceId = device, FileType = "VAT", FileStatus = "SNT", CreateTime = DateTime.Today };
                uow.CommitChanges();
                manager.CheckDeviceVATandDEPT(device);
                manager.CheckNoRecentVATReads(device);
                // A single DIF issue: the NRV issue of the first round is no longer open, and no
                // second issue is added.
                Assert.Equal("DIF", Assert.Single(OpenIssues(uow, device)).IssueTypeId.IssueTypeId);

                // HasLicense is false for device 0, yet dbo.CheckDeviceLicense(1, id) returns true
                // for it and false for device 1.
                Assert.False(device.HasLicense());
                Assert.Equal(true, uow.ExecuteScalar($"SELECT dbo.CheckDeviceLicense(1, {device.DeviceId})"));
                Assert.Equal(false, uow.ExecuteScalar($"SELECT dbo.CheckDeviceLicense(1, {devices[1].DeviceId})"));
            }
        }

        [Fact]
        public void ExpiredCertificateAndCorruptedFileWithoutRetriesSettingRaiseTheirIssues()
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var devices = NewDevices(uow, new Accounts(uow) { FirstName = "Account" }, (true, false), (true, false));
                new Settings(uow) { SettingName = "CDExpiryLimit", SettingValue = "30" };
                // CDExpiryLimit is 30, and the RT status gives a CD expiry of yesterday.
                new RTDeviceStatus(uow) { DeviceId = devices[0], ReadTime = DateTime.Now, RTExpiryCD = DateTime.Today.AddDays(-1) };
                // A VAT file in status COR; no retries setting is seeded.
                new DeviceFiles(uow) { DeviceId = devices[1], FileType = "VAT", FileStatus = "COR", FileName = "corrupted", CreateTime = DateTime.Today };
                uow.CommitChanges();
                var manager = new IssueManager(uow);

                manager.CheckCDCertificate(devices[0]);
                manager.CheckAllDeviceFiles(devices[1]);
                Assert.Equal("ECD", Assert.Single(OpenIssues(uow, devices[0])).IssueTypeId.IssueTypeId);
                // Each check opens exactly one issue, on its own device.
                Assert.Equal("COR", Assert.Single(OpenIssues(uow, devices[1])).IssueTypeId.IssueTypeId);
            }
        }

        [Fact]
        public void MissingClosureIssuesMatchTheirWholeNumber()
        {
            TestDb.Reset();
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {
                var device = NewDevices(uow, new Accounts(uow) { FirstName = "Account" }, (true, false))[0];
                // Headers for closures 1 to 125 except 12 and 123, created a minute apart in
                // number order.
                foreach (int n in Enumerable.Range(1, 125).Where(n => n != 12 && n != 123))
                    new DeviceDayHeaders(uow) { DeviceId = device, ClosureNumber = n.ToString(), CreateTime = DateTime.Today.AddMinutes(n) };
                // An issue for 123 is already open before the check.
                new Issues(uow) { DeviceId = device, IssueTypeId = uow.GetObjectByKey<IssueTypes>("MZR"), OpenTime = DateTime.Now, Description = "Missing closure number: 123" };
                uow.CommitChanges();

                new IssueManager(uow).CheckClosureNumberSequence(device);
                // The check opens one issue for 12 and leaves the existing one for 123: two
                // issues, not three.
                Assert.Equal(new[] { "Missing closure number: 12", "Missing closure number: 123" }, OpenIssues(uow, device).Select(i => i.Description).OrderBy(d => d));

                // Once closure 12 arrives, only the issue for 123 stays open, although "Missing
                // closure number: 12" is a prefix of "Missing closure number: 123".
                new DeviceDayHeaders(uow) { DeviceId = device, ClosureNumber = "12", CreateTime = DateTime.Today.AddMinutes(12) };
                uow.CommitChanges();
                new IssueManager(uow).CheckClosureNumberSequence(device);
                Assert.Equal("Missing closure number: 123", Assert.Single(OpenIssues(uow, device)).Description);
            }
        }
    }
}
