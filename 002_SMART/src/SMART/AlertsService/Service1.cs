/*
 * Runs as a Windows service that drives alert, report and download work from five System.Timers
 * timers created in OnStart: a one-shot start-up pass after two seconds, a main cycle every
 * RequestInterval seconds, two download cycles every AEDownloadInterval hours, and a database
 * upload every 30 minutes. Each tick calls small wrappers that build a fresh Alerter, IssueManager
 * or DownloadManager for each call. Most wrappers catch and log their own exceptions, so one
 * failing step does not stop the later steps of the same tick. Recurring handlers other than
 * downloadTimer_Tick stop their timer while they run and restart it in finally, and OnStop
 * disposes all five timers.
 */
using System;
using System.Collections.Generic;
using System.Security.Authentication;
using System.ServiceProcess;
using System.Timers;
using SMART.Alerts;
using SMART.Alerts.Service;

namespace SMART.AlertsService
{
    public class Service1 : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Seconds between main-cycle ticks; OnStart multiplies it by 1000 for the timer.
        /// </summary>
        int requestInterval;
        /// <summary>
        /// Milliseconds between download ticks, shared by downloadTimer and sdiCoopTimer.
        /// </summary>
        int AEDownloadInterval;

        private Timer timer = null;
        private Timer downloadTimer = null;
        private Timer startTimer = null;
        private Timer uploadToDBTimer = null;
        private Timer sdiCoopTimer = null;
        /// <summary>
        /// MinValue makes the first day's cleanup window always qualify, because no real date
        /// equals it.
        /// </summary>
        private DateTime lastCleanupTime = DateTime.MinValue;
        private System.ComponentModel.IContainer components = null;
        
        public Service1()
        {
            InitializeComponent();

            // A missing setting reaches Convert.ToInt32 as null and becomes 0, and a Timer rejects
            // an Interval of 0, so both settings must be present and positive before OnStart runs.
            requestInterval = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["RequestInterval"]);
            // The setting is in hours: 6 gives 6 * 3600 * 1000 = 21,600,000 ms. The product fits
            // in an int only up to 596 hours.
            AEDownloadInterval = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["AEDownloadInterval"])*3600*1000;
        }

        protected override void OnStart(string[] args)
        {
            LogHelper.LogInfo("Service Started");

            startTimer = new Timer();
            startTimer.Elapsed += new ElapsedEventHandler(startTimer_Tick);
            startTimer.Interval = 2000;
            startTimer.Enabled = true;
            // With AutoReset false the start-up pass fires only once, two seconds after OnStart.
            startTimer.AutoReset = false;

            timer = new Timer();
            timer.Elapsed += new ElapsedEventHandler(timer_Tick);
            timer.Interval = requestInterval*1000;
            timer.Enabled = true;

            downloadTimer = new Timer();
            downloadTimer.Elapsed += new ElapsedEventHandler(downloadTimer_Tick);
            downloadTimer.Interval = AEDownloadInterval;
            downloadTimer.Enabled = true;

            uploadToDBTimer = new Timer();
            uploadToDBTimer.Elapsed += new ElapsedEventHandler(uploadToDBTimer_Tick);
            uploadToDBTimer.Interval = 30 * 60 * 1000;     // ogni 30 minuti
            uploadToDBTimer.Enabled = true;

            // This timer runs on the same period as downloadTimer but fires on its own thread,
            // independently of it.
            sdiCoopTimer = new Timer();
            sdiCoopTimer.Elapsed += new ElapsedEventHandler(sdiCoopTimer_Tick);
            sdiCoopTimer.Interval = AEDownloadInterval;
            sdiCoopTimer.Enabled = true;

        }

        /// <summary>
        /// Stop and restart in finally make the next interval count from the end of a run, so SDI
        /// downloads do not overlap.
        /// </summary>
        private void sdiCoopTimer_Tick(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stop so the next cycle waits until we finish
                sdiCoopTimer.Stop();

                // Run the SDI Coop download
                DownloadFromTalbeNo();
            }
            finally
            {
                // Start again regardless of exceptions
                sdiCoopTimer.Start();
            }
        }

        private void uploadToDBTimer_Tick(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Stop so the next cycle waits until we finish
                uploadToDBTimer.Stop();

                LogHelper.LogInfo("Upload to DB Timer Started");
                UploadDeviceFilesToDatabase();
                LogHelper.LogInfo("Upload to DB Timer Finished");
            }
            finally
            {
                // Start again regardless of exceptions
                uploadToDBTimer.Start();
            }
        }
        /// <summary>
        /// An error is first written to the database with level 1 through the same IssueManager.
        /// Only if that write also throws does it fall back to LogHelper.
        /// </summary>
        private void GenerateIssues()
        {
            IssueManager issueManager = null;
            try
            {
                LogHelper.LogInfo("Starting generating issues.");
                issueManager = new IssueManager();
                issueManager.CheckAllDevices();
                LogHelper.LogInfo("Finished generating issues.");
            }
            catch(Exception ex)
            {
                try
                {
                    // issueManager is still null if the IssueManager constructor threw, so this throws and
                    // falls to the local log.
                    issueManager.SaveLogToDatabase("ISSUE_MANAGER", "CREATE_ISSUE", ex.Message, 1); // 1 = error level
                }
                catch(Exception)
                {
                    LogHelper.LogError(ex);                    
                }                
            }
        }

        private void GenerateAlerts()
        {
            try
            {
                LogHelper.LogInfo("Starting generating alerts.");
                Alerter alerter = new Alerter();
                alerter.SendAlertsForOpenIssues();
                LogHelper.LogInfo("Finished generating alerts.");
            }
            catch(Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void GetXyERPClosures()
        {
            try
            {
                LogHelper.LogInfo("Getting ERPClosures from XY.");
                Alerter alerter = new Alerter();
                alerter.GetXyERPClosures();
                LogHelper.LogInfo("Finished getting ERPClosures from XY.");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// All reports share one try. An exception in an earlier report skips every later one,
        /// including the license-expiration and new-devices emails, until the next tick.
        /// </summary>
        private void GenerateReport()
        {
            try
            {
                LogHelper.LogInfo("Starting creating report.");
                Alerter alerter = new Alerter();
                alerter.TrySendIssuesReport();
                LogHelper.LogInfo("Starting creating financial report.");
                alerter.TrySendFinancialReport();
                LogHelper.LogInfo("Starting creating fees balancing report");
                alerter.TrySendFeesBalancingReport();
                LogHelper.LogInfo("Finished sending reports.");
                alerter.TrySendLicenseExpirationEmail();
                LogHelper.LogInfo("Finished sending license expiration email .");
                alerter.TrySendNewDevicesEmail();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        /// <summary>
        /// Runs only when the hour is 2 to 5, which means 02:00 to 05:59, and no cleanup has run
        /// yet today. At a 03:10 tick it runs and records the time. At a 04:10 tick the same day
        /// the dates match, so it returns. There is no catch here, so an exception leaves
        /// lastCleanupTime unchanged, and the next tick inside the window tries again.
        /// </summary>
        private void CleanOldData()
        {
            if (!((DateTime.Now.Hour >= 2 && DateTime.Now.Hour <= 5) && (DateTime.Now.Date != lastCleanupTime.Date)))
                return;
            LogHelper.LogInfo("Starting old data cleanup");
            Alerter alerter = new Alerter();
            alerter.DeleteOldData();
            LogHelper.LogInfo("Finished old data cleanup");
            lastCleanupTime = DateTime.Now;
        }

        /// <summary>
        /// Errors are caught and logged here, so sdiCoopTimer_Tick's finally always restarts the
        /// timer normally.
        /// </summary>
        private void DownloadFromTalbeNo()
        {
            try
            {
                DownloadManager downloadManager = new DownloadManager();
                downloadManager.DownloadCorrispettiviFromMassiveAPI(null);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Needs no Stop because the timer is one-shot. It runs independently of timer_Tick, whose
        /// first tick comes RequestInterval seconds after OnStart.
        /// </summary>
        private void startTimer_Tick(object sender, ElapsedEventArgs e)
        {
            LogHelper.LogInfo("Start Timer Started");
            GenerateIssues();
            GenerateAlerts();
            GenerateReport();
            SendReceiptCSVToSFTP();
            DownloadFromFiscalAuthority();
            LogHelper.LogInfo("Start Timer Stopped");
        }

        /// <summary>
        /// Steps run in this order on every tick. An exception escaping CleanOldData skips
        /// GetXyERPClosures, but finally still restarts the timer.
        /// </summary>
        private void timer_Tick(object sender, ElapsedEventArgs e)
        {
            timer.Stop();
            try
            {
                GenerateIssues();
                GenerateAlerts();
                GenerateReport();
                SaveERPFiscalDayHeaders();
                SendReceiptCSVToSFTP();
                CleanOldData();
                GetXyERPClosures();
            }
            finally
            {
                // Start again regardless of exceptions
                timer.Start();
            }
        }

        /// <summary>
        /// The timer is not stopped here. A download longer than AEDownloadInterval lets the next
        /// Elapsed start a second run alongside the first.
        /// </summary>
        private void downloadTimer_Tick(object sender, ElapsedEventArgs e)
        {
            DownloadFromFiscalAuthority();
        }

        private void DownloadFromFiscalAuthority()
        {
            try
            {
                DownloadManager downloadManager = new DownloadManager();
                downloadManager.DownloadFromFiscalAuthority();
            }
            catch(Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Called only from uploadToDBTimer_Tick, inside its try/finally.
        /// </summary>
        private void UploadDeviceFilesToDatabase()
        {
            try
            {
                DownloadManager downloadManager = new DownloadManager();
                bool result = downloadManager.UploadFilesToDatabase();
                if (!result)
                {
                    uploadToDBTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void SaveERPFiscalDayHeaders()
        {
            try
            {
                Alerter alerter = new Alerter();
                alerter.SaveERPFiscalDayHeaders();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void SendReceiptCSVToSFTP()
        {
            try
            {
                Alerter alerter = new Alerter();
                alerter.SendCSVDGFEReport();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }


        protected override void OnStop()
        {
            LogHelper.LogInfo("Service Stopped");
            // Disposed, so a handler's finally cannot start them again; OnStart makes new ones.
            foreach (Timer t in new[] { startTimer, timer, downloadTimer, uploadToDBTimer, sdiCoopTimer })
                t?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            // 
            // Service1
            // 
            this.ServiceName = "Service1";
        }

        /// <summary>
        /// The attachments list starts empty, so callers can add to it without a null check.
        /// </summary>
        public class SendAlertRequest: ServiceBase
        {
            public string mailAddress;
            public string description;
            public List<System.Net.Mail.Attachment> attachments = new List<System.Net.Mail.Attachment>();
        }

        #endregion
    }
}
