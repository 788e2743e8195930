/*
 * Runs the scheduled jobs of a device-monitoring back end. It mails and posts alerts for open
 * device issues, and sends issue, financial, licence and new-device emails. It also purges data
 * older than each company's retention date, imports ERP closures from an API and from CSV files,
 * and writes receipt CSVs and fiscal files for SFTP upload. Each public job opens its own XPO
 * session or unit of work, keeps it in a shared field for the private helpers it calls, and
 * disposes it in a finally block, so those helpers need a job to have opened it first. Timestamps
 * on issues, users, accounts and Settings rows decide whether a job acts on a given run, and each
 * job writes its timestamp back after acting. Mail goes through SmtpClient with the host, port,
 * credentials, SSL flag and sender stored on the account.
 */
using CsvHelper;
using CsvHelper.Configuration.Attributes;
using DevExpress.Data.Filtering;
using DevExpress.XtraPrinting;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Newtonsoft.Json;
using SMART.Alerts;
using SMART.Alerts.Service;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using SMART.Models;
using SMART.Models.Reports;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SMART.AlertsService
{
    /// <summary>
    /// Jobs on one instance share the session and unitOfWork fields, so two jobs running at once on
    /// the same instance would both write them.
    /// </summary>
    public class Alerter
    {

        /// <summary>
        /// Used only to build SFTP settings from the CSVFilePath setting, for the receipt CSV
        /// upload and the fiscal file upload.
        /// </summary>
        SMART.Models.CreateReceiptCSV receiptCSV = new SMART.Models.CreateReceiptCSV();
        /// <summary>
        /// Codes stored in a user's IsFinancialReportEnabled: 1 asks for the ERP-versus-RT report,
        /// 2 for the ERP-versus-AdE report and 3 for both. SendFinancialReport compares the user's
        /// value against these.
        /// </summary>
        private const int erpVSRtType = 1;
        private const int erpVSAdEType = 2;
        private const int bothTypes = 3;
        /// <summary>
        /// Unit of work for the ERP jobs. GetXyERPClosures and SaveERPFiscalDayHeaders replace it
        /// on each run. SendFiscalExpertFilesToSFTP uses whatever instance is set when it is
        /// called.
        /// </summary>
        public UnitOfWork unitOfWork;

        /// <summary>
        /// Shared by the email and report helpers. Each public job assigns a fresh one from
        /// XpoHelper and disposes it in its finally block.
        /// </summary>
        private Session session;

        /// <summary>
        /// Reads the DefaultConnection entry of the application config. A missing entry makes this
        /// constructor throw, because the indexer returns null.
        /// </summary>
        public Alerter()
        {
            XpoHelper.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
        }
        /// <summary>
        /// The connection string is set on XpoHelper itself, so it applies to every session and
        /// unit of work created afterwards, including those of other Alerter instances.
        /// </summary>
        public Alerter(string connectionString)
        {
            XpoHelper.ConnectionString = connectionString;
        }

        /// <summary>
        /// Search for open issues and send alerts for them.
        /// </summary>
        public void SendAlertsForOpenIssues()
        {
            try
            {
                // The issue and user objects loaded below belong to this session, so
                // MarkAlertAsSent saves through it before the finally disposes it.
                session = XpoHelper.GetNewSession();
                // The query is deferred: Count() runs one count query, and the foreach below runs
                // the select again.
                var issues = GetOpenIssues();
                LogHelper.LogInfo("Issues found:" + issues.Count().ToString());

                foreach (var issue in issues)
                {
                    // CanSendAlerts is called without a user, so only its daily rule applies. An
                    // issue is alerted at most once per calendar day, and never before 10:00.
                    if (!CanSendAlerts(null, issue)) continue;

                    // Alerts are done on device level.
                    if (issue.DeviceId == null) continue;

                    // Process open issues here...
                    foreach (AspNetUsers user in issue.Company.AccountId.AspNetUsersCollection)
                    {
                        // Each user has their own try block. An SMTP or web-service failure for
                        // one user is logged, and the remaining users of the account are still
                        // alerted.
                        try
                        {
                            // Email needs both the per-user flag and a non-empty address. The
                            // web-service alert is checked independently, so one user can receive
                            // both.
                            if (user.IsEmailAlertEnabled && !string.IsNullOrEmpty(user.Email))
                            {
                                LogHelper.LogInfo(string.Format("Trying to send alert to user '{0}', for issue '{1}'",
                                user.UserName, issue.IssueTypeId.Name));

                                SendEmailAlert(user, issue);
                                LogHelper.LogInfo(string.Format("Email sent.")); // Use something else if the stuff gets sent on other outputs.

                            }
                            // WebService alert.
                            if (user.IsWebServiceAlertEnabled && !string.IsNullOrEmpty(user.WebServiceAlertAddress))
                                SendWebServiceAlert(issue, user.WebServiceAlertAddress);
                        }
                        catch (Exception ex)
                        {
                            // Only logged. The issue is still marked as sent after the loop, so a
                            // failed delivery waits for the next day's window rather than being
                            // retried today.
                            LogHelper.LogError(string.Format("Send alert for issue {0}. ", issue.IssueId), ex);
                        }

                    }
                    // Reached for every issue that passed the checks above, whether or not any
                    // user had alerts enabled or any send succeeded.
                    LogHelper.LogInfo(string.Format("Mark alert as sent")); // Use something else if the stuff gets sent on other outputs.

                    // Update issue to remark the alert was sent.
                    MarkAlertAsSent(issue);

                }
            }
            finally
            {
                // Exceptions other than per-user send failures reach the caller after the session
                // is disposed here.
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns open issues.
        /// Open issue is issue that has no close time.
        /// </summary>
        /// <returns></returns>
        private IQueryable<Issues> GetOpenIssues()
        {
            // Open issues on devices with neither monitoring flag set are left out.
            XPQuery<Issues> issues = session.Query<Issues>();
            var query = from i in issues
                        where i.CloseTime == null && (i.DeviceId.IsEnabled == true || i.DeviceId.IsAdEEnabled == true)
                        select i;
            return query;
        }

        /// <summary>
        /// Check if alerts can be sent for this issue. 
        /// If the user has send frequency configured the alert is resent.
        /// If the user has no send frequency configured (value 0) the alert gets sent once a day.
        /// </summary>
        /// <param name="issue"></param>
        /// <returns></returns>
        private bool CanSendAlerts(AspNetUsers user, Issues issue)
        {
            // Frequency branch example: with ResendAlertFrequency 30, an alert last sent 31
            // minutes ago is due. At exactly 30 minutes it is not due, because the comparison is
            // strict. A null LastAlertTime is always due.
            if (user != null && user.ResendAlertFrequency != 0)
            {
                // resend alert
                int sendFrequency = user.ResendAlertFrequency; // minutes
                // check if it is time to resend the alert.
                if (issue.LastAlertTime == null || (DateTime.Now.Subtract(issue.LastAlertTime.Value).TotalMinutes > sendFrequency))
                    return true;
            }
            else
            {
                // Send the alert from 10:00 on,
                // if the alert hasn't been sent yet or the alert wasn't sent today.
                if (DateTime.Now.Hour >= 10 && (issue.LastAlertTime == null || !(issue.LastAlertTime.Value.Date == DateTime.Now.Date)))
                    return true;
            }

            // Daily branch example: with LastAlertTime yesterday 15:00, a run at 09:30 returns
            // false because the hour is below 10, and a run at 10:05 returns true. Once
            // MarkAlertAsSent stores today's time, later runs today return false.
            return false;
        }

        /// <summary>
        /// Send email alert for this issue.
        /// </summary>
        private void SendEmailAlert(AspNetUsers user, Issues openIssue)
        {
            // Builds one HTML alert per user and issue with an XML copy of the issue attached, and
            // sends it using the SMTP settings of the user's account. Any failure is thrown to the
            // per-user catch in SendAlertsForOpenIssues.
            MailMessage message = new MailMessage();

            // The sender address comes from the user's account, while the display name below uses
            // the code and name of the company that owns the issue's store.
            var source = user.AccountId.SMTPReportEmailSource;

            // A null or empty sender ends this user's alert with an exception, so nothing is sent
            // from a blank address.
            if (source == null || source == string.Empty)
                throw new Exception("No SMTP Email Source Found!");

            message.From = new MailAddress(source, "SMA.RT - [" + openIssue.DeviceId.StoreId.CompanyId.Code + "]" + openIssue.DeviceId.StoreId.CompanyId.Name);
            message.To.Add(new MailAddress(user.Email));

            // Replace keywords in the email subject.
            string subject = "SMA.RT Issue - [@StoreName c.@CashRegister] @IssueType"; // Allow this to be configured per account
            // The template holds only @StoreName, @CashRegister and @IssueType, so the other
            // replacements find nothing in it. The subject is plain text, so values are not
            // HTML-encoded here.
            subject = subject.Replace("@UserName", user.UserName);
            subject = subject.Replace("@StoreCode", openIssue.DeviceId.StoreId.Code);
            subject = subject.Replace("@StoreName", openIssue.DeviceId.StoreId.Name);
            subject = subject.Replace("@SerialNumber", openIssue.DeviceId.SerialNumber);
            subject = subject.Replace("@CashRegister", openIssue.DeviceId.CashRegister.ToString());
            subject = subject.Replace("@IssueType", openIssue.IssueTypeId.Name);
            subject = subject.Replace("@Subject", openIssue.Subject);
            subject = subject.Replace("@Description", openIssue.Description);
            message.Subject = subject;

            // Replace keywords in the email body.
            string body = "Buongiorno @UserName, <br/>" + Environment.NewLine +
                "Il sistema SMA.RT Device Monitor ha rilevato il seguente problema:" // Allow this to be configured per account
                + "<br/><br/>" + Environment.NewLine +
                "<b> @IssueType @Subject </b><br/>" +
                "Negozio: <b>[@StoreCode] @StoreName</b><br/>" + Environment.NewLine +
                "Dispositivo: <b>[@SerialNumber] Cassa @CashRegister </b><br/>" + Environment.NewLine +
                "<br/>" + Environment.NewLine +
                "@Description";

            // Values are HTML-encoded because IsBodyHtml is set; a store name containing an
            // ampersand is sent as &amp;. @StoreCode and @StoreName are distinct tokens, so
            // replacing one leaves the other in place.
            body = body.Replace("@UserName", WebUtility.HtmlEncode(user.UserName));
            body = body.Replace("@StoreCode", WebUtility.HtmlEncode(openIssue.DeviceId.StoreId.Code));
            body = body.Replace("@StoreName", WebUtility.HtmlEncode(openIssue.DeviceId.StoreId.Name));
            body = body.Replace("@SerialNumber", WebUtility.HtmlEncode(openIssue.DeviceId.SerialNumber));
            body = body.Replace("@CashRegister", WebUtility.HtmlEncode(openIssue.DeviceId.CashRegister.ToString()));
            body = body.Replace("@IssueType", WebUtility.HtmlEncode(openIssue.IssueTypeId.Name));
            body = body.Replace("@Subject", WebUtility.HtmlEncode(openIssue.Subject));
            body = body.Replace("@Description", WebUtility.HtmlEncode(openIssue.Description));
            message.Body = body;

            message.IsBodyHtml = true;

            // Add XML attachment with issue information.
            string attachmentFilename = string.Format("Issue.xml");
            // The same XML document that SendWebServiceAlert posts to web-service users.
            string xmlStr = CreateXMLDocument(openIssue);
            // CreateMemoryStream returns the stream rewound to its start, so the Attachment reads
            // the whole document.
            var memStream = CreateMemoryStream(xmlStr);
            Attachment attachment = new Attachment(memStream, attachmentFilename);
            message.Attachments.Add(attachment);

            // Send the email.
            var account = user.AccountId;
            // A new client per message, built from the account's host and port, with its
            // credentials and SSL flag applied below.
            SmtpClient client = new SmtpClient(account.SMTPHost, account.SMTPPort);
            NetworkCredential credentials = new NetworkCredential(account.SMTPUsername, account.SMTPPassword);
            client.Credentials = credentials;
            client.EnableSsl = account.SMTPEnableSsl;

            // Blocks until the server accepts or rejects the message. SmtpException and other
            // failures pass up to the caller.
            client.Send(message);
        }

        /// <summary>
        /// Runs for each company that has a DataRetentionDate. It deletes fiscal files created
        /// before that date, the rows that depend on them, and ERP and check rows dated before it.
        /// Then, if DGFERetentionDays is set, it deletes old RPT files for all companies. Any
        /// exception is logged and ends the run, so companies after a failing one wait for the next
        /// call.
        /// </summary>
        public void DeleteOldData()
        {
            try
            {
                session = XpoHelper.GetNewSession();

                XPCollection<Companies> companies = new XPCollection<Companies>(session);


                foreach (Companies com in companies)
                {

                    // Companies without a retention date keep all their data.
                    if (com.DataRetentionDate == null) continue;

                    // Children are deleted before parents: activities, issues, lottery receipts
                    // and day VATs go before the day headers and the device files they reference.
                    // Only VAT, ZRP and LOT files enter the temporary table; RPT files are purged
                    // separately below. ERP day VAT and ERP result rows are deleted only when no
                    // RTDayChecks row matches them. Old RTDayChecks rows are deleted last, after
                    // those joins have run.
                    string delQuery = @"					

                    DECLARE @CompanyId INT = " + com.CompanyId.ToString() + @"
                    DECLARE @CompanyRetentionTime DATE = (SELECT TOP 1 DataRetentionDate FROM Companies WHERE CompanyId = @CompanyId)
                   

					SELECT DeviceFileId
                    INTO #DeviceFilesToDelete
                    FROM DeviceFiles DF 
                    JOIN Devices D ON DF.DeviceId = D.DeviceId
                    JOIN Stores S ON D.StoreId = S.StoreId
                    JOIN Companies C ON S.CompanyId = C.CompanyId
                    WHERE DF.CreateTime < @CompanyRetentionTime AND C.CompanyId = @CompanyId  AND DF.FileType IN ('VAT', 'ZRP', 'LOT')

                    DELETE FROM Activities
                    Where IssueId in (SELECT IssueId from Issues WHERE DeviceFileId IN(SELECT T.DeviceFileId FROM #DeviceFilesToDelete T) )

                    DELETE FROM Issues
                    WHERE DeviceFileId IN (SELECT T.DeviceFileId FROM #DeviceFilesToDelete T)

                    DELETE FROM LotteryReceipts
                    WHERE DeviceFileId IN (SELECT T.DeviceFileId FROM #DeviceFilesToDelete T)

                    DELETE FROM DeviceDayVats
                    WHERE DeviceDayHeaderId IN

                        (SELECT DeviceDayHeaderId FROM DeviceDayHeaders WHERE DeviceFileId IN (SELECT T.DeviceFileId FROM #DeviceFilesToDelete T))

                    DELETE FROM DeviceDayHeaders
                    WHERE DeviceFileId IN (SELECT DeviceFileId FROM #DeviceFilesToDelete)

                    DELETE FROM DeviceFiles
                    WHERE DeviceFileId IN (SELECT DeviceFileId FROM #DeviceFilesToDelete)

                    DELETE V
                    FROM AEDeviceDayHeaders H
                    JOIN AEDeviceDayVats V ON V.AEDeviceDayHeaderId = H.AEDeviceDayHeaderId
                    JOIN Devices D ON H.DeviceId = D.DeviceId
                    JOIN Stores S ON D.StoreId = S.StoreId
                    JOIN Companies C ON S.CompanyId = C.CompanyId
                    WHERE H.CreateTime<@CompanyRetentionTime  AND C.CompanyId = @CompanyId

                    DELETE H
                    FROM AEDeviceDayHeaders H
                    JOIN Devices D ON H.DeviceId = D.DeviceId
                    JOIN Stores S ON D.StoreId = S.StoreId
                    JOIN Companies C ON S.CompanyId = C.CompanyId
                    WHERE H.CreateTime<@CompanyRetentionTime  AND C.CompanyId = @CompanyId


                    DELETE ERPDV
                    FROM ERPDayVats ERPDV
                    LEFT JOIN Stores S

                        ON S.Code = ERPDV.StoreCode
                    LEFT JOIN Vats V

                        ON V.Rate = ERPDV.VatRate AND (V.Rate > 0 OR V.EIVatExemptionCode = ISNULL(ERPDV.VatExemptionCode, 'N4'))
                    LEFT JOIN RTDayChecks RTDC

                        ON RTDC.StoreId = S.StoreId

                            AND RTDC.[Day] = ERPDV.ClosureDate

                            AND RTDC.CashRegisterCode = ERPDV.CashRegister

                            AND RTDC.VatId = V.VatId
                    LEFT JOIN Companies C 
                        ON S.CompanyId = C.CompanyId
                    WHERE

                        (RTDC.RTDayCheckId IS NULL AND ERPDV.CreateTime < @CompanyRetentionTime)
                        AND C.CompanyId = @CompanyId


                    DELETE ERPR
                    FROM ERPResult ERPR 
                    LEFT JOIN RTDayChecks RTDC
                        ON RTDC.StoreId = ERPR.StoreId

                            AND RTDC.[Day] = ERPR.[Day]

                            AND RTDC.CashRegisterCode = ERPR.CashRegisterCode

                            AND RTDC.VatId = ERPR.VatId
                    LEFT JOIN Stores S
                        ON ERPR.StoreId = S.StoreId
                    LEFT JOIN Companies C 
                        ON S.CompanyId = C.CompanyId
                    WHERE
                        (RTDC.RTDayCheckId IS NULL AND ERPR.[Day] < @CompanyRetentionTime)

                        AND C.CompanyId = @CompanyId

                    DELETE RTDC
                    FROM RTDayChecks RTDC                    
                    LEFT JOIN Stores S
                        ON RTDC.StoreId = S.StoreId
                    LEFT JOIN Companies C 
                        ON S.CompanyId = C.CompanyId
                    WHERE
                        [Day] < @CompanyRetentionTime
                        AND C.CompanyId = @CompanyId
                    DROP TABLE #DeviceFilesToDelete";

                    // The whole batch for this company runs as one command, and the temporary
                    // table is dropped at its end.
                    session.ExecuteNonQuery(delQuery);
                }
                // Retention in days for RPT files. A missing row, a null value or "0" skips this
                // purge.
                Settings dgfeRetentionDaysSetting = session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'DGFERetentionDays'"));
                if (dgfeRetentionDaysSetting != null && dgfeRetentionDaysSetting.SettingValue != "0" && dgfeRetentionDaysSetting.SettingValue != null)
                {

                    // The day count is negated into DATEADD. With a value of 30, RPT files created
                    // more than 30 days before the server's current date are deleted. A
                    // non-numeric value makes Convert.ToInt32 throw, which the catch below logs.
                    string delQueryDGFE = $@"DECLARE @DGFERetentionDate DATE = DATEADD(day,{(-1 * Convert.ToInt32(dgfeRetentionDaysSetting.SettingValue)).ToString()},GETDATE()) DELETE FROM DeviceFiles 
                      WHERE FileType = 'RPT'
                            AND CreateTime < @DGFERetentionDate";

                    session.ExecuteNonQuery(delQueryDGFE);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller of this job never sees an
                // exception.
                LogHelper.LogError("Error while deleting old data:", ex);
            }
            finally
            {
                if (session != null) session.Dispose();
            }

        }
        /// <summary>
        /// Try to send issues report for each user.
        /// </summary>
        public void TrySendIssuesReport()
        {
            try
            {
                session = XpoHelper.GetNewSession();
                // Selects users with IsReportAlertEnabled. CanSendReport then checks each one
                // against its own schedule.
                var users = GetUsers();
                // With no eligible users the run ends without logging.
                if (users.Count() == 0) return;
                LogHelper.LogInfo(string.Format("Trying to send report to users."));

                foreach (AspNetUsers user in users)
                {
                    if (CanSendReport(user))
                    {
                        // SendIssuesReport sends nothing when the user's report has no rows, but
                        // the log line below is written either way.
                        SendIssuesReport(user);
                        LogHelper.LogInfo(string.Format("Report sent for user: {0}.", user.UserName));
                    }
                }
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public void TrySendLicenseExpirationEmail()
        {
            try
            {
                session = XpoHelper.GetNewSession();
                // Only the account with key 1 is checked; if it does not exist the job returns.
                Accounts account = session.GetObjectByKey<Accounts>(1);
                if (account == null) return;
                LogHelper.LogInfo(string.Format("Trying to send license expiration notify"));

                // Both checks read LastNotifyLicenseExpirationTime. When the expiry mail goes out,
                // the timestamp is set to now first, so the threshold check sees less than 1440
                // minutes and sends no warning in the same run.
                if (CanSendLicenseValidityEmail(account))
                {
                    SendLicenseEmail(account);
                    account.LastNotifyLicenseExpirationTime = DateTime.Now;
                    // Saved before the threshold check runs, through the job's session.
                    session.Save(account);
                }
                if (IsLicenseThresholdReached(account))
                {
                    SendLicenseThresholdReachedWarning(account);
                    account.LastNotifyLicenseExpirationTime = DateTime.Now;
                    session.Save(account);
                }
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public void TrySendNewDevicesEmail()
        {
            try
            {
                session = XpoHelper.GetNewSession();
                // As in the licence job, only the account with key 1 is used, both for the SMTP
                // settings and for the timestamp.
                Accounts account = session.GetObjectByKey<Accounts>(1);
                if (account == null) return;
                LogHelper.LogInfo(string.Format("Trying to send New Devices mail"));

                XPCollection<Devices> newDevices = new XPCollection<Devices>(session);
                // The window runs from midnight at the start of yesterday until now. A run at
                // 10:00 therefore covers about 34 hours, so a device can appear in two consecutive
                // daily mails.
                newDevices.Criteria = CriteriaOperator.Parse("CreateTime >= ? AND CreateTime <= ? ", DateTime.Now.Date.AddDays(-1), DateTime.Now);

                // Only new devices with an RTDeviceStatus row are listed, so until one has it no
                // mail is sent and the 24-hour gap does not start.
                if (CanSendDevicesEmail(account) && newDevices.Any(device => session.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId)) != null))
                {
                    // SendNewDeviceEmail returns without sending when the NewDeviceAlertEmail
                    // setting or its value is missing. The timestamp is still set here, so the
                    // next attempt waits another 24 hours.
                    SendNewDeviceEmail(account);
                    account.LastNewEmailSentTime = DateTime.Now;
                    // Saved before the session is disposed in the finally.
                    session.Save(account);
                }
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }
        /// <summary>
        /// Returns true when no mail has been recorded or at least 1440 minutes have passed since
        /// the last one. Twenty-three hours and 59 minutes after the last mail it returns false.
        /// </summary>
        private bool CanSendDevicesEmail(Accounts account)
        {

            if (account.LastNewEmailSentTime == null || (DateTime.Now - account.LastNewEmailSentTime).Value.TotalMinutes >= 1440)
                return true;


            return false;
        }

        /// <summary>
        /// Tells every address in the LicenseExpiryAlertEmails setting of account 1 that the
        /// licence's device count has been passed. A missing setting or value is logged and nothing
        /// is sent.
        /// </summary>
        private void SendLicenseThresholdReachedWarning(Accounts account)
        {
            var emailAddresses = session.FindObject<Settings>(CriteriaOperator.Parse("AccountId = ? AND SettingName = ?", "1", "LicenseExpiryAlertEmails"));

            if (emailAddresses == null)
            {
                LogHelper.LogInfo(string.Format("The setting 'LicenseExpiryAlertEmails' is not defined."));
                return;
            }
            else if (emailAddresses.SettingValue == null)
            {
                LogHelper.LogInfo(string.Format("There are no users for which to send the license expiration notify."));
                return;
            }

            // Splits on commas, drops empty pieces and trims the rest, so three entries with one
            // blank yield two recipients. A piece made only of spaces survives the split and
            // becomes an empty string after Trim, which MailAddressCollection.Add rejects with an
            // exception.
            var sendToEmails = emailAddresses.SettingValue
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(email => email.Trim())
                .ToList();

            // The licence is looked up by account; if no licence row exists, reading DeviceCount
            // throws.
            var license = session.FindObject<Licenses>(CriteriaOperator.Parse("AccountId = ?", account.AccountId));
            int devices = license.DeviceCount;
            string subject = null;
            string body = null;
            string company = account.FirstName;
            // The company label is the account's FirstName. It is HTML-encoded in the body but
            // used as-is in the plain-text subject.
            subject = ($"Limite della licenza per {company} .");
            body = "Buongiorno , <br/>" + Environment.NewLine +
                $"La licenza per la azienda {WebUtility.HtmlEncode(company)} sta per raggiungere il suo limite di soglia.";

            SendLicenseWarningEmail(account, sendToEmails, subject, body);

        }

        /// <summary>
        /// Sends the expiry or expired notice to the LicenseExpiryAlertEmails recipients. The
        /// wording depends on the whole days left until the licence end.
        /// </summary>
        private void SendLicenseEmail(Accounts account)
        {
            var emailAddresses = session.FindObject<Settings>(CriteriaOperator.Parse("AccountId = ? AND SettingName = ?", "1", "LicenseExpiryAlertEmails"));

            if (emailAddresses == null)
            {
                LogHelper.LogInfo(string.Format("The setting 'LicenseExpiryAlertEmails' is not defined."));
                return;
            }
            else if (emailAddresses.SettingValue == null)
            {
                LogHelper.LogInfo(string.Format("There are no users for which to send the license expiration notify."));
                return;
            }
            var sendToEmails = emailAddresses.SettingValue
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(email => email.Trim())
                .ToList();

            string subject = null;
            string body = null;
            var license = session.FindObject<Licenses>(CriteriaOperator.Parse("AccountId = ?", account.AccountId));
            var endDate = license.EndDay;
            var today = DateTime.Now;
            string company = account.FirstName;
            // TimeSpan.Days truncates toward zero. An end 3 days and 5 hours away gives 3 and the
            // "scade tra 3 giorni" wording. Less than one full day left, or an end passed by under
            // a day, gives 0 and takes the expired branch with "0 giorni fa".
            var date = (endDate - today).Days;

            if (date > 0)
            {
                subject = ($"La licenza per {company} scade tra {date} giorni.");
                body = "Buongiorno , <br/>" + Environment.NewLine +
                "Si ricorda che la licenza per " + WebUtility.HtmlEncode(company) + " scade il giorno " + endDate.ToShortDateString() + ". Si prega di rinnovarla.";
            }
            else
            {
                // Negating turns the negative day count into days since expiry: an end 4 days and
                // some hours ago gives -4, which is shown as 4.
                subject = ($"La licenza per  {company} è scaduta {-date} giorni fa ");
                body = "Buongiorno , <br/>" + Environment.NewLine +
                    "La licenza per " + WebUtility.HtmlEncode(company) + " è scaduta il giorno " + endDate.ToShortDateString() + ". Si prega di rinnovarla.";
            }

            SendLicenseWarningEmail(account, sendToEmails, subject, body);
        }

        /// <summary>
        /// Shared sender for the licence mails: one message addressed to all recipients, sent with
        /// the account's SMTP settings. A blank sender throws before anything is sent.
        /// </summary>
        private static void SendLicenseWarningEmail(Accounts account, List<string> emailAddresses, string subject, string body)
        {
            MailMessage message = new MailMessage();
            var source = account.SMTPReportEmailSource;

            if (source == null || source == string.Empty)
                throw new Exception("No SMTP Email Source Found!");

            message.From = new MailAddress(source, "SMA.RT");

            foreach (var email in emailAddresses)
            {
                // Each entry is parsed as an address; an invalid one throws and aborts the whole
                // message.
                message.To.Add(email);
            }

            message.Subject = subject;
            message.Body = body;
            message.IsBodyHtml = true;

            SmtpClient client = new SmtpClient(account.SMTPHost, account.SMTPPort);
            NetworkCredential credentials = new NetworkCredential(account.SMTPUsername, account.SMTPPassword);
            client.Credentials = credentials;
            client.EnableSsl = account.SMTPEnableSsl;

            client.Send(message);
        }

        /// <summary>
        /// Returns true when 7 or fewer whole days remain, including licences that have already
        /// expired, and no licence mail was recorded in the last 1440 minutes. An expired licence
        /// is therefore mailed again every 24 hours.
        /// </summary>
        private bool CanSendLicenseValidityEmail(Accounts account)
        {
            Licenses license = session.FindObject<Licenses>(CriteriaOperator.Parse("AccountId = ?", account.AccountId));
            var endDate = license.EndDay;
            var today = DateTime.Now;

            var days = (endDate - today).Days;
            if (days <= 7 && (account.LastNotifyLicenseExpirationTime == null || (DateTime.Now - account.LastNotifyLicenseExpirationTime.Value).TotalMinutes >= 1440))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the licence's DeviceCount with the number of devices that have either
        /// monitoring flag set, counted across the whole Devices table.
        /// </summary>
        private bool IsLicenseThresholdReached(Accounts account)
        {
            var usedDevices = 0;
            var license = session.FindObject<Licenses>(CriteriaOperator.Parse("AccountId = ?", account.AccountId));
            int devices = license.DeviceCount;
            string str = @"SELECT COUNT(*)
                                FROM Devices
                                WHERE IsEnabled = 1 OR IsAdEEnabled = 1";
            // ExecuteQueryWithMetadata puts the column metadata in ResultSet[0] and the data rows
            // in ResultSet[1]. The COUNT query returns a single row, so the loop assigns once.
            SelectedData DeviceCounting = session.ExecuteQueryWithMetadata(str);
            foreach (SelectStatementResultRow row in DeviceCounting.ResultSet[1].Rows)
            {
                usedDevices = Convert.ToInt32(row.Values[0]);
            }

            // Requires strictly more devices than licensed: with DeviceCount 50, 50 enabled
            // devices give false and 51 give true. The same 24-hour gap as the expiry mail also
            // applies.
            if ((devices < usedDevices) && (account.LastNotifyLicenseExpirationTime == null || (DateTime.Now - account.LastNotifyLicenseExpirationTime.Value).TotalMinutes >= 1440))
                return true;

            return false;
        }

        /// <summary>
        /// Send new devices email.
        /// </summary>
        public void SendNewDeviceEmail(Accounts account)
        {
            // Recipients come from the NewDeviceAlertEmail setting of account 1. Without it
            // nothing is sent and nothing is saved here.
            var emailAddresses = session.FindObject<Settings>(CriteriaOperator.Parse("AccountId = ? AND SettingName = ?", "1", "NewDeviceAlertEmail"));
            if (emailAddresses == null)
            {
                LogHelper.LogInfo(string.Format("The setting 'NewDeviceAlertEmail' is not defined."));
                return;
            }
            else if (emailAddresses.SettingValue == null)
            {
                LogHelper.LogInfo(string.Format("There are no users for which to send the new device notify."));
                return;
            }
            string body = "";

            string subject = "";


            // Uses the same window as TrySendNewDevicesEmail, queried again so the table lists the
            // devices present at send time.
            XPCollection<Devices> newDevices = new XPCollection<Devices>(session);
            newDevices.Criteria = CriteriaOperator.Parse("CreateTime >= ? AND CreateTime <= ? ", DateTime.Now.Date.AddDays(-1), DateTime.Now);
            if (newDevices.Count < 0) return;

            StringBuilder sb = new StringBuilder();
            // Builds an HTML table with inline styles, one row per new device that has an
            // RTDeviceStatus row. Every cell value is HTML-encoded.
            sb.AppendLine("<table border='1' cellspacing='0' cellpadding='5' style='border-collapse:collapse; font-family:Arial; font-size:12px;'>");
            sb.AppendLine("<thead style='background-color:#f2f2f2;'>");
            sb.AppendLine("<tr>");
            sb.AppendLine("<th>Company</th>");
            sb.AppendLine("<th>Store</th>");
            sb.AppendLine("<th>Serial Number</th>");
            sb.AppendLine("<th>Ethernet IP</th>");
            sb.AppendLine("</tr>");
            sb.AppendLine("</thead>");
            sb.AppendLine("<tbody>");
            foreach (Devices device in newDevices)
            {
                RTDeviceStatus status = session.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
                // A new device without an RTDeviceStatus row is left out of the list.
                if (status == null) continue;

                if (status != null)
                {
                    sb.AppendLine("<tr>");
                    sb.AppendLine("<td>" + WebUtility.HtmlEncode(device.StoreId.CompanyId.Name) + "</td>");
                    sb.AppendLine("<td>" + WebUtility.HtmlEncode(device.StoreId.Name) + "</td>");
                    sb.AppendLine("<td>" + WebUtility.HtmlEncode(device.SerialNumber) + "</td>");
                    // A null EthernetIP ends up as an empty cell.
                    sb.AppendLine("<td>" + WebUtility.HtmlEncode(Convert.ToString(device.EthernetIP)) + "</td>");
                    sb.AppendLine("</tr>");
                }
            }
            sb.AppendLine("</tbody>");
            sb.AppendLine("</table>");
            body = sb.ToString();
            var sendToEmails = emailAddresses.SettingValue
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(email => email.Trim())
                .ToList();

            MailMessage message = new MailMessage();
            var company = account.FirstName;
            var source = account.SMTPReportEmailSource;
            if (source == null || source == string.Empty)
                throw new Exception("No SMTP Email Source Found!");

            // The plural wording depends on the count of all devices in the window, including
            // those left out of the table for lack of a status row.
            if (newDevices.Count > 1)
            {
                subject += "SMA.RT - Nuovi dispositivi aggiunti - " + company;
            }
            else
            {
                subject += "SMA.RT - Nuovo dispositivo aggiunto - " + company;

            }
            message.From = new MailAddress(source, "SMA.RT");

            foreach (var email in sendToEmails)
            {
                message.To.Add(email);
            }

            message.Subject = subject;
            message.Body = body;
            message.IsBodyHtml = true;

            SmtpClient client = new SmtpClient(account.SMTPHost, account.SMTPPort);
            NetworkCredential credentials = new NetworkCredential(account.SMTPUsername, account.SMTPPassword);
            client.Credentials = credentials;
            client.EnableSsl = account.SMTPEnableSsl;

            client.Send(message);

            // The caller sets and saves this timestamp again right after this method returns.
            account.LastNewEmailSentTime = DateTime.Now;
            session.Save(account);

        }


        /// <summary>
        /// Downloads ERP transactions and closures through ErpXY for every company with an API key.
        /// It works one day at a time, starting the day after ERPAPILastDownloadTime and ending
        /// yesterday, and commits and advances the stored date after each day.
        /// </summary>
        public void GetXyERPClosures()
        {
            try
            {
                unitOfWork = XpoHelper.GetNewUnitOfWork();


                // All three Settings rows must exist. ERPAPIDownload set to "False" disables the
                // job.
                Settings ERPAPIDownload = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'ERPAPIDownload'"));
                Settings ERPAPIBaseUrl = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'ERPAPIBaseUrl'"));
                Settings ERPAPILastDownloadTime = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'ERPAPILastDownloadTime'"));
                DateTime? lastDownloadDate = null;

                if (ERPAPIDownload == null
                    || ERPAPIBaseUrl == null
                    || ERPAPILastDownloadTime == null)
                {
                    LogHelper.LogInfo("ERP API Download settings not found. Exiting.");
                    return;
                }

                if (ERPAPILastDownloadTime != null && ERPAPIDownload.SettingValue == "False")
                {
                    LogHelper.LogInfo("ERP API Download is disabled. Exiting.");
                    return;
                }

                // With no stored value, a fixed start date is written into the setting. It reaches
                // the database only with the first successful day's commit.
                if (ERPAPILastDownloadTime.SettingValue == null)
                {
                    lastDownloadDate = new DateTime(2024, 12, 31);
                    ERPAPILastDownloadTime.SettingValue = lastDownloadDate.Value.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                // Limits the job to one run per 24 hours, measured from the stored value. That
                // value is the last day fetched, not the time of the run. If it holds a midnight,
                // a run at 10:00 the next day proceeds, since 34 hours have passed.
                if (ERPAPILastDownloadTime != null && (DateTime.Now - DateTime.Parse(ERPAPILastDownloadTime.SettingValue)).TotalHours < 24)
                {
                    LogHelper.LogInfo("ERP Transactions were downloaded less than 24 hours ago. Skipping.");
                    return;
                }

                // Read once, before the company loop, so every company walks the same range of
                // days even though the setting advances inside the loop.
                lastDownloadDate = DateTime.Parse(ERPAPILastDownloadTime.SettingValue);
                XPCollection<Companies> companies = new XPCollection<Companies>(unitOfWork);

                foreach (Companies company in companies)
                {
                    string erpApiKey = company.ErpApiKey;
                    if (erpApiKey == null || erpApiKey == "")
                    {
                        LogHelper.LogInfo("No ERP API Key found for company " + company.Name + ". Skipping.");
                        continue;
                    }
                    // The days come from Models.Utils.EachDay, from the day after the last
                    // download up to yesterday as the end bound.
                    foreach (DateTime dateToGet in Models.Utils.EachDay(((DateTime)lastDownloadDate).AddDays(1), DateTime.Now.AddDays(-1)))
                    {
                        try
                        {
                            ErpXY erp = new ErpXY(ERPAPIBaseUrl.SettingValue, erpApiKey);
                            LogHelper.LogInfo($"Getting ERP Closures from API from {dateToGet}");
                            // Each call asks for a single day and writes into this unit of work.
                            // Transactions are fetched before closures.
                            erp.GetErpTransactions(dateToGet, dateToGet, unitOfWork);
                            erp.GetErpClosures(dateToGet, dateToGet, unitOfWork);
                            ERPAPILastDownloadTime.SettingValue = dateToGet.ToString("yyyy-MM-dd HH:mm:ss.fff");
                            // Committing per day keeps the fetched data and the stored date in
                            // step, so a later failure does not lose the days already saved.
                            unitOfWork.CommitChanges();
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError("Error while getting ERP Transactions from API:", ex);
                            // The first failure ends the whole job. Remaining days and companies
                            // wait for the next run, which starts from the last committed date.
                            return;
                        }

                    }
                }
            }
            finally
            {
                // Disposing drops any changes that were not committed.
                if (unitOfWork != null) unitOfWork.Dispose();
            }
        }

        public void TrySendFeesBalancingReport()
        {
            try
            {
                session = XpoHelper.GetNewSession();

                // The FeesBalancingLastReportTime row must exist and hold a parseable value;
                // otherwise the job throws before doing anything.
                Settings feesBalancingLastReportTime = session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'FeesBalancingLastReportTime'"));
                DateTime saveDate = DateTime.Parse(feesBalancingLastReportTime.SettingValue);
                // More than 24 hours since the stored time starts a run. The stored time then
                // becomes the first day of the generated PDFs.
                if ((DateTime.Now - saveDate).TotalHours > 24)
                {
                    var users = GetFeesBalancingUsers();
                    if (users.Count() == 0) return;
                    LogHelper.LogInfo(string.Format("Trying to send report to users."));
                    // Only the first user with fees balancing enabled drives the run, so PDFs are
                    // produced for that user's stores alone.
                    var stores = users.First().UserStoresCollection;

                    foreach (var store in stores)
                    {
                        CreateFBReportPDFAndSend(users.First(), store.StoreId, saveDate);
                    }
                    LogHelper.LogInfo(string.Format("Report sent for user: {0}.", users.First().UserName));


                }
                else
                    return;
                // The timestamp moves only when PDFs were produced. With no enabled users, the
                // early return leaves it unchanged, so the next run tries again.
                feesBalancingLastReportTime.SettingValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                session.Save(feesBalancingLastReportTime);
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public void SendCSVDGFEReport()
        {
            try
            {
                session = XpoHelper.GetNewSession();
                // A missing IsUploadDGFEToSFTPEnabled row counts as enabled; only the exact value
                // "False" stops the job.
                Settings isUploadDGFEToSFTPEnabled = session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'IsUploadDGFEToSFTPEnabled'"));
                if (isUploadDGFEToSFTPEnabled != null && isUploadDGFEToSFTPEnabled.SettingValue == "False")
                    return;
                LogHelper.LogInfo("Creating ReceiptCSVs and sending to SFTP if it exists");
                DateTime saveDate = DateTime.MinValue;
                Settings lastReceiptReportTime = session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'LastReceiptReportTime'"));
                // A null value leaves saveDate at DateTime.MinValue, which always passes the
                // 24-hour check below.
                if (lastReceiptReportTime.SettingValue != null)
                    saveDate = DateTime.Parse(lastReceiptReportTime.SettingValue);
                LogHelper.LogDebug($"Hours since last report:{(DateTime.Now - saveDate).TotalHours}");
                Settings csvFilePath = session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'CSVFilePath'"));
                // The CSV folder is required; without it the job throws before touching any
                // device.
                if (csvFilePath.SettingValue == null)
                    throw new System.Exception("No file path found in the CSVFilePath setting");
                if ((DateTime.Now - saveDate).TotalHours > 24)
                {
                    // Selects devices with either monitoring flag set. The loop then keeps only
                    // those whose product code contains EPS.
                    XPCollection<Devices> enabledDevices = new XPCollection<Devices>(session,
                        CriteriaOperator.Parse("(IsEnabled = ? OR IsAdEEnabled = ?)", "True", "True"));
                    SFTPSettings sFTPSettings = receiptCSV.InitializeSFTPSettings(session, csvFilePath);
                    foreach (var device in enabledDevices)
                    {
                        if (!device.ProductId.Code.Contains("EPS"))
                        {
                            continue;
                        }
                        try
                        {
                            // LastReceiptCSVCreateTime is a per-device watermark holding the
                            // ReadTime of the last RPT file written to CSV. A device without one
                            // starts from a fixed early date, so all its stored RPT files are
                            // processed.
                            var lastReadTime = device.LastReceiptCSVCreateTime == null ? new DateTime(2018, 12, 31) : device.LastReceiptCSVCreateTime.Value;
                            LogHelper.LogDebug($"Finding and Creating Receipt CSVs for {device.SerialNumber}  day {lastReadTime}");

                            // Takes only files with status OK read after the watermark. They are
                            // ordered by ReadTime, so the watermark only moves forward as each
                            // file is written.
                            var deviceFiles = new XPQuery<DeviceFiles>(session)
                                .Where(df => df.FileType == "RPT" && df.DeviceId == device && df.FileStatus == "OK" && df.ReadTime > lastReadTime)
                                .OrderBy(df => df.ReadTime);

                            foreach (var deviceFile in deviceFiles)
                            {

                                LogHelper.LogDebug("Creating Receipt CSV for device " + device.SerialNumber + " file " + deviceFile.FileName);

                                CreateReceiptCSV(deviceFile, csvFilePath.SettingValue);

                                // The watermark is written straight to the database after each
                                // file. If a later file fails, the next run resumes after the last
                                // CSV that was created.
                                var query = $"UPDATE Devices SET LastReceiptCSVCreateTime = '{deviceFile.ReadTime.ToString("yyyy-MM-dd HH:mm:ss:fff")}' WHERE DeviceId = '{device.DeviceId}'";
                                session.ExecuteNonQuery(query);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A device failure is logged and the loop moves on to the next device.
                            // That device's watermark stays at its last successful file.
                            LogHelper.LogError("Error while creating Receipt CSVs for device " + device.SerialNumber + " :", ex);

                        }
                    }
                    // Files are uploaded once after all devices, unless no SFTP URL is set. Upload
                    // errors are logged inside SendCSVFiles and do not stop the timestamp update below.
                    if (sFTPSettings != null)
                        SendCSVFiles(sFTPSettings);

                    // Set even when no device produced a file, so the next run comes at least 24
                    // hours later.
                    lastReceiptReportTime.SettingValue = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    session.Save(lastReceiptReportTime);
                }
                LogHelper.LogInfo("Finished sending Receipts to CSV");

            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Uploads every file in the local CSV folder named in the SFTP settings to the remote
        /// directory through SFTPManager. Errors are logged and not rethrown.
        /// </summary>
        private void SendCSVFiles(SFTPSettings sftpSettings)
        {
            try
            {
                SFTPManager sFTPManager = new SFTPManager(sftpSettings.SFTPURL, sftpSettings.SFTPPort, sftpSettings.SFTPUserName, sftpSettings.SFTPPassword, sftpSettings.CSVPath, sftpSettings.SFTPRemoteDirectory);
                sFTPManager.Connect();
                sFTPManager.UploadAllFilesFromLocalDirectory();
                sFTPManager.Disconnect();
                LogHelper.LogInfo("All files were sent to SFTP server");
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Could not send CSV Files to SFTP server", ex);
            }


        }

        /// <summary>
        /// Passes the text content of a device file to the receipt decoder in Models and returns
        /// the receipts it finds.
        /// </summary>
        public List<Receipt> DecodeReceipt(DeviceFiles deviceFile)
        {

            Models.BravedorReceiptDecoder receiptDecoder = new Models.BravedorReceiptDecoder(deviceFile.FileContent);

            return receiptDecoder.GetReceipts();
        }

        /// <summary>
        /// Writes one semicolon-separated CSV per RPT file into csvFilePath, named after the device
        /// file and overwriting any earlier file of that name. Each receipt produces one row per
        /// product, one per payment, a total row and optional void rows. Every row starts with the
        /// same seven receipt columns.
        /// </summary>
        private void CreateReceiptCSV(DeviceFiles deviceFile, string csvFilePath)
        {
            // The header has 15 column names. Data rows fill the columns that apply to them and
            // leave the rest empty.
            StringBuilder csv = new StringBuilder("MATRICOLA DISPOSITIVO" + ";"
                + "DOCUMENTO" + ";"
                + "CHECKNUMBER" + ";"
                + "MP_NAME" + ";"
                + "POS_NAME_CLOSED" + ";"
                + "DATEOFCHECKIN" + ";"
                + "TIMEOFBILL" + ";"
                + "ITEM_NAME" + ";"
                + "TAX_RATE" + ";"
                + "TOTAL" + ";"
                + "TOTAL_EXCLTAX" + ";"
                + "LINETAX" + ";"
                + "DISCOUNTTOTAL" + ";"
                + "TMED_NAME" + ";"
                + "TOTAL_LINETAX");

            // The Italian culture applies only to the date column, so the month appears as an
            // Italian abbreviation. Numbers formatted with N2 follow the thread's current culture.
            CultureInfo culture = new CultureInfo("IT");

            // A file with no content still gets a CSV holding only the header, with no line break
            // after it.
            if (deviceFile.FileContent == null || deviceFile.FileContent == "")
            {
                System.IO.File.WriteAllText(Path.Combine(csvFilePath, deviceFile.FileName + ".csv"), csv.ToString());
            }
            else
            {
                var receipts = DecodeReceipt(deviceFile);


                // Ends the header line before the first data row; the empty-content branch above
                // skips this.
                csv.AppendLine();
                foreach (var receipt in receipts)
                {
                    // A missing MP name, POS name or check number is written as SCONOSCIUTO rather
                    // than left empty. This changes the Receipt object itself.
                    if (receipt.MPName == null)
                        receipt.MPName = "SCONOSCIUTO";
                    if (receipt.PosNameClosed == null) receipt.PosNameClosed = "SCONOSCIUTO";

                    if (receipt.CheckNumber == null) receipt.CheckNumber = "SCONOSCIUTO";


                    foreach (var productRow in receipt.ProductRows)
                    {
                        // The percent sign is appended to the LINETAX value, not to TAX_RATE.
                        var taxRateFormat = "%";
                        // DISCOUNTTOTAL is filled only for discount rows.
                        var discountTotalFormat = productRow.IsDiscount ? productRow.DiscountTotal.ToString("N2") : string.Empty;
                        // Product row: fills columns 1 to 13, ending with DISCOUNTTOTAL and a
                        // trailing separator, so TMED_NAME and TOTAL_LINETAX stay empty. MP_NAME
                        // and ITEM_NAME are wrapped in double quotes.
                        var line = receipt.PrinterSN + ";" +
                                   receipt.ReceiptNumber + ";" +
                                   receipt.CheckNumber + ";" +
                                   "\"" + receipt.MPName + "\"" + ";" +
                                   receipt.PosNameClosed + ";" +
                                   receipt.ReceiptDate.ToString("dd-MMM-yy", culture) + ";" +
                                   GetTimeAsHHMSS(receipt.TimeOfBill) + ";" +
                                   "\"" + productRow.ProductDescription + "\"" + ";" +
                                   productRow.VATRate.ToString("N2") + ";" +
                                   productRow.TotalPrice.ToString("N2") + ";" +
                                   productRow.TotalExclTax.ToString("N2") + ";" +
                                   productRow.LineTax.ToString() + taxRateFormat + ";" +
                                   discountTotalFormat + ";";

                        csv.AppendLine(line);
                    }

                    foreach (var paymentRow in receipt.PaymentRows)
                    {
                        string paymentMethodDescription;

                        // Classifies by the upper-cased name. Exactly CASH, or anything containing
                        // CONTANT (so Contanti matches), is cash. A name containing TICKET is
                        // Ticket. Anything else counts as electronic.
                        if (paymentRow.Name.ToUpper() == "CASH" || paymentRow.Name.ToUpper().Contains("CONTANT"))
                        {
                            paymentMethodDescription = "Pagamento Contanti";
                        }
                        else if (paymentRow.Name.ToUpper().Contains("TICKET"))
                        {
                            paymentMethodDescription = "Pagamento Ticket";
                        }
                        else
                        {
                            paymentMethodDescription = "Pagamento Elettronico";
                        }

                        // Payment row: ITEM_NAME holds the category, TAX_RATE is empty, TOTAL is
                        // Value minus Rest, and TMED_NAME holds the original payment name. A
                        // payment of 50 with 7.5 given back as change gives 42.50 under TOTAL.
                        var paymentLine = receipt.PrinterSN + ";" +
                                       receipt.ReceiptNumber + ";" +
                                       receipt.CheckNumber + ";" +
                                       "\"" + receipt.MPName + "\"" + ";" +
                                       receipt.PosNameClosed + ";" +
                                       receipt.ReceiptDate.ToString("dd-MMM-yy", culture) + ";" +
                                       GetTimeAsHHMSS(receipt.TimeOfBill) + ";" +
                                       "\"" + paymentMethodDescription + "\"" + ";" +
                                       ";" +
                                       (paymentRow.Value - paymentRow.Rest).ToString("N2") + ";" +
                                       ";" +
                                       ";" +
                                       ";" +
                                       "\"" + paymentRow.Name + "\"";

                        csv.AppendLine(paymentLine);
                    }


                    // Total row: TOTAL is the sum of the product rows' TotalPrice. TMED_NAME holds
                    // the label, and TOTAL_LINETAX, filled only in this row, holds the receipt's
                    // TotalLineTax.
                    var totalReceiptCheckValue = $"{receipt.PrinterSN};" +
                                                  $"{receipt.ReceiptNumber};" +
                                                  $"{receipt.CheckNumber};" +
                                                  $"\"{receipt.MPName}\";" +
                                                  $"{receipt.PosNameClosed};" +
                                                  $"{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};" +
                                                  $"{GetTimeAsHHMSS(receipt.TimeOfBill)};" +
                                                  "TOTALE Complesivo;;" +
                                                  $"{receipt.ProductRows.Sum(x => x.TotalPrice).ToString("N2")};;;;" +
                                                  "di cui IVA;" +
                                                  $"{receipt.TotalLineTax.ToString("N2")}";
                    csv.AppendLine(totalReceiptCheckValue);

                    // Void rows appear only for non-zero amounts, with the amount under TOTAL and
                    // five empty fields after it.
                    if (receipt.Annullo != decimal.Zero)
                    {
                        var annulloValue = $"{receipt.PrinterSN};" +
                                                  $"{receipt.ReceiptNumber};" +
                                                  $"{receipt.CheckNumber};" +
                                                  "\"" + receipt.MPName + "\"" + ";" +
                                                  $"{receipt.PosNameClosed};" +
                                                  $"{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};" +
                                                  $"{GetTimeAsHHMSS(receipt.TimeOfBill)};" +
                                                  "ANNULLO;;" +
                                                  $"{receipt.Annullo.ToString("N2")}" + ";;;;;";
                        csv.AppendLine(annulloValue);
                    }
                    if (receipt.OtherAnnullo != decimal.Zero)
                    {
                        var otherAnnulloValue = $"{receipt.PrinterSN};" +
                                                  $"{receipt.ReceiptNumber};" +
                                                  $"{receipt.CheckNumber};" +
                                                  "\"" + receipt.MPName + "\"" + ";" +
                                                  $"{receipt.PosNameClosed};" +
                                                  $"{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};" +
                                                  $"{GetTimeAsHHMSS(receipt.TimeOfBill)};" +
                                                  "ALTRI ANNULLI;;" +
                                                  $"{receipt.OtherAnnullo.ToString("N2")}" + ";;;;;";
                        csv.AppendLine(otherAnnulloValue);
                    }
                }

                // The whole file is built in memory and written in one call.
                System.IO.File.WriteAllText(Path.Combine(csvFilePath, deviceFile.FileName + ".csv"), csv.ToString());
            }
        }

        /// <summary>
        /// Turns the span's ticks into a DateTime and formats it as 24-hour HH:mm:ss, so 14 hours 5
        /// minutes 9 seconds gives 14:05:09. Spans of a day or more wrap, so 26 hours gives
        /// 02:00:00. A negative span throws.
        /// </summary>
        private string GetTimeAsHHMSS(TimeSpan timeSpan)
        {
            DateTime dateTime = new DateTime(timeSpan.Ticks);

            return dateTime.ToString("HH:mm:ss");
        }

        public void TrySendFinancialReport()
        {
            try
            {
                session = XpoHelper.GetNewSession();
                // Selects users whose IsFinancialReportEnabled is not zero, meaning they asked for
                // at least one of the two comparisons.
                var users = GetFinancialUsers();
                if (users.Count() == 0)
                {
                    LogHelper.LogInfo("There are no users for which to send the Financial Report");
                    return;
                }
                LogHelper.LogInfo(string.Format("Trying to send Financial report to users."));

                foreach (AspNetUsers user in users)
                {
                    // Uses ResendReportFrequency like the issues report, but checks
                    // LastFinancialReportTime, so the two reports keep separate schedules.
                    if (CanSendFinancialReport(user))
                    {
                        SendFinancialReport(user);
                        LogHelper.LogInfo(string.Format("Financial Report sent for user: {0}.", user.UserName));
                    }
                    else
                        LogHelper.LogInfo(string.Format("Could not send FinancialReport sent for user: {0}.", user.UserName));

                }
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns users tha need to receive the report.
        /// </summary>
        /// <returns></returns>
        private IQueryable<AspNetUsers> GetUsers()
        {
            XPQuery<AspNetUsers> users = session.Query<AspNetUsers>();
            var query = from i in users
                        where i.IsReportAlertEnabled == true // Check if the user wants to receive the report.
                        select i;
            return query;
        }
        private IQueryable<AspNetUsers> GetFeesBalancingUsers()
        {
            XPQuery<AspNetUsers> users = session.Query<AspNetUsers>();
            var query = from i in users
                        where i.IsFeesBalancingReportEnabled == true // Check if the user wants to receive the report.
                        select i;
            return query;
        }
        private IQueryable<AspNetUsers> GetFinancialUsers()
        {
            XPQuery<AspNetUsers> users = session.Query<AspNetUsers>();
            var query = from i in users
                        where i.IsFinancialReportEnabled != 0
                        select i;
            return query;
        }

        /// <summary>
        ///  Check if a report can be sent for this user.
        ///  If the user has send frequency configured the alert is resent.
        ///  If the user has no send frequency configured (value 0) the alert gets sent daily.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private bool CanSendReport(AspNetUsers user)
        {
            // With a frequency set, the report is due once more than that many minutes have passed
            // since LastReportTime.
            if (user != null && user.ResendReportFrequency != 0)
            {
                // resend report
                int sendFrequency = user.ResendReportFrequency; // minutes
                // check if it is time to resend the alert.
                if (DateTime.Now.Subtract(user.LastReportTime).TotalMinutes > sendFrequency)
                    return true;
            }
            else
            {
                // Send a report if enough time has passed from the last alert?
                if (user.LastReportTime.Date != DateTime.Now.Date // not sent today and
                    && DateTime.Now.TimeOfDay >= user.LastReportTime.TimeOfDay) // after report send time?
                    return true;
            }

            // Daily example: with LastReportTime yesterday 08:30, a run at 08:15 today gives false
            // and a run at 08:45 gives true. SendReport then stores today's date with the same
            // 08:30, so this field also serves as the user's daily send time.
            return false;

        }
        /// <summary>
        /// Applies the same rules as CanSendReport to LastFinancialReportTime.
        /// </summary>
        private bool CanSendFinancialReport(AspNetUsers user)
        {
            if (user != null && user.ResendReportFrequency != 0)
            {
                // resend report
                int sendFrequency = user.ResendReportFrequency; // minutes
                // check if it is time to resend the alert.
                if (DateTime.Now.Subtract(user.LastFinancialReportTime).TotalMinutes > sendFrequency)
                    return true;
            }
            else
            {
                // Send a report if enough time has passed from the last alert?
                if (user.LastFinancialReportTime.Date != DateTime.Now.Date // not sent today and
                    && DateTime.Now.TimeOfDay >= user.LastFinancialReportTime.TimeOfDay) // after report send time?
                    return true;
            }

            return false;

        }

        public void CreateFBReports(AspNetUsers user)
        {
        }

        /// <summary>
        /// Writes one fees-balancing PDF per day for a store, into a folder named after the store
        /// code under the ServerPath setting. Nothing is mailed here; the user object is saved at
        /// the end.
        /// </summary>
        public void CreateFBReportPDFAndSend(AspNetUsers user, Stores store, DateTime fromDate)
        {
            Settings storePath = session.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'ServerPath'"));
            // Joined with a backslash, so the path follows Windows conventions.
            string storeFolderPath = storePath.SettingValue + "\\" + store.Code;

            if (!Directory.Exists(storeFolderPath))
            {
                Directory.CreateDirectory(storeFolderPath);
            }

            // With fromDate at 2024-05-03 08:00 this covers each day from the 3rd up to the current
            // time. Every day keeps the 08:00 time of the start value.
            for (DateTime day = fromDate; day < DateTime.Now; day = day.AddDays(1))
            {
                string filePath = Path.Combine(storeFolderPath, $"{store.Code}-{day:yyyy-MM-dd}.pdf");

                // Existing PDFs are kept, so repeated runs over the same days only create the
                // missing ones.
                if (!File.Exists(filePath))
                {
                    var feesBalancingReport = new FeesBalancingReport(day, store.StoreId);

                    MemoryStream ms = new MemoryStream();
                    // Exports in PDF/A-2a format into memory, then rewinds before copying to disk.
                    feesBalancingReport.ExportToPdf(ms, new PdfExportOptions() { PdfACompatibility = DevExpress.XtraPrinting.PdfACompatibility.PdfA2a });

                    ms.Position = 0;

                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                    {
                        ms.WriteTo(fileStream);
                        fileStream.Close();
                    }
                }
            }

            user.Save();
        }

        private void SendReport(AspNetUsers user, string subject, string body, DevExpress.XtraReports.UI.XtraReport report, string FileName, bool isFinancialReport)
        {
            MailMessage message = new MailMessage();
            var source = user.AccountId.SMTPReportEmailSource;

            // A blank sender throws before the try below, so the exception reaches the job's
            // caller.
            if (source == null || source == string.Empty)
                throw new Exception("No SMTP Email Source Found!");

            message.From = new MailAddress(source, "SMA.RT");
            message.To.Add(new MailAddress(user.Email));

            string company = user.AccountId.FirstName;
            message.Subject = subject;

            // Replace keywords in the email body.
            body = body.Replace("@UserName", WebUtility.HtmlEncode(user.UserName));
            message.Body = body;
            message.IsBodyHtml = true;

            if (report != null)
            {
                // The report's DataSource must be an XPCollection. An empty one sends the mail
                // without an attachment.
                if (((XPCollection)report.DataSource).Count != 0)
                {
                    // Add PDF attachment with report.
                    MemoryStream ms = new MemoryStream();
                    // Exported into memory and rewound, so the attachment reads the PDF from its
                    // first byte.
                    report.ExportToPdf(ms);
                    ms.Position = 0;
                    Attachment attachment = new Attachment(ms, FileName);
                    message.Attachments.Add(attachment);
                }


            }
            var account = user.AccountId;
            // Send the email.
            try
            {
                SmtpClient client = new SmtpClient(account.SMTPHost, account.SMTPPort);
                NetworkCredential credentials = new NetworkCredential(account.SMTPUsername, account.SMTPPassword);
                client.Credentials = credentials;
                client.EnableSsl = account.SMTPEnableSsl;

                client.Send(message);

                // Update (send) report related time.
                if (!isFinancialReport)
                {
                    // Keeps the time of day and moves the date to today: yesterday 08:30 becomes
                    // today 08:30, which CanSendReport then reads as already sent today.
                    user.LastReportTime = DateTime.Now.Date + user.LastReportTime.TimeOfDay;
                    user.Save();
                }
                else
                {
                    user.LastFinancialReportTime = DateTime.Now.Date + user.LastFinancialReportTime.TimeOfDay;
                    user.Save();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged and the timestamp is left alone, so the report is tried
                // again on the next run.
                LogHelper.LogError("Failed to send report", ex);
            }
        }

        /// <summary>
        /// Builds the open-issues report on the user's session and sends it only when it has rows.
        /// An empty report sends no mail and leaves LastReportTime unchanged, so the check repeats
        /// on later runs.
        /// </summary>
        private void SendIssuesReport(AspNetUsers user)
        {
            string subject = "SMA.RT Report Giornaliero Anomalie " + user.AccountId.FirstName;
            string body = "Buongiorno @UserName, <br/>" + Environment.NewLine +
                "In allegato il rapporto giornaliero generato da SMA.RT. ";
            DevExpress.XtraReports.UI.XtraReport report = new OpenIssuesReport(user.Session, user);
            string fileName = "Report.pdf";

            if (((XPCollection)report.DataSource).Count != 0)
            {
                // New issues.
                int nr = 0;
                // Counts issues opened after LastReportTime, which still holds the previous send,
                // to choose the subject. A count of 1 gives the singular wording; 3 gives "[3
                // Nuovi problemi]".
                foreach (Issues issue in (XPCollection)report.DataSource)
                    if (issue.OpenTime > user.LastReportTime)
                        nr++;

                // Issues detected from last report.
                if (nr != 0)
                {
                    if (nr == 1)
                        subject = "[" + nr.ToString() + " Nuovo problema] - SMA.RT Report Giornaliero " + user.AccountId.FirstName;
                    else
                        subject = "[" + nr.ToString() + " Nuovi problemi] - SMA.RT Report Giornaliero " + user.AccountId.FirstName;
                }
                else
                {
                    // Open issues exist but none are new, so the subject and body say there is
                    // nothing new while the report PDF is still attached.
                    subject = "[Nessun nuovo problema] - SMA.RT Report Giornaliero " + user.AccountId.FirstName;
                    body = "Buongiorno @UserName, <br/>" + Environment.NewLine +
                    "Nessun problema da segnalare. ";
                    body = body.Replace("@UserName", WebUtility.HtmlEncode(user.UserName));
                }

                SendReport(user, subject, body, report, fileName, false);
            }
        }

        /// <summary>
        /// Each requested comparison that has rows is sent as its own mail with its own PDF, so a
        /// user with code 3 and data in both gets two mails. Only when neither has rows is a single
        /// no-issues mail sent, without an attachment.
        /// </summary>
        private void SendFinancialReport(AspNetUsers user)
        {
            string subject = "SMA.RT rapporto finanziario " + user.AccountId.FirstName;
            string body = "Buongiorno @UserName, <br/>" + Environment.NewLine;
            body = body.Replace("@UserName", WebUtility.HtmlEncode(user.UserName));
            int count_issues = 0;
            if (user.IsFinancialReportEnabled == erpVSRtType || user.IsFinancialReportEnabled == bothTypes)
            {
                var financialReport = new FinancialReport(user.Session, user, erpVSRtType);
                if (((XPCollection)financialReport.DataSource).Count != 0)
                {
                    string fileName = "ReportERPvsRT.pdf";
                    SendReport(user, subject, body, financialReport, fileName, true);
                    // Rows are counted only to decide whether the no-issues mail is needed.
                    count_issues += ((XPCollection)financialReport.DataSource).Count;
                }
            }

            if (user.IsFinancialReportEnabled == erpVSAdEType || user.IsFinancialReportEnabled == bothTypes)
            {
                var financialReport = new FinancialReport(user.Session, user, erpVSAdEType);
                if (((XPCollection)financialReport.DataSource).Count != 0)
                {
                    string fileName = "ReportERPvsAdE.pdf";
                    SendReport(user, subject, body, financialReport, fileName, true);
                    count_issues += ((XPCollection)financialReport.DataSource).Count;
                }
            }


            if (count_issues == 0)
            {
                subject = "[Nessun nuovo problema] - SMA.RT rapporto finanziario " + user.AccountId.FirstName;
                body = "Buongiorno @UserName, <br/>" + Environment.NewLine +
                "Nessun problema finanziario";
                body = body.Replace("@UserName", WebUtility.HtmlEncode(user.UserName));
                SendReport(user, subject, body, null, null, true);

            }
        }

        /// <summary>
        /// Read the content of a stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static byte[] ReadWholeArray(Stream stream)
        {
            // The buffer is sized from Length, so the stream must support it. The loop repeats
            // because Read may return fewer bytes than requested.
            byte[] data = new byte[stream.Length];
            int offset = 0;
            int remaining = data.Length;
            while (remaining > 0)
            {
                int read = stream.Read(data, offset, remaining);
                remaining -= read;
                offset += read;
            }
            return data;
        }

        /// <summary>
        /// Returns an XML document as string.
        /// </summary>
        /// <param name="issue"></param>
        /// <returns></returns>
        private string CreateXMLDocument(Issues issue)
        {
            // Builds an Issue root with Store, Device and Error children. A null value, such as a
            // missing EthernetIP, produces an empty element.
            var xElement = new XElement("Issue",
                    new XElement("Store"
                        , new XElement("Code", issue.DeviceId.StoreId.Code)
                        , new XElement("Name", issue.DeviceId.StoreId.Name)),
                    new XElement("Device"
                        , new XElement("DeviceId", issue.DeviceId.DeviceId)
                        , new XElement("CashRegister", issue.DeviceId.CashRegister)
                        , new XElement("SerialNumber", issue.DeviceId.SerialNumber)
                        , new XElement("EthernetIP", issue.DeviceId.EthernetIP)
                        , new XElement("ProductName", issue.DeviceId.ProductId.Name)),
                    new XElement("Error"
                        , new XElement("IssueId", issue.IssueId)
                        , new XElement("Code", issue.IssueTypeId.IssueTypeId)
                        , new XElement("IssueTypeName", issue.IssueTypeId.Name)
                        , new XElement("Description", issue.Description)
                ));

            // Returns indented XML without a declaration.
            return xElement.ToString();
        }

        private MemoryStream CreateMemoryStream(string str)
        {
            // The writer uses UTF-8 and is flushed but not disposed, because disposing it would
            // close the stream that the attachment still has to read.
            MemoryStream mem = new MemoryStream();
            StreamWriter writer = new StreamWriter(mem);
            writer.Write(str);
            writer.Flush();
            // Rewinds so readers start at the first byte.
            mem.Position = 0;
            return mem;
        }


        /// <summary>
        /// Posts the issue XML to the user's address as UTF-8. Any answer other than 200 ends in an
        /// exception, which the per-user catch in SendAlertsForOpenIssues logs.
        /// </summary>
        public void SendWebServiceAlert(Issues issue, string webServiceAddress)
        {

            // Create a request using a URL that can receive a post.
            var request = (System.Net.HttpWebRequest)WebRequest.Create(webServiceAddress);
            string requestStr = CreateXMLDocument(issue);
            byte[] data = System.Text.Encoding.UTF8.GetBytes(requestStr);

            // Set the ContentType to text/xml.
            request.ContentType = @"text/xml; encoding='utf-8'";

            // The length is the encoded byte count, so characters outside ASCII are counted
            // correctly. It must be set before GetRequestStream is called.
            request.ContentLength = data.Length;

            // Set the method to POST.
            request.Method = "POST";

            // Get the request stream and write the xml data to the stream.
            System.IO.Stream requestStream = request.GetRequestStream();

            requestStream.Write(data, 0, data.Length);
            requestStream.Close();

            // Get the response from the web service.
            using (var response = (System.Net.HttpWebResponse)request.GetResponse())
            {
                // GetResponse already throws WebException for error statuses. This check also
                // rejects success codes other than 200, such as 202 or 204.
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    throw new Exception("Could not send the alert to WS: " + webServiceAddress);
                }
            }
        }

        /// <summary>
        /// Mark alert as sent.
        /// </summary>
        private void MarkAlertAsSent(Issues openIssue)
        {
            // Starts from zero when AlertCount was never set, so the first alert stores 1.
            if (openIssue.AlertCount == null) openIssue.AlertCount = 0;
            openIssue.AlertCount += 1;

            // FirstAlertTime keeps the time of the first alert. LastAlertTime, set below, moves on
            // every alert and is the value CanSendAlerts reads.
            if (openIssue.FirstAlertTime == null)
                openIssue.FirstAlertTime = DateTime.Now;

            openIssue.LastAlertTime = DateTime.Now;
            // Saved through the issue's own session, which SendAlertsForOpenIssues disposes after
            // its loop.
            openIssue.Save();

        }

        /// <summary>
        /// Sends a fixed test message to the user with the account's SMTP settings. Any failure
        /// passes up to the caller.
        /// </summary>
        public void TestEmail(AspNetUsers user)
        {
            MailMessage message = new MailMessage();

            // There is no blank-sender check here; MailAddress itself throws on a null or empty
            // address.
            message.From = new MailAddress(user.AccountId.SMTPReportEmailSource, "SMA.RT");
            message.To.Add(new MailAddress(user.Email));

            // Replace keywords in the email subject.
            string subject = "Test Mail"; // Allow this to be configured per account
            subject = subject.Replace("@UserName", user.Email);
            message.Subject = subject;

            // Replace keywords in the email body.
            string body = "Buongiorno @UserName, <br/>" + Environment.NewLine +
                " Questa è una mail inviata automaticamente da SMA.RT durante il test delle impostazioni per il tuo account." // Allow this to be configured per account
                + "<br/><br/>";

            body = body.Replace("@UserName", user.Email);
            message.Body = body;

            message.IsBodyHtml = true;

            // Send the email.
            var account = user.AccountId;
            SmtpClient client = new SmtpClient(account.SMTPHost, account.SMTPPort);
            NetworkCredential credentials = new NetworkCredential(account.SMTPUsername, account.SMTPPassword);
            client.Credentials = credentials;
            client.EnableSsl = account.SMTPEnableSsl;

            client.Send(message);
        }
        /// <summary>
        /// Try to send license expiration email for each users with the role Administrator
        /// </summary>
        public void TrySendLicenseExpirationNotify()
        {
            try
            {
                session = XpoHelper.GetNewSession();
                // Returns every user; the Administrator role is checked for each user inside the
                // loop.
                var adminUsers = GetAdminUsers();
                var licenses = GetLicenses();

                // With no users or no licences the run ends quietly.
                if (adminUsers.Count() == 0) return;
                if (licenses.Count() == 0) return;
                LogHelper.LogInfo(string.Format("Trying to notify the admins."));

                // For each license
                foreach (Licenses license in licenses)
                {
                    // Check each admin user
                    foreach (AspNetUsers user in adminUsers)
                    {
                        // Only the role named exactly Administrator lets a user be tested against
                        // each licence.
                        foreach (AspNetUserRoles item in user.AspNetUserRolesCollection)
                        {
                            if (item.RoleId.Name == "Administrator")
                            {
                                // If the license will expire in 15 days or less, and the user didn't receive another notify today
                                if (LicenseWillExpire(user, license) && user.LastNotifyLicenseExpirationTime.Date != DateTime.Now.Date)
                                {
                                    SendLicenseExpirationNotify(user, license);
                                    user.LastNotifyLicenseExpirationTime = DateTime.Now;
                                    LogHelper.LogInfo(string.Format("Notify sent for user: {0}.", user.UserName));

                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including SMTP failures, is logged at info level with its message
                // only and ends the run.
                LogHelper.LogInfo(e.Message);
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns users that need to receive the license notify.
        /// </summary>
        /// <returns></returns>
        private IQueryable<AspNetUsers> GetAdminUsers()
        {
            XPQuery<AspNetUsers> users = session.Query<AspNetUsers>();
            var query = from i in users
                        select i;
            return query;
        }
        /// <summary>
        /// Returns the licenses available.
        /// </summary>
        /// <returns></returns>
        private IQueryable<Licenses> GetLicenses()
        {
            XPQuery<Licenses> licenses = session.Query<Licenses>();
            var query = from i in licenses
                        select i;
            return query;
        }

        /// <summary>
        /// Check if the license expires in 15, 10, 7, 3 or 1 days.
        /// </summary>
        /// <param name="license"></param>
        private bool LicenseWillExpire(AspNetUsers user, Licenses license)
        {
            DateTime expireDate = license.EndDay;
            TimeSpan remainingDays = expireDate.Subtract(DateTime.Now);
            // Days truncates, so an end 7 days and 20 hours away gives 7 and matches, while 8 days
            // gives false. Notices therefore fall on the days with exactly 15, 10, 7, 3 or 1 whole
            // days left.
            switch (remainingDays.Days)
            {
                case (15):
                case (10):
                case (7):
                case (3):
                case (1):
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sends one administrator an HTML notice with the whole days left, computed the same way
        /// as in LicenseWillExpire.
        /// </summary>
        private void SendLicenseExpirationNotify(AspNetUsers user, Licenses licenses)
        {
            MailMessage message = new MailMessage();
            var source = user.AccountId.SMTPReportEmailSource;

            if (source == null || source == string.Empty)
                throw new Exception("No SMTP Email Source Found!");

            message.From = new MailAddress(source, "SMA.RT");
            message.To.Add(user.Email);

            string subject = "SMA.RT - Scadenza licenza";
            subject = subject.Replace("@UserName", user.Email);

            message.Subject = subject;

            TimeSpan remainingDays = licenses.EndDay.Subtract(DateTime.Now);

            string body = "Buongiorno @UserName, </br></br> " + Environment.NewLine +
                "La tua licenza scade in " + remainingDays.Days.ToString() + " giorni. </br></br>" + Environment.NewLine +
                "Contatta il tuo fornitore di software per acquistare una nuova licenza ";

            message.Body = body;

            message.IsBodyHtml = true;

            // Send the email.
            var account = user.AccountId;
            SmtpClient client = new SmtpClient(account.SMTPHost, account.SMTPPort);
            NetworkCredential credentials = new NetworkCredential(account.SMTPUsername, account.SMTPPassword);
            client.Credentials = credentials;
            client.EnableSsl = account.SMTPEnableSsl;

            client.Send(message);
        }

        /// <summary>
        /// Imports ERP fiscal closures from the CSV files in the ImportERPFromCSVDirectory folder.
        /// It creates one header per device, store, closure date and closure number, plus one VAT
        /// row per CSV line, then moves each processed file into a done subfolder.
        /// </summary>
        public void SaveERPFiscalDayHeaders()
        {
            // CSV VAT rates are percentages, so 22 is divided by this value to give 0.22.
            int VATSCALE = 100;
            unitOfWork = XpoHelper.GetNewUnitOfWork();

            Settings enabled = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("AccountId = ? AND SettingName = ?","1", "ImportERPFromCSVEnabled"));
            // Only the exact value "False" disables the import.
            if (enabled.SettingValue == "False")
            {
                LogHelper.LogInfo("Import ERP from csv in not enabled");
                return;
            }

            Settings importDirectory = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("AccountId = ? AND SettingName = ?", 1, "ImportERPFromCSVDirectory"));
            if (importDirectory == null || importDirectory?.SettingValue == null)
            {
                LogHelper.LogInfo("The ImportERPFromCSVDirectory setting doesn't exist or its value is null.");
                return;
            }
            string inputDir = importDirectory.SettingValue;

            // Files whose name contains DGFE are skipped.
            string[] csvFilesPath = Directory.GetFiles(inputDir, "*.csv").Where(file => !Path.GetFileName(file).Contains("DGFE")).ToArray();

            // Setting MissingFieldFound to null lets a record with fewer fields than the header
            // load instead of throwing.
            var config = new CsvHelper.Configuration.CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture) { MissingFieldFound = null };

            if (csvFilesPath.Length < 0)
                LogHelper.LogInfo("No file found.");

            foreach (var file in csvFilesPath)
            {
                LogHelper.LogInfo("Reading CSV File " + file);
                List<FiscalSales> fiscalSales = ReadCSVFiles(file, config);
                //grouping by serials, closure date and number.
                var groupedSales = fiscalSales.GroupBy(x => new
                {
                    x.SerialNumber, x.StoreCode, x.FiscalClosureDate, x.FiscalClosureNumber
                });
                foreach (var item in groupedSales)
                {
                    Stores store;
                    Devices deviceWithSerial;
                    // With a serial number, the device must exist or the import stops with an
                    // exception. Without one, the store is found by ExternalCode among stores
                    // whose code ends in -POS. That store's device with an empty serial and cash
                    // register 99 is then used.
                    if (!string.IsNullOrEmpty(item.Key.SerialNumber))
                    {
                        deviceWithSerial = unitOfWork.FindObject<Devices>(CriteriaOperator.Parse("SerialNumber=?", item.Key.SerialNumber));
                        if (deviceWithSerial == null) throw new Exception("Invalid SerialNumber " + item.Key.SerialNumber);
                        store = deviceWithSerial.StoreId;
                    }
                    else
                    {
                        store = unitOfWork.FindObject<Stores>(CriteriaOperator.Parse("ExternalCode=? AND Code LIKE '%-POS'", item.Key.StoreCode));
                        if (store == null) throw new Exception("Invalid StoreCode " + item.Key.StoreCode);
                        deviceWithSerial = unitOfWork.Query<Devices>().Where(d => d.SerialNumber == "" && d.CashRegister == 99 && d.StoreId == store).FirstOrDefault();

                        // Created on first use with both monitoring flags off, and saved with the
                        // next commit.
                        if (deviceWithSerial == null)
                        {
                            Products p = unitOfWork.GetObjectByKey<Products>(119);
                            deviceWithSerial = new Devices(unitOfWork) { SerialNumber = "", StoreId = store, CashRegister = 99, CreateTime = DateTime.Now, ProductId = p, IsAdEEnabled = false, IsEnabled = false };
                        }
                    }

                    decimal totalSalesVatExcluded = item.Sum(x => x.SalesVatExcluded);
                    decimal totalNetSalesVatIncluded = item.Sum(x => x.NetSalesVatIncluded);
                    decimal totalReturnsVatExcluded = item.Sum(x => x.ReturnsVatExcluded);
                    decimal totalVoidsVatExcluded = item.Sum(x => x.VoidsVatExcluded);
                    // Net VAT is (sales - returns - voids) times rate / 100. For example, 100 sold
                    // and 10 returned at 22 gives 90 x 0.22 = 19.80. A line without a rate adds 0.
                    decimal totalNetVatValue = item.Sum(x => (x.SalesVatExcluded - x.ReturnsVatExcluded - x.VoidsVatExcluded) * (decimal)(x.VatRate == null ? 0 : x.VatRate / VATSCALE));
                    // Looks for a device day header with the same device, month, year and closure
                    // number whose five totals all match. Its CreateTime is used as ClosureDate
                    // only when the group has no closure date.
                    DeviceDayHeaders deviceDayHeaders = unitOfWork.FindObject<DeviceDayHeaders>(CriteriaOperator.Parse("DeviceId=? && GetMonth(CreateTime)=? && GetYear(CreateTime)=? && TotalSalesVatExcluded = ? && TotalNetSalesVatIncluded= ? && TotalReturnsVatExcluded = ? && TotalVoidsVatExcluded = ? && TotalNetVatValue = ? && ClosureNumber = ?", deviceWithSerial.DeviceId, item.Key.FiscalClosureDate.Value.Month, item.Key.FiscalClosureDate.Value.Year, totalSalesVatExcluded, totalNetSalesVatIncluded, totalReturnsVatExcluded, totalVoidsVatExcluded, totalNetVatValue, item.Key.FiscalClosureNumber));
                    DateTime deviceCreateTime = DateTime.MinValue;

                    if (deviceDayHeaders != null)
                        deviceCreateTime = deviceDayHeaders.CreateTime;
                    // Deletes earlier ERP headers for the same date, closure number and device, so
                    // a re-imported file replaces them. This helper commits the unit of work,
                    // which also saves the objects created for earlier groups of the same file.
                    DeleteERPFiscalDayClosures(item.Key.FiscalClosureDate.HasValue ? item.Key.FiscalClosureDate.Value : DateTime.MinValue, item.Key.FiscalClosureNumber.ToString(), deviceWithSerial.DeviceId);

                    // The header totals repeat the sums computed above.
                    ERPFiscalDayHeaders erpFiscalDayHeaders = new ERPFiscalDayHeaders(unitOfWork)
                    {
                        DeviceId = deviceWithSerial,
                        ClosureDate = item.Key.FiscalClosureDate.HasValue ? item.Key.FiscalClosureDate.Value : deviceCreateTime,
                        CreateTime = DateTime.Now,
                        CashRegister = deviceWithSerial.CashRegister.ToString(),
                        TotalSalesVatExcluded = item.Sum(x => x.SalesVatExcluded),
                        TotalNetSalesVatIncluded = item.Sum(x => x.NetSalesVatIncluded),
                        TotalReturnsVatExcluded = item.Sum(x => x.ReturnsVatExcluded),
                        TotalVoidsVatExcluded = item.Sum(x => x.VoidsVatExcluded),
                        StoreId = store,
                        TotalNetVatValue = item.Sum(x => (x.SalesVatExcluded - x.ReturnsVatExcluded - x.VoidsVatExcluded) * (decimal)(x.VatRate == null ? 0 : x.VatRate / VATSCALE)),
                        ClosureNumber = item.Key.FiscalClosureNumber.ToString()
                    };

                    foreach (FiscalSales sale in item)
                    {
                        // One VAT row per CSV line of the group. A null rate leaves NetVatValue
                        // null on that row, while the header's sum counts the line as 0.
                        ERPFiscalDayVats erpFiscalDayVats = new ERPFiscalDayVats(unitOfWork)
                        {
                            ErpFiscalDayHeaderId = erpFiscalDayHeaders,
                            VatRate = sale.VatRate,
                            SalesVatExcluded = sale.SalesVatExcluded,
                            NetSalesVatIncluded = sale.NetSalesVatIncluded,
                            ReturnsVatExcluded = sale.ReturnsVatExcluded,
                            VoidsVatExcluded = sale.VoidsVatExcluded,
                            VatExemptionCode = sale.VatExceptionCode,
                            NetVatValue = (sale.SalesVatExcluded - sale.ReturnsVatExcluded - sale.VoidsVatExcluded) * (sale.VatRate / VATSCALE)
                        };
                    }
                }
                // Commits the file's remaining changes before moving it, so a file reaches done
                // only after its data is saved. An exception earlier leaves the file in place for
                // the next run.
                unitOfWork.CommitChanges();
                Models.Utils.MoveFileToDoneFolder(file, Path.Combine(inputDir, "done"));
            }
        }
        private void DeleteERPFiscalDayClosures(DateTime date, string closureNumber, int deviceId)
        {
            // A null closure number matches headers stored with an empty one, which is what
            // FiscalClosureNumber.ToString gives for null.
            if (closureNumber == null)
                closureNumber = string.Empty;

            XPCollection<ERPFiscalDayHeaders> erpFiscalDaysHeadersToDelete =
                new XPCollection<ERPFiscalDayHeaders>(unitOfWork,
                    CriteriaOperator.Parse("ClosureDate = ? and ClosureNumber = ? AND DeviceId=? ", date, closureNumber, deviceId));

            unitOfWork.Delete(erpFiscalDaysHeadersToDelete);
            unitOfWork.CommitChanges();
        }

        private static List<FiscalSales> ReadCSVFiles(string file, CsvHelper.Configuration.CsvConfiguration config)
        {
            List<FiscalSales> fiscalSales = new List<FiscalSales>();
            using (var reader = new StreamReader(file))
            using (var csv = new CsvReader(reader, config))
            {
                // The first Read and ReadHeader consume the header line, so GetRecord maps columns
                // by name.
                csv.Read();
                csv.ReadHeader();

                while (csv.Read())
                {
                    FiscalSales fiscalSale = csv.GetRecord<FiscalSales>();
                    // A row with no closure date, or one dated more than two years back or in the
                    // future, aborts the whole file with an exception.
                    if (fiscalSale.FiscalClosureDate == null || fiscalSale.FiscalClosureDate.Value.Date < DateTime.Now.AddYears(-2) || fiscalSale.FiscalClosureDate.Value.Date > DateTime.Now)
                    {
                        throw new Exception("Invalid Fiscal closure date.");
                    }
                    // A VAT exemption code forces the rate to 0, whatever the file says.
                    if (!string.IsNullOrEmpty(fiscalSale.VatExceptionCode))
                    {
                        fiscalSale.VatRate = 0;
                        LogHelper.LogInfo("Vat Rate has been set to 0 with no Exemption Code, it may generate differences on closing");
                    }
                    // A missing gross amount reads as 0.
                    if (fiscalSale.NetSalesVatIncluded != 0 && fiscalSale.VatRate != null)
                    {
                        if (!string.IsNullOrEmpty(fiscalSale.SalesVatExcluded.ToString()) || !string.IsNullOrEmpty(fiscalSale.ReturnsVatExcluded.ToString()) || !string.IsNullOrEmpty(fiscalSale.VoidsVatExcluded.ToString()))
                        {
                            decimal netSalesVatExcluded = fiscalSale.SalesVatExcluded - fiscalSale.ReturnsVatExcluded - fiscalSale.VoidsVatExcluded;
                            decimal vatValueFromNetSalesVatExcluded = netSalesVatExcluded * (decimal)(fiscalSale.VatRate / 100);
                        }
                    }
                    else
                    {
                        // Gross is computed from net and the VAT rate, for example 100 net at 22%
                        // becomes 122. When the VAT rate is null, gross equals net.
                        fiscalSale.NetSalesVatIncluded = (fiscalSale.SalesVatExcluded - fiscalSale.ReturnsVatExcluded - fiscalSale.VoidsVatExcluded) * (100 + (fiscalSale.VatRate ?? 0)) / 100;
                    }
                    fiscalSales.Add(fiscalSale);
                }
            }
            return fiscalSales;
        }

        /// <summary>
        /// One CSV row as read by CsvHelper. Properties map to header names, and an empty amount
        /// field reads as 0 through Default(0).
        /// </summary>
        public class FiscalSales
        {
            public string SerialNumber { get; set; }
            public string StoreCode { get; set; }
            /// <summary>
            /// Closure dates must be written day first, as dd/MM/yyyy.
            /// </summary>
            [Format("dd/MM/yyyy")]
            public DateTime? FiscalClosureDate { get; set; }
            /// <summary>
            /// A percentage, such as 22 for 22%.
            /// </summary>
            public decimal? VatRate { get; set; }
            public string VatExceptionCode { get; set; }
            [Default(0)]
            [Name("SalesVatExcluded")]
            public decimal SalesVatExcluded { get; set; }
            [Default(0)]
            [Name("ReturnsVatExcluded")]
            public decimal ReturnsVatExcluded { get; set; }
            [Default(0)]
            [Name("VoidsVatExcluded")]
            public decimal VoidsVatExcluded { get; set; }
            [Default(0)]
            public decimal NetSalesVatIncluded { get; set; }
            public int? FiscalClosureNumber { get; set; }
        }

        /// <summary>
        /// Handles one device, day and closure number. If the Z report, VAT closure or RPT file for
        /// that day is missing, it schedules one FS_EX task to collect them. If all three are
        /// stored, it writes them to the CSV folder and uploads that folder over SFTP. It uses the
        /// unitOfWork field, which the caller must already have set.
        /// </summary>
        public void SendFiscalExpertFilesToSFTP(Devices device, DateTime day, int closureNumber)
        {
            TaskParametersFiscalExpert taskParameters = new TaskParametersFiscalExpert();
            taskParameters.ClosureNumber = closureNumber;
            taskParameters.Date = day;
            // Ongoing fiscal-expert tasks for the device started on this day are looked up.
            // Finding one that is unfinished is only logged.
            DeviceTasks taskIsOngoing = (new XPCollection<DeviceTasks>(unitOfWork,
                CriteriaOperator.Parse("DeviceId = ? AND TaskId.TaskTypeId.Code = ? AND TaskId.StartTime >= ? AND TaskId.StartTime < ?", device.DeviceId, "FS_EX", day.Date, day.Date.AddDays(1)))).FirstOrDefault();
            if (taskIsOngoing != null && taskIsOngoing.ResultCode != "OK")
            {
                LogHelper.LogInfo($"Fiscal Expert task already exists for device {device.DeviceId} on date {day.Date} and is not finished yet");
            }

            // The closure number is searched for inside the file name, padded to four digits, so
            // closure 7 is searched as 0007.
            DeviceFiles zrp = device.DeviceFilesCollection.Where(df => df.FileType == "ZRP" && df.CreateTime.Date == day.Date && df.FileName.Contains(closureNumber.ToString().PadLeft(4, '0'))).FirstOrDefault();
            if (zrp == null)
            {
                taskParameters.GetZReport = true;
            }

            DeviceFiles vat = device.DeviceFilesCollection.Where(df => df.FileType == "VAT" && df.CreateTime.Date == day.Date && df.FileName.Contains(closureNumber.ToString().PadLeft(4, '0'))).FirstOrDefault();
            if (vat == null)
            {
                taskParameters.GetClosure = true;
            }

            // The RPT file is matched by day only.
            DeviceFiles rpt = device.DeviceFilesCollection.Where(df => df.FileType == "RPT" && df.CreateTime.Date == day.Date).FirstOrDefault();
            if (rpt == null)
            {
                taskParameters.GetDGFE = true;
            }

            // Each flag marks a file still to be fetched, and a single task covers all of them.
            if (taskParameters.GetZReport || taskParameters.GetClosure || taskParameters.GetDGFE)
            {
                DataLayer.DevMon.Tasks newTask = new DataLayer.DevMon.Tasks(unitOfWork);
                TaskTypes ts = unitOfWork.FindObject<TaskTypes>(CriteriaOperator.TryParse("Code = 'FS_EX'"));
                newTask.TaskTypeId = ts;
                newTask.CreateTime = DateTime.Now;
                newTask.StartTime = DateTime.Now;
                // The task window spans the whole day, from hour 0 to hour 24.
                newTask.BeginHour = 0;
                newTask.EndHour = 24;
                // Parameters are stored as the XML serialization of TaskParametersFiscalExpert.
                newTask.TaskParameters = SMART.Models.XmlManager<TaskParametersFiscalExpert>.SerializeAsString(taskParameters);
                DeviceTasks deviceTasks = new DeviceTasks(unitOfWork);
                deviceTasks.DeviceId = device;
                deviceTasks.TaskId = newTask;

                // Commits the task and its DeviceTasks link together.
                unitOfWork.CommitChanges();
            }
            else
            {
                // The files are written to the CSVFilePath folder and then uploaded in one batch;
                // without an SFTP URL nothing is written.
                SFTPSettings sFTPSettings = receiptCSV.InitializeSFTPSettings(unitOfWork, unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'CSVFilePath'")));
                if (sFTPSettings == null)
                    return;

                System.IO.File.WriteAllText(Path.Combine(sFTPSettings.CSVPath, zrp.FileName + ".txt"), zrp.FileContent);
                System.IO.File.WriteAllText(Path.Combine(sFTPSettings.CSVPath, vat.FileName + ".xml"), vat.FileContent);
                System.IO.File.WriteAllText(Path.Combine(sFTPSettings.CSVPath, rpt.FileName + ".txt"), rpt.FileContent);
                // Uploads everything in the folder, including any receipt CSVs already there.
                SendCSVFiles(sFTPSettings);
            }
        }
        /// <summary>
        /// Moves a processed CSV into the done subfolder of inputDir, creating the folder first.
        /// File.Move throws if a file with the same name is already there.
        /// </summary>
        private void MoveCSVFileInDone(string filePath, string inputDir)
        {
            var destinationFile = Path.Combine(inputDir, "done", Path.GetFileName(filePath));

            //If Done folder doesn't exist create it
            if (!Directory.Exists(Path.GetDirectoryName(destinationFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));

            }

            File.Move(filePath, destinationFile);

        }
    }
}
