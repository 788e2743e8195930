/*
 * Gathers fiscal receipt data for companies from external services and stores it through the XPO
 * data layer. Thin async wrappers call the static SDICoopApiClient, log the outcome and turn
 * exceptions into false; one of them saves a downloaded zip and passes its JSON device files to
 * the shared UploadManager. DownloadCorrispettiviFromMassiveAPI first writes SDIMassiveRequests
 * rows for each self-signing company's unrequested period. It then moves every pending row from
 * USGN (unsigned) through SGND (signed) to download, or to ST00 when the row is rejected. Other
 * paths run company batches on threads, read service settings from the application configuration,
 * and import device files from a configured folder, all through units of work from XpoHelper,
 * whose connection string the constructor sets.
 */
using Newtonsoft.Json;
using TalbeNo.SDIMassiveClient.Configuration;
using TalbeNo.SDIMassiveClient.Models;
using TalbeNo.SDIMassiveClient.Services;
using SMART.AlertsService;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using SMART.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Globalization;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.Diagnostics.PerformanceData;
using DevExpress.Xpo.DB.Exceptions;
using System.Threading.Tasks;

namespace SMART.Alerts.Service
{
    public class DownloadManager
    {
        IssueManager issueManager = new IssueManager();
        /// <summary>
        /// Shared by ExtractAndAddFilesToDB and UploadFilesToDatabase, which hand it each
        /// deserialized DeviceFile together with its device and the unit of work to save into.
        /// </summary>
        SMART.Models.UploadManager uploadFilesManager = new SMART.Models.UploadManager();

        public DownloadManager()
        {
            // XpoHelper keeps this connection string statically, so constructing a DownloadManager
            // configures the database for every unit of work opened below; a missing
            // DefaultConnection entry fails here with a null reference.
            XpoHelper.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
            String iGateWorkingFolder = ConfigurationManager.AppSettings["DeviceFileServerPath"];
        }

        #region SDI Massive Services API Integration

        /// <summary>
        /// Initialize SDI Coop API client with custom base URL
        /// </summary>
        /// <param name="baseApiUrl">Base URL of SDI Coop API (e.g., "http://localhost:5000")</param>
        public static void InitializeSDICoopApiClient(string baseApiUrl)
        {
            // The base URL is set on a static client, so it applies to every later
            // SDICoopApiClient call in the process, including those made by the async methods
            // below. Errors are logged and not rethrown, so the caller cannot tell from this
            // method whether the URL took effect.
            try
            {
                TalbeNo.SDIMassiveClient.Services.SDICoopApiClient.SetBaseApiUrl(baseApiUrl);
                LogHelper.LogInfo($"SDI Coop API client initialized with URL: {baseApiUrl}");
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error initializing SDI Coop API client", ex);
            }
        }

        /// <summary>
        /// Request SDI Coop data via external API
        /// </summary>
        /// <param name="fromDate">Start date for data request</param>
        /// <param name="toDate">End date for data request</param>
        /// <returns>True if request was successful</returns>
        public async Task<bool> RequestSDICoopDataViaApiAsync(DateTime fromDate, DateTime toDate)
        {
            try
            {
                LogHelper.LogInfo($"Requesting SDI Coop data via API from {fromDate:yyyy-MM-dd} to {toDate:yyyy-MM-dd}");
                
                // The client's own result is returned; an exception is logged and also reported as
                // false, so false does not distinguish a refused request from a failure to reach
                // the service.
                bool success = await TalbeNo.SDIMassiveClient.Services.SDICoopApiClient.RequestSDICoopDataAsync(fromDate, toDate);
                
                if (success)
                {
                    LogHelper.LogInfo("SDI Coop data request completed successfully");
                }
                else
                {
                    LogHelper.LogError("SDI Coop data request failed", null);
                }
                
                return success;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error requesting SDI Coop data via API", ex);
                return false;
            }
        }

        /// <summary>
        /// Process pending SDI request via external API
        /// </summary>
        /// <param name="requestId">Request ID to process</param>
        /// <returns>True if request was successfully processed</returns>
        public async Task<bool> ProcessPendingRequestViaApiAsync(string requestId)
        {
            try
            {
                LogHelper.LogInfo($"Processing pending request {requestId} via API");
                
                byte[] fileContent = await TalbeNo.SDIMassiveClient.Services.SDICoopApiClient.ProcessPendingRequestAsync(requestId);
                // A null or empty byte array counts as a failed download and returns false without
                // creating any folder or file.
                if (fileContent != null && fileContent.Length > 0)
                {
                    LogHelper.LogInfo($"Downloaded file for request {requestId} ({fileContent.Length} bytes)");
                    
                    // Save the downloaded file
                    DateTime timestamp = DateTime.Now;
                    // Archives are grouped per day under the application's base directory, in the
                    // SDIMassiveDownloads folder that LoadSDIMassiveConfig also uses as its
                    // default output directory.
                    string outputPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDIMassiveDownloads", timestamp.ToString("yyyy-MM-dd"));
                    if (!Directory.Exists(outputPath))
                        Directory.CreateDirectory(outputPath);
                    
                    // The request id plus a timestamp to the second names the archive, so repeated
                    // downloads of one request are kept as separate files.
                    string fileName = $"receipts_{requestId}_{timestamp:yyyyMMdd_HHmmss}.zip";
                    string filePath = Path.Combine(outputPath, fileName);
                    File.WriteAllBytes(filePath, fileContent);
                    
                    LogHelper.LogInfo($"Saved receipt file from API to {filePath}");
                    
                    // Extract and process files
                    ExtractAndAddFilesToDB(filePath);
                    
                    return true;
                }
                else
                {
                    LogHelper.LogError($"Failed to download file for request {requestId}", null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error processing pending request {requestId} via API", ex);
                return false;
            }
        }

        /// <summary>
        /// Test SDI Coop API connectivity
        /// </summary>
        /// <returns>True if API is accessible and responding</returns>
        public async Task<bool> TestSDICoopApiConnectivityAsync()
        {
            try
            {
                LogHelper.LogInfo("Testing SDI Coop API connectivity");
                
                bool isConnected = await TalbeNo.SDIMassiveClient.Services.SDICoopApiClient.TestConnectivityAsync();
                
                if (isConnected)
                {
                    LogHelper.LogInfo("SDI Coop API connectivity test passed");
                }
                else
                {
                    LogHelper.LogError("SDI Coop API connectivity test failed", null);
                }
                
                return isConnected;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error testing SDI Coop API connectivity", ex);
                return false;
            }
        }

        #endregion

        #region Fiscal Authority API

        public void DownloadFromFiscalAuthority()
        {
            using (var uow = XpoHelper.GetNewUnitOfWork())
            {

                var companies = new XPCollection<Companies>(uow);
                foreach (var company in companies)
                {
                    // A null or empty AECertPassphrase skips the company before any
                    // FiscalAuthority object is created.
                    if (string.IsNullOrEmpty(company.AECertPassphrase))
                    {
                        continue;
                    }

                    // One company's failure is logged with its name and does not stop the loop
                    // over the rest.
                    try
                    {
                        // FiscalAuthority receives the loop's unit of work, so it works in the
                        // same session as the company collection; this method itself calls no
                        // CommitChanges.
                        FiscalAuthority fiscalAuthority = new FiscalAuthority(uow, company);
                        fiscalAuthority.DownloadDeviceDayVats();
                    }
                    
                    catch (Exception ex)
                    {
                        LogHelper.LogError($"Error downloading from Fiscal Authority for company {company.Name}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a persistent SDIMassiveRequests object inside the given unit of work and keeps
        /// no reference to it; nothing is written until the caller commits that unit of work, which
        /// DownloadCorrispettiviFromMassiveAPI does once per company after its request loop.
        /// </summary>
        void CreateNewSDIPendingRequest(UnitOfWork unitOfWork, string fileName, byte[] fileContent, string statusCode, string statusMessage, DateTime dateFrom, DateTime dateTo)
        {
            SMART.DataLayer.DevMon.SDIMassiveRequests request = new SMART.DataLayer.DevMon.SDIMassiveRequests(unitOfWork)
            {
                RequestFile = fileContent,
                FileName = fileName,
                StatusCode = statusCode,
                StatusMessage = statusMessage,
                LatestMessageTime = DateTime.Now,
                DateFrom = dateFrom,
                DateTo = dateTo,
            };

        }

        /// <summary>
        /// With singleCompany set, only that company gets new request rows, but the processing
        /// phase further down still handles every pending row in the database.
        /// </summary>
        public void DownloadCorrispettiviFromMassiveAPI(Companies singleCompany = null)
        {
            using (var unitOfWork = XpoHelper.GetNewUnitOfWork())
            {
                LogHelper.LogDebug("Starting Massive Download");


                // One downloader serves both phases: it builds request XML in the company loop and
                // later signs, downloads and processes the pending rows.
                SDIMassiveConfig config = LoadSDIMassiveConfig();
                var downloader = new TalbeNo.SDIMassiveClient.Services.SDIMassiveDownloader(config);
                XPCollection<Companies> companies;
                if (singleCompany != null)
                {
                    // Download for a single company
                    companies = new XPCollection<Companies>(unitOfWork, CriteriaOperator.Parse("CompanyId = ?", singleCompany.CompanyId));
                }
                else
                    companies = new XPCollection<Companies>(unitOfWork);

                foreach (var company in companies)
                {

                    LogHelper.LogDebug($"Starting Massive Download for company {company.Name}");

                    // Only companies with AEMassiveDownloadType 1 get new request rows; for the
                    // others the loop only logs.
                    if (company.AEMassiveDownloadType.HasValue && company.AEMassiveDownloadType.Value == 1) {

                        LogHelper.LogDebug($"Company {company.Name} is self-signing, starting request creations");


                        DateTime startDateRequest = new DateTime(2019, 1, 1);


                        // The next request starts where the previous run stopped; without a stored
                        // time the fixed default start is used, so a company's first run may cover
                        // a long span in three-month pieces.
                        if (company.LastMassiveDownloadTime.HasValue)
                            startDateRequest = company.LastMassiveDownloadTime.Value;
                        else
                            startDateRequest = new DateTime(2019, 1, 1);


                        var now = DateTime.Now;

                        // Nothing is requested when the start already falls on today's date.
                        // Otherwise each pass measures start to now: a span of up to one day, or
                        // under 90 days, yields one final request ending now, while a longer span
                        // yields a three-month request and moves start forward. Example: a start
                        // about 200 days back gives two three-month requests, start moving to
                        // about 108 and then about 16 days back, then a last request from there to
                        // now.
                        if (startDateRequest.Date < now.Date)
                        {
                            do {
                                TimeSpan chunk = now - startDateRequest;

                                string requestSetName;
                                string requestXml;
                                byte[] fileContent;

                                if (chunk <= TimeSpan.FromDays(1))
                                {

                                    // A span of one day or less is widened to begin seven days
                                    // before the start, so the request overlaps the previous
                                    // period by a week; the file name carries the same widened
                                    // dates.
                                    requestSetName = $"{company.VatCode}_{startDateRequest.AddDays(-7):yyyyMMdd}_{now:yyyyMMdd}.xml";
                                    requestXml = downloader.CreateFileRichiestaXML(new List<string>() { company.VatCode.ToString() }, startDateRequest.AddDays(-7), now, "CORR", requestSetName);
                                    fileContent = Encoding.UTF8.GetBytes(requestXml);
                                    CreateNewSDIPendingRequest(unitOfWork, requestSetName, fileContent, "USGN", "Request created, waiting for file upload", startDateRequest.AddDays(-7), now);


                                    LogHelper.LogDebug($"Created pending request for company {company.Name} with date range {startDateRequest.AddDays(-7):yyyy-MM-dd} to {now:yyyy-MM-dd}");

                                    company.LastMassiveDownloadTime = now;
                                    break;

                                }
                                else if (chunk < TimeSpan.FromDays(90))
                                {

                                    // Under 90 days the whole remaining span fits one request,
                                    // from the stored start to now, and the loop ends.
                                    requestSetName = $"{company.VatCode}_{startDateRequest:yyyyMMdd}_{now:yyyyMMdd}.xml";
                                    requestXml = downloader.CreateFileRichiestaXML(new List<string>() { company.VatCode.ToString() }, startDateRequest, now, "CORR", requestSetName);
                                    fileContent = Encoding.UTF8.GetBytes(requestXml);
                                    CreateNewSDIPendingRequest(unitOfWork, requestSetName, fileContent, "USGN", "Request created, waiting for file upload", startDateRequest, now);

                                    LogHelper.LogDebug($"Created pending request for company {company.Name} with date range {startDateRequest:yyyy-MM-dd} to {now:yyyy-MM-dd}");
                                    
                                    company.LastMassiveDownloadTime = now;
                                    break;

                                }
                                else
                                {
                                    // The third part of the file name is this chunk's end date,
                                    // which ValidateSignedFile later reads to decide whether the
                                    // row can be processed yet.
                                    requestSetName = $"{company.VatCode}_{startDateRequest:yyyyMMdd}_{startDateRequest.AddMonths(3):yyyyMMdd}.xml";
                                    requestXml = downloader.CreateFileRichiestaXML(new List<string>() { company.VatCode.ToString() }, startDateRequest, startDateRequest.AddMonths(3), "CORR", requestSetName);
                                    fileContent = Encoding.UTF8.GetBytes(requestXml);
                                    CreateNewSDIPendingRequest(unitOfWork, requestSetName, fileContent, "USGN", "Request created, waiting for file upload", startDateRequest, startDateRequest.AddMonths(3));

                                    // The next chunk begins the day after this one ends; the
                                    // company's stored time follows it, and the do-while repeats
                                    // while that start is still before now.
                                    startDateRequest = startDateRequest.AddMonths(3).AddDays(1);
                                    LogHelper.LogDebug($"Created pending request for company {company.Name} with date range {startDateRequest:yyyy-MM-dd} to {now:yyyy-MM-dd}");

                                    company.LastMassiveDownloadTime = startDateRequest;

                                }
                            }
                            while (startDateRequest < now);

                            // One commit per company saves its new request rows and its updated
                            // LastMassiveDownloadTime in the same call.
                            unitOfWork.CommitChanges();
                        }
                    }
                }

                // Selects every row still in progress, whichever company it belongs to: ST01 rows
                // go straight to processing, USGN and SGND rows are validated first. Rows already
                // set to ST00 are never selected.
                List<SDIMassiveRequests> requests = unitOfWork.Query<SDIMassiveRequests>().Where(x => x.StatusCode == "ST01" || x.StatusCode == "USGN" || x.StatusCode == "SGND").ToList();

                // Process the pending downloads
                foreach (var pendingRequest in requests)
                {
                    // ST01 rows skip file-name validation and signing; the downloader processes
                    // them and the unit of work is committed right after.
                    if (pendingRequest.StatusCode == "ST01")
                    {
                        LogHelper.LogInfo("Processing pending request " + pendingRequest.RequestId + " for companies: " + pendingRequest.Companies);
                            var downloadResult = downloader.ProcessMassiveDownloadRequest(pendingRequest, unitOfWork);

                        unitOfWork.CommitChanges();
                        continue;
                       
                    }
                    // Filename format is VATCODE_STARTDATE_ENDDATE.xml.p7m or VATCODE_STARTDATE_ENDDATE.xml
                    // If it is valid, an unsigned file gets signed and its status code changes to "SGND"

                    // Places to check if the file is valid:
                    // 1. The file name should match the format of VATCODE_STARTDATE_ENDDATE.xml.p7m or VATCODE_STARTDATE_ENDDATE.xml
                    // 2. The file is associated with an existing company with the same VAT code
                    // 3. The end date of this file is not in the future


                    if (ValidateSignedFile(pendingRequest, unitOfWork, out bool notDueYet))
                    {
                        // An already signed row goes to DownloadCorrispettiviFile and then
                        // ProcessMassiveDownloadRequest, with one commit after both.
                        if (pendingRequest.StatusCode == "SGND")
                        {
                            downloader.DownloadCorrispettiviFile(unitOfWork, pendingRequest);
                            
                            var downloadResult = downloader.ProcessMassiveDownloadRequest(pendingRequest, unitOfWork);

                            unitOfWork.CommitChanges();
                            continue;

                        }
                        else if (pendingRequest.StatusCode == "USGN")
                        {
                            // Signing replaces the stored XML with the signed bytes and adds .p7m
                            // to the name; ValidateSignedFile strips .xml.p7m before .xml, so the
                            // renamed file still parses on later runs.
                            byte[] signedFile = downloader.SignFileAndReturnBytes(pendingRequest.RequestFile);

                            pendingRequest.RequestFile = signedFile;
                            pendingRequest.FileName = pendingRequest.FileName + ".p7m"; // Update the file name to indicate it is signed
                            pendingRequest.StatusCode = "SGND"; // State 2
                            // Committing before the download keeps the signed bytes and SGND
                            // status saved even if the download step throws, so a later run
                            // selects the row as SGND and does not sign it again.
                            unitOfWork.CommitChanges();

                            downloader.DownloadCorrispettiviFile(unitOfWork, pendingRequest);
                            var downloadResult = downloader.ProcessMassiveDownloadRequest(pendingRequest, unitOfWork);

                            unitOfWork.CommitChanges();
                            continue;

                        }
                        else
                        {
                            LogHelper.LogError($"Signed file {pendingRequest.FileName} for request {pendingRequest.RequestId} has an invalid format. Skipping.", null);
                            pendingRequest.StatusCode = "ST00";
                            pendingRequest.StatusMessage = "Invalid file format.";
                            
                            unitOfWork.CommitChanges();
                            continue;
                        }

                    }
                    else if (notDueYet)
                    {
                        // A request whose end date is still in the future keeps its status, so the
                        // query above selects it again on a later run.
                        LogHelper.LogInfo($"Signed file {pendingRequest.FileName} for request {pendingRequest.RequestId} is not valid yet. Skipping for now.");
                        continue;
                    }
                    else
                    {
                        // Any other request that fails validation is set to ST00. The query above
                        // does not select it again.
                        LogHelper.LogInfo($"Signed file {pendingRequest.FileName} for request {pendingRequest.RequestId} is not valid. Skipping.");
                        pendingRequest.StatusCode = "ST00"; // State 0
                        pendingRequest.StatusMessage = "File not valid for download.";

                        unitOfWork.CommitChanges();
                        continue;
                    }


                }

            }
        }

        /// <summary>
        /// Validates a signed SDI pending request before attempting to download the receipts.
        /// Checks the file name against the required format (VATCODE_STARTDATE_ENDDATE.xml or .xml.p7m),
        /// verifies that a company with the corresponding VAT code exists in the database, and ensures
        /// that the file's end date is not in the future.
        /// </summary>
        /// <param name="pendingRequest">The pending request to validate.</param>
        /// <param name="unitOfWork">Unit of work used to look up the associated company.</param>
        /// <param name="notDueYet">Set when the file is valid except that its end date is still in the future.</param>
        /// <returns>True if the file is ready to be downloaded; false otherwise.</returns>
        bool ValidateSignedFile(SMART.DataLayer.DevMon.SDIMassiveRequests pendingRequest, UnitOfWork unitOfWork, out bool notDueYet)
        {
            // Cleared first so that every false return except the future end date tells the caller
            // to mark the row ST00.
            notDueYet = false;
            string fileName = pendingRequest.FileName;
            // Underscores split the name into VAT code, start date and end date; for
            // VAT_START_END.xml.p7m the third part is END.xml.p7m. Parts beyond the third are
            // ignored.
            string[] parts = fileName.Split('_');
            if (parts.Count() < 3)
            {
                LogHelper.LogError($"Signed file {fileName} does not have a correct name");
                return false;
            }

            var endDateStr = parts[2];
            // The longer suffix is removed first: removing .xml first would turn END.xml.p7m into
            // END.p7m and the parse would fail. ParseExact throws on anything that is not exactly
            // yyyyMMdd, and nothing here or in the calling loop catches it.
            DateTime endDate = DateTime.ParseExact(endDateStr.Replace(".xml.p7m", "").Replace(".xml", ""), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            // Check if a company exists for Partita Iva = vatCode
            var vatCode = parts[0];
            // The company is found by the VAT code taken from the file name, not through any link
            // stored on the request row.
            var company = unitOfWork.FindObject<Companies>(CriteriaOperator.Parse($"VatCode = ?", vatCode));
            if (company == null)
            {
                LogHelper.LogError($"Signed file {fileName} is associated with VAT code {vatCode} which does not exist in the database. Skipping upload.", null);
                return false;
            }
            // The company check runs first, so a row with an unknown VAT code is rejected as
            // invalid even when its end date lies in the future. An end date equal to today counts
            // as due.
            if (endDate > DateTime.Now.Date)
            {
                notDueYet = true;
                return false;
            }
            return true;

            
        }

        #endregion

        #region SDI Massive Services

        /// <summary>
        /// Downloads invoices from SDI Massive Services (official Italian government invoice service)
        /// </summary>
        /// <param name="companies">List of companies to download invoices for (null = all)</param>
        public void DownloadFromSDIMassiveServices(List<Companies> companies = null)
        {
            using (var unitOfWork = XpoHelper.GetNewUnitOfWork())
            {
                // Get companies to process
                if (companies == null)
                    companies = new XPCollection<Companies>(unitOfWork).ToList();

                // This check counts companies before the VAT filter below, so a list with no
                // 11-character VAT codes passes it and produces zero batches and no threads.
                if (companies.Count == 0)
                {
                    LogHelper.LogInfo("No companies found for SDI Massive Services download");
                    return;
                }

                // Group companies into batches of 30 (SDI Massive Services limit)
                List<List<Companies>> batches = companies
                    .Where(x => x.VatCode?.Length == 11)
                    .Select((company, index) => new { company, index })
                    .GroupBy(x => x.index / 30)
                    .Select(g => g.Select(x => x.company).ToList())
                    .ToList();

                // Load SDI Massive configuration
                SDIMassiveConfig config = LoadSDIMassiveConfig();
                if (config == null)
                {
                    LogHelper.LogError("SDI Massive Services configuration not available", null);
                    return;
                }

                // Only companies whose VatCode has exactly 11 characters were batched, and indices
                // are taken after that filter, so 65 qualifying companies make batches of 30, 30
                // and 5. The logged company count still includes the filtered-out ones.
                LogHelper.LogInfo($"Starting SDI Massive Services download for {companies.Count} companies in {batches.Count} batches");

                // Create threads for parallel processing
                var threadList = new System.Collections.Generic.List<Thread>();

                for (int batchIndex = 0; batchIndex < batches.Count; batchIndex++)
                {
                    // batch and batchNum are declared inside the loop so each thread's lambda
                    // captures its own copies; the for variable batchIndex is a single variable
                    // shared by all iterations.
                    var batch = batches[batchIndex];
                    var batchNum = batchIndex + 1;

                    Thread downloadThread = new Thread(() =>
                    {
                        try
                        {
                            LogHelper.LogInfo($"Batch {batchNum}/{batches.Count}: Starting download for {batch.Count} companies");
                            var vatCodes = batch.Select(c => c.VatCode).ToList();

                            var task = DownloadInvoicesForCompanyAsync(vatCodes, config);
                            // Wait blocks this thread until the task finishes and wraps any
                            // failure in an AggregateException, which the catch below logs for
                            // this batch alone.
                            task.Wait();

                            LogHelper.LogInfo($"Batch {batchNum}/{batches.Count}: SDI Massive Services download completed");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogError($"Batch {batchNum}: Error downloading from SDI Massive Services", ex);
                        }
                    })
                    {
                        Name = $"SDIMassiveDownload-Batch-{batchNum}",
                        IsBackground = false
                    };

                    threadList.Add(downloadThread);
                    downloadThread.Start();
                }

                // Wait for all threads to complete
                LogHelper.LogInfo($"Waiting for all {threadList.Count} batch threads to complete...");
                foreach (var thread in threadList)
                {
                    // Joining every thread before leaving the using block keeps the unit of work,
                    // and the companies it loaded, alive while batches still read their VAT codes.
                    thread.Join();
                }

                LogHelper.LogInfo("All SDI Massive Services download batches completed");
            }
        }

        /// <summary>
        /// Determines the download date range for the given VAT codes via SDI Massive Services
        /// </summary>
        private async Task DownloadInvoicesForCompanyAsync(List<string> companyVatCodes, SDIMassiveConfig config)
        {
            // The body contains no await, so it runs synchronously and returns an already finished
            // task; an exception is logged here, rethrown and carried by that task to the caller's
            // Wait or await.
            try
            {
                using (var unitOfWork = XpoHelper.GetNewUnitOfWork())
                {
                    var downloader = new TalbeNo.SDIMassiveClient.Services.SDIMassiveDownloader(config);

                    companyVatCodes = companyVatCodes.ToList();
                    // Calculate date range based on the latest local AE data or the closure download start date setting
                    var lastAEDDH = unitOfWork.Query<AEDeviceDayHeaders>().OrderByDescending(h => h.CreateTime).FirstOrDefault();
                    var closureDateSetting = unitOfWork.FindObject<SMART.DataLayer.DevMon.Settings>(CriteriaOperator.Parse("SettingName = 'ClosureDownloadStartDate'"));
                    DateTime startDate;
                    if (lastAEDDH != null)
                    { 
                        // The start goes back seven days from the newest header's date but never
                        // earlier than three months ago. Example: a header created 10 days ago
                        // gives midnight 17 days ago; one created 100 days ago gives now minus
                        // three months, keeping the current time of day.
                        if (lastAEDDH.CreateTime.Date.AddDays(-7) < DateTime.Now.AddMonths(-3))                   
                            startDate = DateTime.Now.AddMonths(-3);
                        else
                            startDate = lastAEDDH.CreateTime.Date.AddDays(-7);

                    }
                    else if (closureDateSetting?.SettingValue != null)
                    {
                        // DateTime.Parse uses the current culture; a value it cannot read throws
                        // into the catch below, which logs and rethrows. The same three-month
                        // floor applies here.
                        if (DateTime.Parse(closureDateSetting.SettingValue) < DateTime.Now.AddMonths(-3))
                            startDate = DateTime.Now.AddMonths(-3);
                        else
                            startDate = DateTime.Parse(closureDateSetting.SettingValue);
                    }
                    else
                        startDate = DateTime.Now.AddDays(-7); // Last 7 days
                    DateTime endDate = DateTime.Now.Date;

                    LogHelper.LogInfo($"Preparing grouped downloads for VATs from {startDate:yyyy-MM-dd} to {endDate:yyyy-MM-dd}");

                    
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Exception during SDI Massive Services download for", ex);
                throw;
            }
        }

        /// <summary>
        /// Loads SDI Massive Services configuration from application settings
        /// </summary>
        public SDIMassiveConfig LoadSDIMassiveConfig()
        {
            try
            {
                
                // Without an ActiveEnvironment entry the Mock environment is used; the name
                // becomes a key prefix, so Mock reads SDIMassive:Mock:ServiceUrl,
                // SDIMassive:Mock:CertificatePath and so on.
                string activeEnvironment = System.Configuration.ConfigurationManager.AppSettings["SDIMassive:ActiveEnvironment"] ?? "Mock";

                // Read environment-specific settings
                string envPrefix = $"SDIMassive:{activeEnvironment}:";
                string serviceUrl = System.Configuration.ConfigurationManager.AppSettings[$"{envPrefix}ServiceUrl"];
                string certPath = System.Configuration.ConfigurationManager.AppSettings[$"{envPrefix}CertificatePath"];
                string outputDir = System.Configuration.ConfigurationManager.AppSettings[$"{envPrefix}OutputDirectory"];


                // Read useTestService from the environment-specific settings
                bool useTestService = false;
                // A missing or unreadable UseTestService entry leaves the flag false.
                if (bool.TryParse(System.Configuration.ConfigurationManager.AppSettings[$"{envPrefix}UseTestService"], out bool globalTestService))
                    useTestService = globalTestService;

                // Read service timing settings with defaults
                int pollingIntervalSeconds = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["SDIMassive:Services:PollingIntervalSeconds"], out int polling) ? polling : 30;
                // Like the polling interval, these timing entries are shared by all environments
                // and fall back when missing or not an integer: polling 30 s, maximum wait 3600 s,
                // timeout 5 minutes, 3 retries, 5 s between retries.
                int maxWaitSeconds = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["SDIMassive:Services:MaxWaitSeconds"], out int maxWait) ? maxWait : 3600;
                int timeoutMinutes = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["SDIMassive:Services:TimeoutMinutes"], out int timeout) ? timeout : 5;
                int retryCount = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["SDIMassive:Services:RetryCount"], out int retry) ? retry : 3;
                int retryDelaySeconds = int.TryParse(System.Configuration.ConfigurationManager.AppSettings["SDIMassive:Services:RetryDelaySeconds"], out int retryDelay) ? retryDelay : 5;

                string certificatePassword = System.Configuration.ConfigurationManager.AppSettings[$"{envPrefix}CertificatePassword"];

                var config = new SDIMassiveConfig
                {
                    ServiceUrl = serviceUrl,
                    CertificatePath = certPath,
                    CertificatePassword = certificatePassword,
                    OutputDirectory = outputDir ?? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SDIMassiveDownloads"),
                    UseTestService = useTestService,
                    PollingIntervalSeconds = pollingIntervalSeconds,
                    MaxWaitSeconds = maxWaitSeconds,
                    TimeoutMinutes = timeoutMinutes,
                    RetryCount = retryCount,
                    RetryDelaySeconds = retryDelaySeconds
                };

                // Anything ValidateConfiguration throws is, like any other error here, logged and
                // turned into null; DownloadFromSDIMassiveServices and DownloadInvoicesAsync check
                // for null before going on.
                config.ValidateConfiguration();
                return config;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error loading SDI Massive Services configuration", ex);
                return null;
            }
        }

        #endregion



        void ExtractAndAddFilesToDB(String filePath)
        {
            String destinationPath = Path.GetDirectoryName(filePath) + "\\Extracted\\";
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }
            using (ZipArchive archive = System.IO.Compression.ZipFile.Open(filePath, ZipArchiveMode.Read))
            {
                // GetDirectoryName drops the trailing separator, so the archive is extracted into
                // the Extracted folder itself. ExtractToDirectory without an overwrite flag throws
                // if a file of the same name already exists; deleting each file after upload
                // leaves the folder empty for the next archive.
                archive.ExtractToDirectory(Path.GetDirectoryName(destinationPath));
                // GetFiles lists every file in the folder, including any left from an earlier
                // archive, not only this archive's entries.
                foreach (String extractedFile in Directory.GetFiles(destinationPath))
                {
                    String json = File.ReadAllText(extractedFile);
                    DeviceFile fileFormatted = JsonConvert.DeserializeObject<DeviceFile>(json);
                    // Each file gets its own unit of work and commit, so files uploaded before a
                    // failure stay saved, while the failing file and any later ones remain in the
                    // folder.
                    using (UnitOfWork uow = XpoHelper.GetNewUnitOfWork())
                    {
                        // The DeviceFile's Device value is converted to an int and used as the
                        // Devices primary key.
                        Devices device = uow.GetObjectByKey<Devices>(Convert.ToInt32(fileFormatted.Device));
                        uploadFilesManager.UploadFile(fileFormatted, device, device.SerialNumber, uow);
                        uow.CommitChanges();
                    }
                    File.Delete(extractedFile);

                }
            }
        }
        public bool UploadFilesToDatabase()
        {
  
            UnitOfWork unitOfWork = XpoHelper.GetNewUnitOfWork();
            SMART.DataLayer.DevMon.Settings setting = unitOfWork.FindObject<SMART.DataLayer.DevMon.Settings>(CriteriaOperator.Parse("SettingName = 'SavingDeviceFilesToLocalFolder'"));
            // A missing SavingDeviceFilesToLocalFolder setting, or a value that bool.TryParse does
            // not read as true, returns false without touching the folder.
            if (setting == null)
            {
                LogHelper.LogDebug("The SavingDeviceFilesToLocalFolder setting is not defined ");
                return false;
            }

            bool uploadDeviceFiles;
            bool.TryParse(setting.SettingValue, out uploadDeviceFiles);

            if (uploadDeviceFiles)
            {
  
                SMART.DataLayer.DevMon.Settings deviceFilesServerPathSetting = unitOfWork.FindObject<SMART.DataLayer.DevMon.Settings>(CriteriaOperator.Parse("SettingName = 'DeviceFileServerPath'"));
                
                // The folder comes from the DeviceFileServerPath database setting. GetFiles lists
                // only its top level, so files already moved into the Done subfolder are not read
                // again.
                String[] dirFiles = Directory.GetFiles(deviceFilesServerPathSetting.SettingValue);
                if (dirFiles.Length == 0)
                {
                    LogHelper.LogInfo("No device files found in the specified path: " + deviceFilesServerPathSetting.SettingValue);
                    // An empty folder still counts as success and returns true.
                    return true;
                }
                String doneDirectoryFiles = deviceFilesServerPathSetting.SettingValue + "\\Done\\";
                if (!Directory.Exists(doneDirectoryFiles)) Directory.CreateDirectory(doneDirectoryFiles);
                foreach (String filePath in dirFiles)
                {
                    String json = File.ReadAllText(filePath);
                    DeviceFile fileFormatted = JsonConvert.DeserializeObject<DeviceFile>(json);
                    // The device is looked up by the integer key in the file's Device field, the
                    // same way ExtractAndAddFilesToDB does it.
                    Devices device = unitOfWork.GetObjectByKey<Devices>(Convert.ToInt32(fileFormatted.Device));
                    uploadFilesManager.UploadFile(fileFormatted, device, device.SerialNumber, unitOfWork);
                    // Each file's data is committed before the file is moved to Done, so an
                    // exception on a later file leaves no moved file without saved data.
                    unitOfWork.CommitChanges();
                    Utils.MoveFileToDoneFolder(filePath, doneDirectoryFiles);

                }
                unitOfWork.CommitChanges();
                return true;
            }
            return false;
        }

        public async Task DownloadInvoicesAsync(List<SMART.DataLayer.DevMon.Companies> companies, DateTime from, DateTime to, UnitOfWork uow, String type)
        {
            try
            {
                // A null or empty list does nothing; otherwise the configuration is loaded and all
                // the companies' VAT codes go to DownloadInvoicesForCompanyAsync as one group,
                // without the 30-company batching.
                if (companies!= null && companies.Count > 0)
                {
                    SDIMassiveConfig config = LoadSDIMassiveConfig();
                    if (config == null)
                    {
                        LogHelper.LogError("SDI Massive Services configuration not available", null);
                        return;
                    }
                    var vatCodes = companies.Select(c => c.VatCode).ToList();
                    await DownloadInvoicesForCompanyAsync(vatCodes, config);
                }
            }
            catch (Exception ex)
            {
                // Errors, including those rethrown by DownloadInvoicesForCompanyAsync, are logged
                // and swallowed here, so the returned task completes without faulting.
                LogHelper.LogError($"Error in public DownloadInvoicesAsync wrapper", ex);
            }
        }
    }
}
