/*
 * Compares stored device status, settings, file records and day headers against fixed or
 * configured limits, and opens or auto-closes rows in Issues to match. Most checks follow one
 * pattern: when the condition holds, CreateIssueIfNotExists opens an issue unless an open or
 * suspended one of that type already exists; otherwise CloseOpenIssuesByType stamps the open ones
 * closed with reason AUTO and type 'A'. CheckAllDevices drives the full pass: it loads enabled
 * devices in ascending ID order, works out which IDs are licensed, runs the checks each device's
 * flags allow, then does a final file sweep bounded by the highest licensed ID. Every query and
 * commit goes through the single shared unitOfWork, and each create, update or close commits at
 * once.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Newtonsoft.Json;
using SMART.Alerts;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SMART.AlertsService
{
	/// <summary>
	/// The string constants are keys of IssueTypes: CreateIssue loads the type with GetObjectByKey
	/// on the code, and lookups compare IssueTypeId.IssueTypeId against it.
	/// </summary>
	public class IssueManager
    {
        //RT Issues
        public const string ISSUE_NO_READS = "NRD";
        public const string ISSUE_VAT_DIFF = "DIF";
        public const string ISSUE_FILES_REJECTED = "REJ";
        public const string ISSUE_FILES_CORRUPTED = "COR";
        public const string ISSUE_FILES_TO_SEND = "TSN";
        public const string ISSUE_NO_LICENSE = "NLS";
        public const string ISSUE_DGFE_FULL = "DGF";

        //AE Issues
        public const string ISSUE_AE_INVALID_CREDENTIALS = "AE1";
        public const string ISSUE_AE_PASS_WILL_EXPIRE = "AE2";
        public const string ISSUE_AE_CONN_ERROR = "AE3";
        public const string ISSUE_AE_DEVICE_NOT_FOUND = "AE4";
        public const string ISSUE_AE_NO_RECENT_READS = "AE5";
        public const string ISSUE_AE_DIFFERENT_VATS = "AE6";

        //SMART.SFP Issues
        public const string ISSUE_SN_MISMATCH = "SNM";
        public const string ISSUE_EXPIRING_FISCAL_VISIT = "NFV";
        public const string ISSUE_EXPIRED_FISCAL_VISIT = "EFV";
        public const string ISSUE_NO_RECENT_VAT_FILES = "NRV";

        /// <summary>
        /// Raised and cleared only by CheckDeviceDateTime.
        /// </summary>
        public const string ISSUE_PRINTER_TIME_NOT_SYNCHRONIZED = "TNS";


        public const string ISSUE_LESS_THAN_6_LOTTERY_CODES = "L6L";
        public const string ISSUE_NO_LOTTERY_CODES = "NLC";
        public const string ISSUE_EXPIRING_MEMORY = "EXM";

        /// <summary>
        /// The next two codes are used by CheckClosureNumberSequence and CheckDeviceClosuresLimit.
        /// The limit checks compare against the last closure number.
        /// </summary>
        public const string ISSUE_CLOSURE_SEQUENCE_BROKEN = "CSB";
        public const string ISSUE_MISSING_CLOSURE = "MZR"; 
        public const string ISSUE_DGFE_NOT_EXPORTED = "DNE";
        public const string ISSUE_CLOSURE_LIMIT_REACHED = "CLR";
        public const string ISSUE_CLOSURE_LIMIT_NEAR_REACHED = "CNR";
        public const string ISSUE_EXPIRED_CDCERTIFICATE = "ECD";
        public const string ISSUE_EXPIRING_CDCERTIFICATE = "NCD";
        public const string ISSUE_LICENSE_EXPIRED = "LEX";

        /// <summary>
        /// The one session for all reads and writes; objects loaded from it, such as a Devices
        /// passed in by the caller, must belong to it for the criteria comparisons to match.
        /// </summary>
        public UnitOfWork unitOfWork;
        /// <summary>
        /// True only in constructors that build their own unit of work, so the finalizer never
        /// disposes one owned by a caller.
        /// </summary>
        private bool shouldCloseSession = false;
        /// <summary>
        /// Maximum age in calendar days of the latest processed AE header before AE5 is raised;
        /// default 3, replaced only by ReadSettings.
        /// </summary>
        private int AELastFileMaxAgeDays = 3;
        /// <summary>
        /// Sets the static XpoHelper.ConnectionString from the DefaultConnection config entry,
        /// which also changes it for anyone else using XpoHelper, then takes a new unit of work it
        /// owns.
        /// </summary>
        public IssueManager()
        {
            XpoHelper.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
            unitOfWork = XpoHelper.GetNewUnitOfWork();
            shouldCloseSession = true;
        }

        /// <summary>
        /// Uses the caller's unit of work; the caller keeps ownership and disposal.
        /// </summary>
        public IssueManager(UnitOfWork unitOfWork)
        {
            this.unitOfWork = unitOfWork;
        }

        /// <summary>
        /// Same as the parameterless constructor but with an explicit connection string, also
        /// written to the static XpoHelper.ConnectionString.
        /// </summary>
        public IssueManager(string connectionString)
        {
            XpoHelper.ConnectionString = connectionString;
            unitOfWork = XpoHelper.GetNewUnitOfWork();
            shouldCloseSession = true;
        }

        /// <summary>
        /// The scalar is cast to string, so a missing row gives null, which TryParse rejects and
        /// the field keeps its value.
        /// </summary>
        private void ReadSettings()
        {
            // If the setting is missing or not a number, the default of 3 days is kept.
            if (int.TryParse((string)unitOfWork.ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingName = 'AELastFileMaxAgeDays'"), out int maxAgeDays))
                AELastFileMaxAgeDays = maxAgeDays;
        }

        /// <summary>
        /// Runs at garbage collection, so an owned unit of work stays open until the collector
        /// finalizes this object.
        /// </summary>
        ~IssueManager()
        {
            if (unitOfWork != null && shouldCloseSession)
                unitOfWork.Dispose();
        }

        /// <summary>
        /// Full pass over every device enabled for either channel; each device's issues are settled
        /// before the next one is read.
        /// </summary>
        public void CheckAllDevices()
        {
            // Sorting by DeviceId ascending matters: GetLicensedDevices licenses the lowest IDs,
            // and lastLicensedDeviceId ends as the highest licensed ID.
            XPCollection<Devices> deviceCollection = new XPCollection<Devices>(unitOfWork, CriteriaOperator.Parse("(IsEnabled = ? OR IsAdEEnabled = ?)", "True", "True"), new SortProperty("DeviceId", DevExpress.Xpo.DB.SortingDirection.Ascending));

            int lastLicensedDeviceId = 0;

            List<int> licensedDevices = new List<int>();
            LogHelper.LogDebug($"Device Count = {deviceCollection.Count}");
            // Guard needed because GetLicensedDevices reads devices[0] to find the account.
            if (deviceCollection.Count != 0)
                licensedDevices = GetLicensedDevices(deviceCollection);

            foreach (Devices device in deviceCollection)
            {
                LogHelper.LogDebug($"Starting issue check for deviceid {device.DeviceId}");
                
                // An unlicensed device gets NLS and skips every other check in this pass, so its
                // other issues stay as they were.
                if (!licensedDevices.Contains(device.DeviceId))
                {
                    CreateIssueIfNotExists(device, ISSUE_NO_LICENSE);
                    continue;
                }
                else
                {
                    CloseOpenIssuesByType(device, ISSUE_NO_LICENSE);
                }

                // Because of the ascending order, this ends as the largest licensed ID, which
                // bounds the final file sweep.
                lastLicensedDeviceId = device.DeviceId;
                LogHelper.LogDebug($"Last Licensed DeviceId = {device.DeviceId}");

                //----CHECKS FOR SFP----///
                if (device.IsEnabled)
                {
                    // These checks run only when IsEnabled; CloseAEIssues then clears the AE issue
                    // types if AE is switched off for the device.
                    CheckDeviceRTStatus(device);
                    CheckDeviceFPStatus(device);
                    CheckDeviceVATandDEPT(device);

                    CheckNoRecentVATReads(device);
                    CloseAEIssues(device);
                }
                //----END CHECKS FOR SFP----///

                //----CHECK FOR LAST READ AND VATs in DB FOR AE----///
                if (device.IsAdEEnabled)
                {
                    // Runs only for AE-enabled devices, whether or not IsEnabled is also set.
                    CheckLastAEFileRead(device);
                }
                //----END CHECK FOR LAST READ AND VATs in DB FOR AE----///

                CheckNextFiscalVisit(device);

                // Per-device file sweep, limited to this device's files and issues.
                CheckAllDeviceFiles(device);



            }
            // With no licensed device the final sweep and the pause are skipped.
            if (lastLicensedDeviceId == 0) return;
            // Second sweep with no device filter: files and issues of any device whose ID is not
            // above the last licensed ID, including devices not in the collection.
            CheckAllDeviceFiles(lastLicensedDeviceId);

            // Blocks the calling thread for one second before returning.
            System.Threading.Thread.Sleep(1000);
        }


        /// <summary>
        /// Reads one Licenses row for the account and returns the device count in its decoded key.
        /// With no license row, or a key that decodes as invalid, the result is 0.
        /// </summary>
        public static int GetDeviceCount(UnitOfWork session, int accountId)
        {
            int deviceCount = 0;
            XPCollection<Licenses> licenseCollection = new XPCollection<Licenses>(session);
            licenseCollection.Criteria = CriteriaOperator.Parse("AccountId = ?", accountId);

            // The collection is never null after construction, so only the empty case returns
            // here.
            if (licenseCollection == null || licenseCollection.Count == 0)
                return deviceCount;

            // The collection has no sort order, so with several rows for the account only this
            // first one is used.
            Licenses license = licenseCollection[0];


            Licenses.LicenseResponse decodedLicense = Licenses.DecodeLicenseKey(license.AccountId, license.LicenseKey);


            if (decodedLicense.isValid)
                deviceCount += decodedLicense.deviceCount;

            return deviceCount;
        }

        /// <summary>
        /// Licenses the first N enabled device IDs in ascending order, where N is the account's
        /// licensed count plus a tenth of it.
        /// </summary>
        private List<int> GetLicensedDevices(XPCollection<Devices> devices)
        {
            List<int> licensedDevices = new List<int>();

            // The account is taken from the first device's store and company; all devices in the
            // list are counted against that one account.
            int deviceCount = GetDeviceCount(unitOfWork, devices[0].StoreId.CompanyId.AccountId.AccountId);
            // Integer division: 25 licensed gives 25 + 2 = 27, while 9 gives 9 + 0 = 9. A count of
            // 0 yields TOP (0) and an empty list, so every device gets NLS.
            deviceCount += (deviceCount / 10);

            string sql = $@"SELECT TOP ({deviceCount}) DeviceId
			FROM Devices
			WHERE IsEnabled = 1 OR IsAdEEnabled = 1
			ORDER BY DeviceId";

            // ExecuteQueryWithMetadata returns column metadata in the first result set and the
            // data rows in the second, so the IDs are read from ResultSet[1].
            DevExpress.Xpo.DB.SelectedData selectedData = unitOfWork.ExecuteQueryWithMetadata(sql);
            foreach (DevExpress.Xpo.DB.SelectStatementResultRow row in selectedData.ResultSet[1].Rows)
            {
                licensedDevices.Add(Convert.ToInt32(row.Values[0]));
            }

            return licensedDevices;
        }
        /// <summary>
        /// Runs the database function GetRemainingClosures and takes its metadata rows and data
        /// rows into local arrays; no issue is created or closed here.
        /// </summary>
        public void CheckRemainingClosures()
        {
            string sql = @"
            SELECT * FROM [dbo].[GetRemainingClosures] ()
            ";
            DevExpress.Xpo.DB.SelectedData selectedData = unitOfWork.ExecuteQueryWithMetadata(sql);
            DevExpress.Xpo.DB.SelectStatementResultRow[] rows1 = selectedData.ResultSet[0].Rows;
            DevExpress.Xpo.DB.SelectStatementResultRow[] rows2 = selectedData.ResultSet[1].Rows;
        }
        /// <summary>
        /// Rechceck RT and FP status
        /// </summary>
        /// <param name="device"></param>
        public void QuickCheckDevice(Devices device)
        {
            // A lighter recheck than CheckAllDevices: no license, VAT, AE or fiscal-visit checks,
            // and the file sweep is limited to this device.
            CheckDeviceRTStatus(device);
            CheckDeviceFPStatus(device);
            CheckAllDeviceFiles(device);
        }
        /// <summary>
        /// Check if DGFE an IceCream files has been created in the last 24h
        /// </summary>
        /// <param name="device"></param>
        public void CheckDGFENotExported(Devices device)
        {
            // Nothing happens unless the UploadDGFEReceipts setting reads "true" in any letter
            // case; with any other value, existing DNE issues are left as they are.
            Settings SUploadDGFEReceipts = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'UploadDGFEReceipts'"));

            if (SUploadDGFEReceipts == null || SUploadDGFEReceipts.SettingValue == null)
            {
                LogHelper.LogDebug("'UploadDGFEReceipts' setting is missing or has no value");
                return;
            }
            if (SUploadDGFEReceipts.SettingValue.ToLower() == "true")
            {
                // A device that has never produced the export is treated as overdue.
                if (device.LastReceiptCSVCreateTime == null)
                {
                    CreateIssueIfNotExists(device, ISSUE_DGFE_NOT_EXPORTED);
                    return;
                }
                // The limit is midnight of yesterday, so a run at 10:00 accepts any create time
                // from yesterday 00:00 on, up to 34 hours old.
                DateTime dateLimit = DateTime.Today.AddDays(-1);
                if (device.LastReceiptCSVCreateTime.Value < dateLimit)
                {
                    CreateIssueIfNotExists(device, ISSUE_DGFE_NOT_EXPORTED);
                    return;
                }
                CloseOpenIssuesByType(device, ISSUE_DGFE_NOT_EXPORTED);
            }
        }

        /// <summary>
        /// Check if certificate is droped
        /// </summary>
        /// <param name="device"></param>
        public void CheckCDCertificate(Devices device)
        {
            try
            {

                // Handles two stages: NCD while inside the configured number of days before
                // RTExpiryCD, ECD from RTExpiryCD on. Any exception is logged and swallowed.
                Settings SExpiryLimit = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'CDExpiryLimit'"));
                if (SExpiryLimit == null)
                {
                    LogHelper.LogDebug("'CDExpiryLimit' setting is missing");
                    return;
                }
                RTDeviceStatus rtDeviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
                // DateTime.MinValue is treated as no expiry recorded, and both issue types are
                // left untouched.
                if (rtDeviceStatus == null || rtDeviceStatus.RTExpiryCD == DateTime.MinValue) return;
                if (SExpiryLimit.SettingValue != null)
                {

                    // With CDExpiryLimit 30 and expiry at time T, NCD is open from T minus 30 days
                    // up to T and closed otherwise, including after expiry. An unparsable limit
                    // neither opens nor closes NCD, because the else pairs with the inner if.
                    if (double.TryParse(SExpiryLimit.SettingValue, out double numberOfDays))
                        if (DateTime.Now >= rtDeviceStatus.RTExpiryCD.AddDays(-numberOfDays) && DateTime.Now < rtDeviceStatus.RTExpiryCD)
                            CreateIssueIfNotExists(device, ISSUE_EXPIRING_CDCERTIFICATE);
                        else
                            CloseOpenIssuesByType(device, ISSUE_EXPIRING_CDCERTIFICATE);
                }
                // Expired from RTExpiryCD on, where the expiring window ends.
                if (DateTime.Now >= rtDeviceStatus.RTExpiryCD)
                {
                    CreateIssueIfNotExists(device, ISSUE_EXPIRED_CDCERTIFICATE);
                    return;
                }
                CloseOpenIssuesByType(device, ISSUE_EXPIRED_CDCERTIFICATE);
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error in CheckCDCertificate for device {device.DeviceId}", ex);
            }


        }
        /// <summary>
        /// Check invoices/receipts counter limit 
        /// </summary>
        /// <param name="device"></param>
        public void CheckDeviceClosuresLimit(Devices device)
        {
            // Compares the closure number of the most recent day header, by CreateTime, with a
            // limit chosen from the serial number, and keeps CNR and CLR in step. Errors are
            // logged and swallowed.
            try
            {
                XPCollection<DeviceDayHeaders> deviceDayHeaders = new XPCollection<DeviceDayHeaders>(unitOfWork);
                deviceDayHeaders.Criteria = CriteriaOperator.Parse("DeviceId = ? ", device);
                //Retrieve the most recent closure number from the device
                List<DeviceDayHeaders> sortedList = deviceDayHeaders.OrderBy(x => x.CreateTime).ToList();
                DeviceDayHeaders lastRecord = sortedList.LastOrDefault();
                int lastClosureNumber;
                // No headers, or a null closure number on the latest one, counts as closure number
                // 0.
                if (lastRecord == null || lastRecord.ClosureNumber == null) lastClosureNumber = 0;
                else lastClosureNumber = Convert.ToInt32(lastRecord.ClosureNumber);

                // A missing EOFEpson row stops the whole check; a row with a null or non-numeric
                // value only skips the near-limit part.
                Settings SEOFEpson = unitOfWork.FindObject<Settings>(CriteriaOperator.Parse("SettingName = 'EOFEpson'"));
                if (SEOFEpson == null)
                {
                    LogHelper.LogDebug("'EOFEpson' setting is missing");
                    return;
                }

                // Serials of this form are split by number range; every other serial, including
                // null, uses the 3650 limit in the final else.
                if (device.SerialNumber != null && device.SerialNumber.StartsWith("99MEX") && device.SerialNumber.Length == 12)
                {
                    // Substring(6, 6) takes the last six characters of the twelve, skipping index
                    // 5. A non-digit there makes Convert.ToInt32 throw, which the catch logs.
                    int mecNumber = Convert.ToInt32(device.SerialNumber.Substring(6, 6));
                    // Branch order decides the limit: 500000 and up uses 2300, 200000 to 249998
                    // uses 2000, and every other number below 500000 (0 to 199999 and 249999 to
                    // 499999) uses 3000.
                    if (mecNumber >= 500000)
                    {
                        if (SEOFEpson.SettingValue != null)
                        {
                            if (int.TryParse(SEOFEpson.SettingValue, out int closureNumberResetReminder))
                            {
                                // Strict lower bound here: a reminder of 50 flags 2251 to 2299,
                                // while the 3000 and 3650 branches use >= and flag 2950 to 2999
                                // and 3600 to 3649.
                                if (lastClosureNumber > 2300 - closureNumberResetReminder && lastClosureNumber < 2300)
                                {
                                    CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                                }
                                else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                            }
                        }

                        // Only an exact match opens CLR and closes CNR; any other number,
                        // including one above the limit, closes CLR.
                        if (lastClosureNumber == 2300)
                        {
                            CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_REACHED);
                            CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                        }
                        else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_REACHED);
                    }
                    else if (mecNumber >= 200000 && mecNumber <= 249998)
                    {
                        if (SEOFEpson.SettingValue != null)
                        {
                            if (int.TryParse(SEOFEpson.SettingValue, out int closureNumberResetReminder))
                            {
                                if (lastClosureNumber > 2000 - closureNumberResetReminder && lastClosureNumber < 2000)
                                {
                                    CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                                }
                                else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                            }
                        }

                        if (lastClosureNumber == 2000)
                        {
                            CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_REACHED);
                            CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                        }
                        else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_REACHED);
                    }
                    else if (mecNumber < 500000)
                    {
                        if (SEOFEpson.SettingValue != null)
                        {
                            if (int.TryParse(SEOFEpson.SettingValue, out int closureNumberResetReminder))
                            {
                                if (lastClosureNumber >= 3000 - closureNumberResetReminder && lastClosureNumber < 3000)
                                {
                                    CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                                }
                                else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                            }
                        }

                        if (lastClosureNumber == 3000)
                        {
                            CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_REACHED);
                            CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                        }
                        else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_REACHED);
                    }
                }
                else
                {
                    // Same window and exact-match rules as above with 3650 as the limit.
                    if (SEOFEpson.SettingValue != null)
                    {
                        if (int.TryParse(SEOFEpson.SettingValue, out int closureNumberResetReminder))
                        {
                            if (lastClosureNumber >= 3650 - closureNumberResetReminder && lastClosureNumber < 3650)
                            {
                                CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                            }
                            else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                        }
                    }

                    if (lastClosureNumber == 3650)
                    {
                        CreateIssueIfNotExists(device, ISSUE_CLOSURE_LIMIT_REACHED);
                        CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_NEAR_REACHED);
                    }
                    else CloseOpenIssuesByType(device, ISSUE_CLOSURE_LIMIT_REACHED);
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error in CheckDeviceClosuresLimit for device {device.DeviceId}", ex);
            }


        }
        /// <summary>
        /// Check if DayEndFile have been delivery in the last 2 days
        /// </summary>
        /// <param name="device"></param>
        public void CheckNoRecentVATReads(Devices device)
        {
            // The limit is midnight two days back, so a last file created yesterday evening passes
            // and one from three days ago raises NRV.
            DateTime dateLimit = DateTime.Today.AddDays(-2);

            // GetLastFileSNT returns the ID of the device's latest file as a scalar; with no
            // result the check leaves NRV untouched.
            object idObject = unitOfWork.ExecuteScalar($"SELECT dbo.GetLastFileSNT({device.DeviceId})");
            if (idObject == null)
                return;
            DeviceFiles deviceFile = unitOfWork.GetObjectByKey<DeviceFiles>(Convert.ToInt32(idObject));
            if (deviceFile.CreateTime < dateLimit)
            {
                CreateIssueIfNotExists(device, ISSUE_NO_RECENT_VAT_FILES);
                return;
            }
            CloseOpenIssuesByType(device, ISSUE_NO_RECENT_VAT_FILES);
        }
        /// <summary>
        /// Check Real time status (last read)
        /// </summary>
        /// <param name="device"></param>
        public void CheckDeviceRTStatus(Devices device)
        {
            // 1500 minutes is 25 hours: a last read 26 hours ago is 1560 minutes and raises NRD,
            // one 24 hours ago closes it.
            const int maxMinutesNoReadsMemory = 1500; //25 hours
            DateTime LastReadTime = DateTime.MinValue;

            RTDeviceStatus rtDeviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            // Without a status row the device's creation time stands in, giving a new device 25
            // hours before NRD.
            if (rtDeviceStatus == null)
                LastReadTime = device.CreateTime;
            else
                LastReadTime = rtDeviceStatus.ReadTime;
            if (DateTime.Now.Subtract(LastReadTime).TotalMinutes > maxMinutesNoReadsMemory)
                CreateIssueIfNotExists(device, ISSUE_NO_READS);
            else
                CloseOpenIssuesByType(device, ISSUE_NO_READS);

            //Check if files are rejected or they are corupted
            if (device.ProductId.Code == "RRJ" && rtDeviceStatus != null)
            {
                // File counters are checked only for product code "RRJ" devices that have a status
                // row. An existing issue gets the current count as its description and its
                // CloseType cleared, so it no longer carries the 'S' flag; a newly created one has
                // no count until a later pass finds it.
                if (rtDeviceStatus.RTOldFileToSend > 0)
                {
                    Issues issue = FindOpenOrSuspendedIssue(device, ISSUE_FILES_TO_SEND);
                    if (issue != null)
                    {
                        issue.Description = rtDeviceStatus.RTOldFileToSend.ToString();
                        issue.CloseType = null;

                        unitOfWork.CommitChanges();
                    }
                    else
                    {
                        CreateIssue(device, ISSUE_FILES_TO_SEND);
                    }
                }
                else
                {
                    CloseOpenIssuesByType(device, ISSUE_FILES_TO_SEND);
                }
                if (rtDeviceStatus.RTFileRejected > 0)
                {
                    Issues issue = FindOpenOrSuspendedIssue(device, ISSUE_FILES_REJECTED);
                    if (issue != null)
                    {
                        issue.Description = rtDeviceStatus.RTFileRejected.ToString();
                        issue.CloseType = null;

                        unitOfWork.CommitChanges();
                    }
                    else
                    {
                        CreateIssue(device, ISSUE_FILES_REJECTED);
                    }
                }
                else
                {
                    CloseOpenIssuesByType(device, ISSUE_FILES_REJECTED);
                }
            }
        }
        /// <summary>
        /// Check FP status
        /// </summary>
        /// <param name="device"></param>
        public void CheckDeviceFPStatus(Devices device)
        {
            // A status row whose FpStatus has a second character other than "0" raises DGF; a null
            // or empty FpStatus closes it, and no status row leaves DGF untouched.
            FPDeviceStatus fpDeviceStatus = unitOfWork.FindObject<FPDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            if (fpDeviceStatus != null)
                if (!string.IsNullOrEmpty(fpDeviceStatus.FpStatus) && fpDeviceStatus.FpStatus.Substring(1, 1) != "0")
                    CreateIssueIfNotExists(device, ISSUE_DGFE_FULL);
                else
                    CloseOpenIssuesByType(device, ISSUE_DGFE_FULL);
        }

        /// <summary>
        /// Check VAT and Depart from RT_DeviceStatus
        /// </summary>
        /// <param name="device"></param>
        public void CheckDeviceVATandDEPT(Devices device)
        {
            // The function result is cast straight to bool: true closes DIF, false opens it.
            bool allVATsMatch = (bool)unitOfWork.ExecuteScalar("SELECT dbo.GetDeviceVATDifferences(@p1)", new string[] { "p1" }, new object[] { device.DeviceId });
            if (allVATsMatch)
                CloseOpenIssuesByType(device, ISSUE_VAT_DIFF);
            else
                CreateIssueIfNotExists(device, ISSUE_VAT_DIFF);
        }

        /// <summary>
        ///  Check PrinterDateTime
        /// </summary>
        /// <param name="device"></param>
        public void CheckDeviceDateTime(Devices device)
        {
            // Any non-zero difference, in either direction, opens TNS; only exactly 0 closes it.
            RTDeviceStatus rtDeviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            if (rtDeviceStatus.RTPrinterDateTimeDifferance == 0)
                CloseOpenIssuesByType(device, ISSUE_PRINTER_TIME_NOT_SYNCHRONIZED);
            else
                CreateIssueIfNotExists(device, ISSUE_PRINTER_TIME_NOT_SYNCHRONIZED);
        }

        /// <summary>
        /// Check Instant Lottery Codes 
        /// </summary>
        /// <param name="device"></param>
        public void CheckNumberOfInstantLotteryCodes(Devices device)
        {
            // Counts of 6 or more close both lottery issues, 1 to 5 keep only L6L open, 0 keeps
            // only NLC open. A negative count matches no branch and changes nothing.
            RTDeviceStatus rtDeviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            if (rtDeviceStatus.RTInstantLotteryAvailableCodesCount >= 6)
            {
                CloseOpenIssuesByType(device, ISSUE_LESS_THAN_6_LOTTERY_CODES);
                CloseOpenIssuesByType(device, ISSUE_NO_LOTTERY_CODES);
            }
            else if (rtDeviceStatus.RTInstantLotteryAvailableCodesCount < 6 && rtDeviceStatus.RTInstantLotteryAvailableCodesCount > 0)
            {
                CloseOpenIssuesByType(device, ISSUE_NO_LOTTERY_CODES);
                CreateIssueIfNotExists(device, ISSUE_LESS_THAN_6_LOTTERY_CODES);
            }
            else if (rtDeviceStatus.RTInstantLotteryAvailableCodesCount == 0)
            {
                CloseOpenIssuesByType(device, ISSUE_LESS_THAN_6_LOTTERY_CODES);
                CreateIssueIfNotExists(device, ISSUE_NO_LOTTERY_CODES);
            }
        }

        /// <summary>
        /// Check AD-E read time
        /// </summary>
        /// <param name="device"></param>
        public void CheckLastAEFileRead(Devices device)
        {
            // Takes only the single most recent header in state ELABORATO by CreateTime; older
            // headers are not looked at.
            CriteriaOperator where = CriteriaOperator.Parse("DeviceId = ? AND State = 'ELABORATO'", device);
            SortProperty sortProperty = new SortProperty("CreateTime", DevExpress.Xpo.DB.SortingDirection.Descending);
            XPCollection<AEDeviceDayHeaders> headers = new XPCollection<AEDeviceDayHeaders>(unitOfWork, where, sortProperty);
            headers.TopReturnedObjects = 1;

            // Having no processed header at all counts as no recent reads.
            if (!headers.Any() && device.IsAdEEnabled)
            {
                CreateIssueIfNotExists(device, ISSUE_AE_NO_RECENT_READS);
                return;
            }

            if (headers.Any())
            {
                AEDeviceDayHeaders AEDeviceDayHeader = headers[0];
                CheckAELastReadTime(device, AEDeviceDayHeader);

                //check if the transmitted vats match the device/shop setup
                var departmentsVisible = device.StoreId.BrandId.DepartmentsCollection.Where(x => x.IsVisible && !x.IsDeleted);
                // Without visible, non-deleted departments for the brand there is nothing to
                // compare with, and AE6 is left as it is.
                if (!departmentsVisible.Any()) return;
                bool allVATsMatch = true;
                // Only VAT lines with some non-zero amount are compared; each such rate must equal
                // the VAT rate of at least one visible department, and the first miss opens AE6.
                var allVats = AEDeviceDayHeader.AEDeviceDayVatsCollection.Where(x => (x.SalesVatExcluded != 0 || x.ReturnsVatExcluded != 0 || x.VoidsVatExcluded != 0) || x.NetVatValue != 0);
                foreach (var aeDeviceDayVat in allVats)
                {
                    var departmentVatExists = departmentsVisible.Where(x => x.VatId.Rate == aeDeviceDayVat.VatRate);
                    if (!departmentVatExists.Any())
                    {
                        allVATsMatch = false;
                        break;
                    }
                }
                if (allVATsMatch)
                    CloseOpenIssuesByType(device, ISSUE_AE_DIFFERENT_VATS);
                else
                    CreateIssueIfNotExists(device, ISSUE_AE_DIFFERENT_VATS);
            }
        }

        /// <summary>
        /// Clears all six AE issue types when AE is switched off for the device; does nothing
        /// otherwise.
        /// </summary>
        public void CloseAEIssues(Devices device)
        {
            //close AD-E issues if device.IsAdE is false
            if (!device.IsAdEEnabled)
            {
                CloseOpenIssuesByType(device, ISSUE_AE_INVALID_CREDENTIALS);
                CloseOpenIssuesByType(device, ISSUE_AE_PASS_WILL_EXPIRE);
                CloseOpenIssuesByType(device, ISSUE_AE_CONN_ERROR);
                CloseOpenIssuesByType(device, ISSUE_AE_DEVICE_NOT_FOUND);
                CloseOpenIssuesByType(device, ISSUE_AE_NO_RECENT_READS);
                CloseOpenIssuesByType(device, ISSUE_AE_DIFFERENT_VATS);
            }
        }

        /// <summary>
        /// Compares calendar dates only: with the default 3, a read two days ago gives 2 and closes
        /// AE5, one three days ago gives 3 and opens it.
        /// </summary>
        private void CheckAELastReadTime(Devices device, AEDeviceDayHeaders header)
        {
            if (!(DateTime.Now.Date.Subtract(header.ReadTime.Date).Days < AELastFileMaxAgeDays))
                CreateIssueIfNotExists(device, ISSUE_AE_NO_RECENT_READS);
            else CloseOpenIssuesByType(device, ISSUE_AE_NO_RECENT_READS);
        }

        /// <summary>
        /// Relies on device.HasLicense rather than the ID list that CheckAllDevices builds.
        /// </summary>
        public bool CheckDeviceLicense(Devices device)
        {
            if (!device.HasLicense())
            {
                CreateIssueIfNotExists(device, ISSUE_NO_LICENSE);
                return false;
            }
            else
            {
                CloseOpenIssuesByType(device, ISSUE_NO_LICENSE);
                return true;
            }
        }
        /// <summary>
        /// Uses the first status row of the device. With the visit in month M, NFV is opened from
        /// the first day of month M-1, and from the first day of month M+1 the issue is turned into
        /// EFV.
        /// </summary>
        public void CheckNextFiscalVisit(Devices device)
        {
            RTDeviceStatus rtDeviceStatus = device.RTDeviceStatusCollection?.FirstOrDefault();
            if (rtDeviceStatus == null || rtDeviceStatus.RTNextFiscalVisit == DateTime.MinValue) return;

            DateTime DateTodayIs = DateTime.Today;
            DateTime NextFiscalVisitIs = rtDeviceStatus.RTNextFiscalVisit;
            DateTime FirstFiscalDayOfMonth = new DateTime(NextFiscalVisitIs.Year, NextFiscalVisitIs.Month, 1);
            DateTime FirstFiscalDayOfMonthMinusOne = FirstFiscalDayOfMonth.AddMonths(-1);
            DateTime FirstFiscalDayOfMonthPlusOne = FirstFiscalDayOfMonth.AddMonths(1);

            if (DateTodayIs >= FirstFiscalDayOfMonthPlusOne)
            {
                //check if EFV is open or suspended
                if (FindOpenOrSuspendedIssue(device, ISSUE_EXPIRED_FISCAL_VISIT) != null) return;
                // Opening NFV and then upgrading it turns the same row into EFV; the return above
                // skips this when an EFV is already open or suspended, so a second one is not
                // produced.
                CreateIssueIfNotExists(device, ISSUE_EXPIRING_FISCAL_VISIT);
                UpgradeIssue(device, ISSUE_EXPIRING_FISCAL_VISIT);
                return;
            }
            if (DateTodayIs >= FirstFiscalDayOfMonthMinusOne)
            {
                //check if EFV is open or suspended
                if (FindOpenOrSuspendedIssue(device, ISSUE_EXPIRED_FISCAL_VISIT) != null) return;
                // Before the visit month ends only the warning is kept; an existing EFV is left
                // open.
                CreateIssueIfNotExists(device, ISSUE_EXPIRING_FISCAL_VISIT);
                return;
            }
            // Reached only before month M-1 starts, for example after a new visit date is stored;
            // both issue types are closed.
            CloseOpenIssuesByType(device, ISSUE_EXPIRING_FISCAL_VISIT);

            CloseOpenIssuesByType(device, ISSUE_EXPIRED_FISCAL_VISIT);

        }

        /// <summary>
        /// File sweep limited to one device, with no ID bound.
        /// </summary>
        public void CheckAllDeviceFiles(Devices device)
        {
            CheckAllDeviceFiles(null, device);
        }

        /// <summary>
        /// File sweep over all devices up to the given ID.
        /// </summary>
        public void CheckAllDeviceFiles(int lastLicensedDeviceId)
        {
            CheckAllDeviceFiles(lastLicensedDeviceId, null);
        }

        /// <summary>
        /// Opens COR issues for corrupted files and closes file-linked issues whose file has since
        /// been handled. A null argument disables that filter.
        /// </summary>
        private void CheckAllDeviceFiles(int? lastLicensedDeviceId, Devices device)
        {
            // Files that have reached this retry count are not raised again.
            int corruptedFileRetryCount = 10;
            // A missing or non-numeric setting keeps the default of 10.
            if (int.TryParse((string)unitOfWork.ExecuteScalar("SELECT SettingValue FROM Settings WHERE SettingName = 'MaxCorruptedFileRetries'"), out int maxRetries))
                corruptedFileRetryCount = maxRetries;

            XPQuery<DeviceFiles> querydFiles = unitOfWork.Query<DeviceFiles>();
            // A file qualifies only with status COR, fewer retries than the limit, created within
            // the last year, not yet managed, type other than "RPT", and no linked issues; because
            // CreateIssue links the file, each file is raised once at most.
            var corruptedFiles = querydFiles.Where(df => df.FileStatus == ISSUE_FILES_CORRUPTED && df.CorruptedFileRetriesCount < corruptedFileRetryCount &&
            df.CreateTime >= DateTime.Now.AddYears(-1) && df.IssuesCollection.Count == 0 &&
            df.ManagedTime == default(DateTime) && df.FileType != "RPT" &&
            (lastLicensedDeviceId == null || df.DeviceId.DeviceId <= lastLicensedDeviceId) &&
            (device == null || df.DeviceId == device));

            foreach (var deviceFile in corruptedFiles)
            {
                // The issue type is the file's status, which the query fixes as COR.
                CreateIssue(deviceFile.DeviceId, deviceFile.FileStatus, deviceFile);
            }
            // Closes open REJ, TSN and COR issues linked to a file that is either managed or has
            // status "SNT".
            IEnumerable<Issues> issuesToClose = unitOfWork.Query<Issues>().Where(i => i.CloseTime == null &&
            (i.IssueTypeId.IssueTypeId == ISSUE_FILES_REJECTED || i.IssueTypeId.IssueTypeId == ISSUE_FILES_TO_SEND || i.IssueTypeId.IssueTypeId == ISSUE_FILES_CORRUPTED) && i.DeviceFileId != null
            && (i.DeviceFileId.ManagedTime != default(DateTime) || i.DeviceFileId.FileStatus == "SNT") && //while fileStatus = SNT it will close the issue no matter of ManagedTime
            (lastLicensedDeviceId == null || i.DeviceId.DeviceId <= lastLicensedDeviceId) &&
            (device == null || i.DeviceId == device));

            foreach (Issues issue in issuesToClose)
            {
                CloseIssue(issue);
            }
        }

        /// <summary>
        /// Returns the last run of at least two strictly increasing numbers, not the longest. For
        /// 5,6,7,3,4,4,8: run 5,6,7 ends at 3, run 3,4 ends at the repeated 4, which also empties
        /// the current run, and 8 alone is too short, so 3,4 is returned.
        /// </summary>
        private IEnumerable<(DateTime, int)> GetLastIncreasingSequence(IEnumerable<(DateTime, int)> numbers)
        {
            List<(DateTime, int)> lastSequence = new List<(DateTime, int)>();
            List<(DateTime, int)> curr = new List<(DateTime, int)>();
            int? previousNumber = null;

            foreach ((DateTime, int) number in numbers)
            {
                if (previousNumber == null || number.Item2 > previousNumber)
                {
                    curr.Add(number);
                }
                else if (number.Item2 == previousNumber)
                {
                    // A repeated number ends the current sequence
                    if (curr.Count > 1)
                        lastSequence = new List<(DateTime, int)>(curr);

                    curr = new List<(DateTime, int)>();
                }
                else
                {
                    // Keep the current sequence if it has more than one number
                    if (curr.Count > 1)
                        lastSequence = new List<(DateTime, int)>(curr);

                    // Start a new sequence
                    curr = new List<(DateTime, int)> { number };
                }

                previousNumber = number.Item2;
            }

            // Check the last sequence
            if (curr.Count > 1)
                lastSequence = curr;

            return lastSequence;
        }

        /// <summary>
        /// Looks for gaps in closure numbers among the 366 newest day headers and keeps one MZR
        /// issue per missing number. Errors are logged and swallowed.
        /// </summary>
        public void CheckClosureNumberSequence(Devices device)
        {
            try
            {
                // Retrieve all device day headers with closure numbers and create times
                IEnumerable<(DateTime, int)> headers = device.DeviceDayHeadersCollection.Select(x => (x.CreateTime, Convert.ToInt32(x.ClosureNumber)));

                // Order by create time descending and take the first 366 entries
                List<(DateTime, int)> headersInOrder = headers.OrderByDescending(x => x.Item1).Take(366).ToList();

                // Get the last increasing sequence
                IEnumerable<(DateTime, int)> longestSequence = GetLastIncreasingSequence(headersInOrder.OrderBy(x => x.Item1));

                // Check if there is no valid sequence
                if (longestSequence.Count() == 0)
                    return;

                // Get the range of possible closure numbers
                IEnumerable<int> possibleClosureNumbers = Enumerable.Range(longestSequence.First().Item2, longestSequence.Last().Item2 - longestSequence.First().Item2 + 1);

                // Get the missing closure numbers
                List<int> missingClosuresNumber = possibleClosureNumbers.Except(headersInOrder.Select(x => x.Item2)).ToList();

                // A number counts as missing if it lies between the first and last of the run but
                // appears nowhere among the 366 headers: run 10,11,13 with no 12 gives 12.
                if (missingClosuresNumber.Count > 0)
                {
                    // There are some closure numbers missing
                    foreach (int missingClosureNumber in missingClosuresNumber)
                    {
                        // FindMZRIssue ignores close state, so a number whose issue was closed
                        // earlier is not raised again.
                        Issues Issue = FindMZRIssue(device, missingClosureNumber, ISSUE_MISSING_CLOSURE);
                    
                        if (Issue == null)
                        {
                            Issue = CreateMissingZNumberIssue(device, ISSUE_MISSING_CLOSURE, missingClosureNumber);
                            // Logs the whole missing list each time a new issue is created.
                            LogHelper.LogInfo("Missing closures: " + string.Join(", ", missingClosuresNumber));
                        }
                        
                        // Iterate over all open and suspended MZR issues
                        XPCollection<Issues> missingClosureIssues = new XPCollection<Issues>(unitOfWork);
                        // This cleanup runs once for every missing number; after the first run the
                        // closed issues no longer match, so later runs find nothing more.
                        missingClosureIssues.Criteria = CriteriaOperator.Parse("DeviceId = ? AND (CloseTime IS NULL OR CloseType = 'S') AND IssueTypeId.IssueTypeId = ?", device, ISSUE_MISSING_CLOSURE);
                        foreach (Issues issue in missingClosureIssues)
                        { 
                            // Use regex to extract the missing closure number from the description
                            Match match = Regex.Match(issue.Description, @"Missing closure number:\s*(\d+)");
                            if (match.Success)
                            {
                                // Issues whose description does not match the pattern are skipped
                                // and stay open.
                                int missingClosureNumberFromDesc = int.Parse(match.Groups[1].Value);

                                // Check if the extracted missing closure number is in the list of currently missing closures
                                if (!missingClosuresNumber.Contains(missingClosureNumberFromDesc))
                                {
                                    // Close the issue
                                    CloseOpenIssuesByClosureNumber(device, ISSUE_MISSING_CLOSURE, missingClosureNumberFromDesc);
                                }
                            }
                        }
                    }
                }
                else // close any open issues
                {
                    // No gaps in the current window closes every open MZR issue of the device.
                    CloseOpenIssuesByType(device, ISSUE_MISSING_CLOSURE);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error checking closure number sequence for device " + device.DeviceId.ToString(), ex);
            }
        }
        /// <summary>
        /// The description text must stay identical to the pattern read by FindMZRIssue,
        /// CloseOpenIssuesByClosureNumber and the regex in CheckClosureNumberSequence.
        /// </summary>
        private Issues CreateMissingZNumberIssue(Devices device, string issueType, int missingClosuresNumber)
        {

            if (device != null) LogHelper.LogInfo("Creating ISSUE: " + issueType + " for Device: " + device.DeviceId.ToString());
            Issues issue = new Issues(unitOfWork);
            issue.IssueTypeId = unitOfWork.GetObjectByKey<IssueTypes>(issueType);
            issue.DeviceId = device;
            issue.OpenTime = DateTime.Now;
            issue.Description = $"Missing closure number: {missingClosuresNumber}";
            unitOfWork.CommitChanges();
            return issue;
        }
        /// <summary>
        /// Exact text match on the description, over issues of any state.
        /// </summary>
        private Issues FindMZRIssue(Devices device, int missingClosureNumber, string issueType)
        {
            // Matches the whole description, so number 12 does not match issue 123. This lookup
            // ignores close state, so a closed issue stops a new one from being created.
            return unitOfWork.FindObject<Issues>(CriteriaOperator.Parse("DeviceId = ? AND IssueTypeId.IssueTypeId = ? AND Description = ?", device, issueType, $"Missing closure number: {missingClosureNumber}"));
        }
        /// <summary>
        /// Closes open or suspended issues of the type whose description names exactly this closure
        /// number.
        /// </summary>
        public void CloseOpenIssuesByClosureNumber(Devices device, string issueType, int closureNumber)
        {
            XPCollection<Issues> issues = new XPCollection<Issues>(unitOfWork);
            issues.Criteria = CriteriaOperator.Parse("DeviceId = ? AND (CloseTime IS NULL OR CloseType = 'S') AND IssueTypeId.IssueTypeId = ? AND Description = ?", device, issueType, $"Missing closure number: {closureNumber}");
            foreach (Issues issue in issues)
                CloseIssue(issue);
        }


        /// <summary>
        /// Prevents a second open or suspended issue of the same type for the device; an existing
        /// one is left unchanged.
        /// </summary>
        public void CreateIssueIfNotExists(Devices device, string issueType)
        {
            Issues issue = FindOpenOrSuspendedIssue(device, issueType);
            if (issue == null)
            {
                issue = CreateIssue(device, issueType);
            }
        }

        /// <summary>
        /// Only NFV has an upgrade: the found issue's type becomes EFV. Changes are committed even
        /// when no issue is found.
        /// </summary>
        public void UpgradeIssue(Devices device, string issueType)
        {
            Issues issue = FindOpenOrSuspendedIssue(device, issueType);
            if (issue != null)
            {
                switch (issueType)
                {
                    case ISSUE_EXPIRING_FISCAL_VISIT:
                        issue.IssueTypeId = unitOfWork.FindObject<IssueTypes>(CriteriaOperator.Parse(" IssueTypeId = ?", ISSUE_EXPIRED_FISCAL_VISIT));
                        break;
                }
            }
            unitOfWork.CommitChanges();
        }

        /// <summary>
        /// Open means no close time; CloseType 'S' also matches, whether or not a close time is
        /// set.
        /// </summary>
        private Issues FindOpenOrSuspendedIssue(Devices device, string issueType)
        {
            return unitOfWork.FindObject<Issues>(CriteriaOperator.Parse("DeviceId = ? and (CloseTime IS NULL OR CloseType='S') AND IssueTypeId.IssueTypeId = ?", device, issueType));
        }
        private Issues CreateIssue(Devices device, string issueType)
        {
            return CreateIssue(device, issueType, null);
        }
        /// <summary>
        /// Links the file, which keeps the file out of later corrupted-file queries.
        /// </summary>
        private Issues CreateIssue(Devices device, string issueType, DeviceFiles deviceFile)
        {
            return CreateIssue(device, issueType, deviceFile, null, null);
        }
        /// <summary>
        /// Logs against the device, else the company, else the type alone, then builds the issue
        /// and commits it. With a file, the subject is its name; the description takes the result
        /// code and text, and for a COR file the corruption notes replace them.
        /// </summary>
        private Issues CreateIssue(Devices device, string issueType, DeviceFiles deviceFile, AEDeviceDayHeaders aeDeviceDayHeader, Companies company)
        {
            if (device != null) LogHelper.LogInfo("Creating ISSUE: " + issueType + " for Device: " + device.DeviceId.ToString());
            else if (company != null) LogHelper.LogInfo("Creating ISSUE: " + issueType + " for Company: " + company.CompanyId.ToString());
            else LogHelper.LogInfo("Creating ISSUE: " + issueType);
            Issues issue = new Issues(unitOfWork);
            issue.IssueTypeId = unitOfWork.GetObjectByKey<IssueTypes>(issueType);
            issue.DeviceId = device;
            issue.OpenTime = DateTime.Now;
            if (deviceFile != null)
            {
                issue.Subject = deviceFile.FileName;
                if (deviceFile.ResultCode != null)
                    issue.Description = $"[{deviceFile.ResultCode}] {deviceFile.ResultDescription}";
                if (deviceFile.FileStatus == ISSUE_FILES_CORRUPTED)
                    issue.Description = $"File Corrupted ERROR: " + deviceFile.Notes;

                issue.DeviceFileId = deviceFile;
            }
            issue.AEDeviceDayHeaderId = aeDeviceDayHeader;
            issue.CompanyId = company;
            unitOfWork.CommitChanges();
            return issue;
        }

        /// <summary>
        /// Matches only issues without a close time, a narrower set than FindOpenOrSuspendedIssue,
        /// which also takes CloseType 'S'.
        /// </summary>
        public void CloseOpenIssuesByType(Devices device, string issueType)
        {
            XPCollection<Issues> issues = new XPCollection<Issues>(unitOfWork);
            issues.Criteria = CriteriaOperator.Parse("DeviceId = ? and CloseTime IS NULL AND IssueTypeId.IssueTypeId == ?", device, issueType);
            foreach (Issues issue in issues)
                CloseIssue(issue);
        }
        /// <summary>
        /// Commits each close separately, so a failure midway through a loop keeps the closes
        /// already made.
        /// </summary>
        private void CloseIssue(Issues issue)
        {
            LogHelper.LogInfo("Closing ISSUE: " + issue.IssueTypeId.Name);

            issue.CloseTime = DateTime.Now;
            issue.CloseReason = "AUTO";
            issue.CloseType = 'A';
            unitOfWork.CommitChanges();
        }

        /// <summary>
        /// Company-level counterpart of the device version, with the same one-open-issue rule.
        /// </summary>
        public void CreateIssueIfNotExists(Companies company, string issueType)
        {
            Issues issue = FindOpenOrSuspendedIssue(company, issueType);
            if (issue == null)
            {
                issue = CreateIssue(null, issueType, null, null, company);
            }
        }

        private Issues FindOpenOrSuspendedIssue(Companies company, string issueType)
        {
            return unitOfWork.FindObject<Issues>(CriteriaOperator.Parse("CompanyId = ? and (CloseTime IS NULL OR CloseType='S') AND IssueTypeId.IssueTypeId = ?", company, issueType));
        }


        /// <summary>
        /// Same narrower match as the device version: close time must be null.
        /// </summary>
        public void CloseOpenIssuesByType(Companies company, string issueType)
        {
            XPCollection<Issues> issues = new XPCollection<Issues>(unitOfWork);
            issues.Criteria = CriteriaOperator.Parse("CompanyId = ? and CloseTime IS NULL AND IssueTypeId.IssueTypeId == ?", company, issueType);
            foreach (Issues issue in issues)
                CloseIssue(issue);
        }

        /// <summary>
        /// Opens AE2 for each company whose AE password was changed more than 80 days ago and has
        /// no open AE1. A null change time makes the comparison false, so AE2 is closed, as it is
        /// while AE1 is open.
        /// </summary>
        public void CheckAEPasswordExpireTime()
        {
            XPCollection<Companies> companies = new XPCollection<Companies>(unitOfWork);
            foreach (var company in companies)
            {
                Issues issue = company.IssuesCollection.FirstOrDefault(i => i.CloseTime == null && i.IssueTypeId.IssueTypeId == ISSUE_AE_INVALID_CREDENTIALS);
                if (company.AEPasswordModifyTime?.AddDays(80) < DateTime.Now && issue == null)
                    CreateIssueIfNotExists(company, ISSUE_AE_PASS_WILL_EXPIRE);
                else
                    CloseOpenIssuesByType(company, ISSUE_AE_PASS_WILL_EXPIRE);
            }

        }
        public bool CheckSerialNumber(Devices device, string serialNumber)
        {
            // Reloads the device by key so the comparison and the issue use this unit of work's
            // copy.
            device = unitOfWork.GetObjectByKey<Devices>(device.DeviceId);
            if (device.SerialNumber != serialNumber)
            {
                CreateIssueIfNotExists(device, ISSUE_SN_MISMATCH);
                return false;
            }
            else
            {
                CloseOpenIssuesByType(device, ISSUE_SN_MISMATCH);
                return true;
            }
        }

        /// <summary>
        /// Writes one ApplicationLog row and commits it at once, along with any other pending
        /// changes in the shared unit of work.
        /// </summary>
        public void SaveLogToDatabase(string operationId, string dataType, string message, byte level)
        {
            ApplicationLog applicationLog = new ApplicationLog(unitOfWork);
            applicationLog.OperationId = operationId;
            applicationLog.ApplicationLogType = dataType;
            applicationLog.CreateTime = DateTime.Now;
            applicationLog.Text = message;
            applicationLog.Level = level;

            unitOfWork.CommitChanges();
        }
    }
}
