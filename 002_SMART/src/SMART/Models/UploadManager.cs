using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using SMART.Models.RT;
using SMART.Models.FP;
using System.Globalization;
using System.Data.SqlClient;
using SMART.Alerts;
using SMART.AlertsService;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using SMART.Models.Custom.PrinterRT;
using SMART.Models.RTServerStatusResponse;
using SMART.Models.Custom.RTServer;
using SMART.Models.Lottery;
using SMART.Models.LotteryResult;

namespace SMART.Models
{
    public class UploadManager
    {
        /// <summary>
        /// Default-constructed IssueManager used here only for the serial-number comparison in
        /// UploadFile; FinalizeUpload builds its own instance bound to the unit of work instead.
        /// </summary>
        private IssueManager issueManager = new IssueManager();
        /// <summary>
        /// Every exception raised inside, including those from the helpers it calls, is caught at
        /// the end and logged, so a caller never sees a failure. Changes already made to unitOfWork
        /// before a failure are not rolled back here and are kept if the caller commits. The device
        /// must not be null, since the catch block reads its id.
        /// </summary>
        public void UploadFile(DeviceFile file, SMART.DataLayer.DevMon.Devices device, string serialNumber, UnitOfWork unitOfWork)
        {
            try
            {
                // A file counts as empty only when both name and content are missing; a name with
                // no content passes, and later steps decide what to do with a null FileContent
                // (the VAT branch logs it and creates no day records).
                if (file == null || (String.IsNullOrEmpty(file.FileName) && String.IsNullOrEmpty(file.FileContent)))
                    throw new Exception("The file is null or empty");

                // With no serial number reported, the stored one is neither checked nor changed. A
                // device with no stored serial adopts the reported one; otherwise a mismatch stops
                // the whole upload before anything is stored, and only the log entry remains.
                if (!String.IsNullOrEmpty(serialNumber))
                {      
                    if (String.IsNullOrEmpty(device.SerialNumber) == true)
                    {
                        device.SerialNumber = serialNumber;
                    }
                    else if(issueManager.CheckSerialNumber(device, serialNumber) == false)
                     {
                        throw new Exception(String.Format("Identified a different Serial Number. Found {0}, Expected {1}", device.SerialNumber, serialNumber));
                    }
                    
                }

                switch (file.FileType)
                {
                    // ATT only stamps the activation date on an existing RT status row; if the
                    // device has none, FindObject returns null and the assignment throws, which
                    // ends in the log. The ATT file itself is not stored as a DeviceFiles row.
                    case "ATT":
                        RTDeviceStatus rtDeviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
                        rtDeviceStatus.RTActivationDate = file.CreateTime;
                        break;
                }

                // Axon VAT files have their result content cleaned before it is stored, so the
                // stored ResultFileContent never holds the "<<n_ID.XML>>" markers. A file with no
                // result yet has nothing to clean.
                if (device.ProductId.ProducerId.Code.ToUpper() == "AXN" && file.FileType == "VAT" && file.ResultFileContent != null)  SanitizeAxonVatDeviceFile(file);

                // Stays null for file types that are not stored in the next step, which keeps them
                // out of the day-VAT branch below.
                DeviceFiles deviceFile = null;

                //Save Data To Database
                if (file.FileType == "VAT" || file.FileType == "LOT" || file.FileType == "ZRP")
                {
                    // VAT, LOT and ZRP files are stored, or updated when the name already exists
                    // for the device, before anything else. For VAT and LOT this also reads the
                    // attached result and sets the transmission status, and the returned row's
                    // IsNewFile tells whether this name was seen before.
                    deviceFile = SaveDeviceFileToDatabase(unitOfWork, device, file);
                }

                // Day headers and VAT rows are created only the first time a VAT file name is
                // stored, so sending the same file again does not duplicate daily totals. A
                // repeated VAT file, like every other type, falls through to the switch in the
                // else branch, which has no VAT case.
                if (file.FileType == "VAT" && deviceFile != null && deviceFile.IsNewFile == true)
                {
                    if (file.FileContent == null)
                    {
                        string message = string.Format("DeviceId: {0},  File Content EMPTY for file: {1}. DeviceDayVat record will not be created.", device.DeviceId, file.FileName);
                        SaveLogToDatabase("UPLOAD_FILE", file.FileType, message, 1);
                    }
                    else if (file.FileContent.Contains("Totali"))
                    {
                        // Content that contains the text "Totali" anywhere is read with the V7
                        // schema, which carries header totals and extra per-rate amounts; anything
                        // else uses the older schema. A null result from either deserializer is
                        // logged and no day records are created, but the DeviceFiles row stays.
                        SMART.Models.DeviceDayVatsV7.DatiCorrispettiviTypeV7 deviceDayVatsV7 = SMART.Models.XmlManager<SMART.Models.DeviceDayVatsV7.DatiCorrispettiviTypeV7>.Deserialize(file.FileContent);
                        if (deviceDayVatsV7 == null)
                        {
                            string message = string.Format("DeviceId: {0},  Unable to deserialize file: {1}. DeviceDayVat record will not be created", device.DeviceId, file.FileName);
                            SaveLogToDatabase("UPLOAD_FILE", file.FileType, message, 1);
                        }
                        else
                        {
                            SaveDeviceVatsV7ToDatabase(unitOfWork, device, deviceDayVatsV7, deviceFile);
                        }

                    }
                    else

                    {
                        SMART.Models.DatiCorrispettiviType deviceDayVats = SMART.Models.XmlManager<SMART.Models.DatiCorrispettiviType>.Deserialize(file.FileContent);
                        if (deviceDayVats == null)
                        {
                            string message = string.Format("DeviceId: {0},  Unable to deserialize file: {1}. DeviceDayVat record will not be created", device.DeviceId, file.FileName);
                            SaveLogToDatabase("UPLOAD_FILE", file.FileType, message, 1);
                        }
                        else
                        {
                            SaveDeviceVatsToDatabase(unitOfWork, device, deviceDayVats, deviceFile);
                        }
                    }
                }
                else
                {
                    // Reached for every type except a newly stored VAT file. ZRP is handled here
                    // after its own row was saved above; the EPS Z-report parser then needs the
                    // day's VAT file, uploaded earlier, to already hold a day header.
                    switch (file.FileType)
                    {
                        case "ZRP":
                            // Only producer EPS has a Z-report parser; for other producers the ZRP
                            // file is stored and nothing more.
                            switch (device.ProductId.ProducerId.Code.ToUpper())
                            {
                                case "EPS":
                                    DeserializeEpsonZReport(unitOfWork, device, file);
                                    break;
                            }
                            break;
                        // RTS files carry the RT status. The parser is picked by producer code,
                        // and for DTR, RCH, AXN and CTM only subfamily RTP is handled, so other
                        // subfamilies produce no update and no log entry.
                        case "RTS":
                            switch (device.ProductId.ProducerId.Code.ToUpper())
                            {
                                case "EPS":
                                    LogHelper.LogInfo("[" + device.DeviceId + "] Deserializing file:" + file.FileName);
                                    // A null deserialization result is turned into an exception
                                    // carrying the device id, so the failure is logged with that
                                    // id.
                                    SMART.Models.RT.RTStatusResponse rtStatus = SMART.Models.XmlManager<SMART.Models.RT.RTStatusResponse>.Deserialize(file.FileContent);
                                    if (rtStatus == null) throw new Exception(string.Format("[{0}] Unable to deserializing file!", device.DeviceId));
                                    SaveEpsonRTStatusToDatabase(unitOfWork, device, rtStatus, file);
                                    break;
                                case "DTR":
                                    switch (device.ProductId.ProductSubfamilyId.Code)
                                    {
                                        case "RTP":
                                            DitronRTStatusResponse rtStatus2 = SMART.Models.XmlManager<DitronRTStatusResponse>.Deserialize(file.FileContent);
                                            SaveDitronRTStatusToDatabase(unitOfWork, device, rtStatus2, file);
                                            break;
                                    }
                                    break;
                                case "RCH":
                                    switch (device.ProductId.ProductSubfamilyId.Code)
                                    {
                                        case "RTP":
                                            RCHResponse rtStatus3 = SMART.Models.XmlManager<RCHResponse>.Deserialize(file.FileContent);
                                            SaveRCHRTStatusToDatabase(unitOfWork, device, rtStatus3, file);
                                            break;
                                    }
                                    break;
                                case "AXN":
                                    switch (device.ProductId.ProductSubfamilyId.Code)
                                    {
                                        case "RTP":
                                            // The AXN status file also carries FP status, VAT
                                            // rates and department data, all written by
                                            // SaveAxonRTStatusToDatabase in the same pass.
                                            AxonRTStatus rtStatus4 = SMART.Models.XmlManager<AxonRTStatus>.Deserialize(file.FileContent);
                                            if (rtStatus4 == null) throw new Exception(string.Format("[{0}] Unable to deserializing file!", device.DeviceId));
                                            SaveAxonRTStatusToDatabase(unitOfWork, device, rtStatus4, file);
                                            break;
                                    }
                                    break;
                                case "CTM":
                                    switch (device.ProductId.ProductSubfamilyId.Code)
                                    {
                                        case "RTP":
                                            // ManageCustomResponse throws on a missing response
                                            // node or on success="false", so a failed printer
                                            // reply is logged and never stored as status.
                                            ManageCustomResponse(file.FileContent, device.DeviceId);
                                            CustomRTPrinterRTStatus rtStatus5 = SMART.Models.XmlManager<CustomRTPrinterRTStatus>.Deserialize(file.FileContent);
                                            if (rtStatus5 == null) throw new Exception(string.Format("[{0}] Unable to deserializing file!", device.DeviceId));
                                            SaveCustomRTStatusToDatabase(unitOfWork, device, rtStatus5, file);
                                            break;
                                    }
                                    break;
                            }
                            break;
                        // FPS carries the fiscal printer status. For producer CTM, subfamily RTP
                        // sends XML that is validated first, while subfamily RTS sends JSON that
                        // is read directly.
                        case "FPS":
                            switch (device.ProductId.ProducerId.Code.ToUpper())
                            {
                                case "EPS":
                                    // The EPS FP writer reads RTClosuresCount from the device's RT
                                    // status row, so an RTS upload must have created that row
                                    // first.
                                    SMART.Models.FP.FPStatusResponse fpStatus = SMART.Models.XmlManager<SMART.Models.FP.FPStatusResponse>.Deserialize(file.FileContent);
                                    SaveFPStatusToDatabase(unitOfWork, device, fpStatus, file);
                                    break;
                                case "RCH":
                                    RCHResponse rchResponse = SMART.Models.XmlManager<RCHResponse>.Deserialize(file.FileContent);
                                    SaveRCHFPStatusToDatabase(unitOfWork, device, rchResponse, file);
                                    break;
                                case "DTR":
                                    DitronFPStatusResponse dtrResponse = SMART.Models.XmlManager<DitronFPStatusResponse>.Deserialize(file.FileContent);
                                    SaveDitronFPStatusToDatabase(unitOfWork, device, dtrResponse, file);
                                    break;
                                case "TSH":
                                    ToshibaFPStatusResponse tosResponse = SMART.Models.XmlManager<ToshibaFPStatusResponse>.Deserialize(file.FileContent);
                                    SaveToshibaFPStatusToDatabase(unitOfWork, device, tosResponse, file);
                                    break;
                                case "CTM":
                                    switch (device.ProductId.ProductSubfamilyId.Code)
                                    {
                                        case "RTP":
                                            ManageCustomResponse(file.FileContent, device.DeviceId);
                                            // SaveCustomFPStatusToDatabase re-reads the stored raw
                                            // RT status XML, so it depends on an earlier CTM RTS
                                            // upload for the same device.
                                            CustomRTPrinterFPStatusResponse customResponse = SMART.Models.XmlManager<CustomRTPrinterFPStatusResponse>.Deserialize(file.FileContent);
                                            if (customResponse == null) throw new Exception(string.Format("[{0}] Unable to deserializing file!", device.DeviceId));
                                            SaveCustomFPStatusToDatabase(unitOfWork, device, customResponse, file);
                                            break;
                                        case "RTS":
                                            CustomRTServerFPStatus customServerResponse = JsonConvert.DeserializeObject<CustomRTServerFPStatus>(file.FileContent);
                                            SaveCustomServerFPStatusToDatabase(unitOfWork, device, customServerResponse, file);
                                            break;
                                    }
                                    break;
                            }
                            break;

                        // CRS lists the cash registers behind a server device; both writers make
                        // the device's register rows match the file, deleting any that are not
                        // listed.
                        case "CRS":
                            switch (device.ProductId.ProducerId.Code.ToUpper())
                            {
                                case "EPS":
                                    List<CashRegisterStatusResponse> crStatusList = GetCRStatusFromFile(file);
                                    SaveCRStatusToDatabase(unitOfWork, device, crStatusList, file);
                                    break;
                                case "CTM":
                                    // The JSON reply feeds two steps in order: the server's own RT
                                    // status first, which throws on a non-zero responseCode and so
                                    // also skips the register update, then the register list.
                                    CustomRTServerStatusResponse crStatus = JsonConvert.DeserializeObject<CustomRTServerStatusResponse>(file.FileContent);
                                    SaveCustomServerRTStatus(unitOfWork, device, crStatus);
                                    
                                    SaveCustomRTCRStatusToDatabase(unitOfWork, device, crStatus, file);
                                    break;
                            }
                            break;
                        // DVT and DDP carry one VAT rate or one department per call, in a format
                        // that differs by producer. These writers catch and log their own errors,
                        // so a bad entry never reaches the catch at the end of this method.
                        case "DVT":
                            switch (device.ProductId.ProducerId.Code.ToUpper())
                            {
                                case "EPS":
                                    SaveEpsonDeviceVat(unitOfWork, file.FileContent, device);
                                    break;
                                case "DTR":
                                    SaveDitronDeviceVat(unitOfWork, file.FileContent, device);
                                    break;
                                case "CTM":
                                    SaveCustomDeviceVat(unitOfWork, file.FileContent, device);
                                    break;
                            }
                            break;
                        case "DDP":
                            switch (device.ProductId.ProducerId.Code.ToUpper())
                            {
                                case "EPS":
                                    SaveEpsonDeviceDepartment(unitOfWork, file.FileContent, device);
                                    break;
                                case "DTR":
                                    SaveDitronDeviceDepartment(unitOfWork, file.FileContent, device);
                                    break;
                                case "CTM":
                                    SaveCustomDeviceDepartment(unitOfWork, file.FileContent, device);
                                    break;
                            }
                            break;
                        // DVR holds daily-closure transmission results for DTR devices; it updates
                        // existing day files matched by closure number and does not store a new
                        // file.
                        case "DVR":
                            switch (device.ProductId.ProducerId.Code.ToUpper())
                            {
                                case "DTR":
                                    UpdateDitronDeviceDayVatsResult(unitOfWork, device, file.FileContent);
                                    break;
                            }
                            break;
                        // RPT is only stored; SaveDeviceFileToDatabase copies its ResultCode and
                        // ResultDescription.
                        case "RPT":
                            SaveDeviceFileToDatabase(unitOfWork, device, file);
                            break;
                    }
                }



            }
            catch (Exception ex)
            {
                // The log entry carries the stack trace and the full file content; file may be
                // null here, hence the null-conditional reads.
                string message = string.Format("DeviceId: {0}, {1}. {2}", device.DeviceId, ex.Message, ex.StackTrace);
                SaveLogToDatabase("UPLOAD_FILE", file?.FileType, message  + "FileContent : " + file?.FileContent, 1);
            }
        }

        /// <summary>
        /// Reads one department from a fixed-width reply: the first two characters give the
        /// description length n, the description starts at index 4, then three 9-digit amounts in
        /// hundredths, a 2-digit VAT index and a 2-digit department index. With n = 10 the price
        /// starts at index 14, the VAT index at 41 and the department index at 43; an amount of
        /// 000012500 becomes 125.00. Empty input throws, and a reply too short for these positions
        /// throws from Substring.
        /// </summary>
        private void SaveCustomDeviceDepartment(UnitOfWork unitOfWork, string printerResponse, SMART.DataLayer.DevMon.Devices device)
        {
            if (String.IsNullOrEmpty(printerResponse)) throw new Exception("SaveDeviceDepartmentDitron.Response: " + printerResponse);

            string deptGroup = printerResponse.Substring(0, 4);
            int descLength = Convert.ToInt32(printerResponse.Substring(0, 2));
            string description = printerResponse.Substring(4, descLength);
            decimal price = Convert.ToDecimal(printerResponse.Substring(4 + descLength, 9))/100;
            decimal totalValue = Convert.ToDecimal(printerResponse.Substring(4 + descLength + 9, 9))/100;
            decimal quantity = Convert.ToDecimal(printerResponse.Substring(4 + descLength + 18, 9))/100;
            int vatIndex = Convert.ToInt32(printerResponse.Substring(4 + descLength + 27, 2));
            int departmentIndex = Convert.ToInt32(printerResponse.Substring(4 + descLength + 29, 2));
            if (vatIndex == -1)
            {
                return;
            }
            // A VAT index of -1, or a department index the store's brand does not list, leaves the
            // device's departments unchanged. The device row is found through the brand department
            // it points to and created when missing.
            Departments refDepartment = device.StoreId.BrandId.DepartmentsCollection.FirstOrDefault(x => x.DepartmentIndex == departmentIndex);
            if (refDepartment == null) return;
            DeviceDepartments deviceDepartment = device.DeviceDepartmentsCollection.FirstOrDefault(x => x.DepartmentId == refDepartment);
            if (deviceDepartment == null)
            {
                deviceDepartment = new DeviceDepartments(unitOfWork);
                deviceDepartment.DepartmentId = refDepartment;
                deviceDepartment.DeviceId = device;
            }
            deviceDepartment.DepartmentIndex = departmentIndex;
            deviceDepartment.DepartmentName = description;
            deviceDepartment.VatIndex = vatIndex;

            // The VAT index is translated through the producer's mapping table before the Vats
            // lookup; see GetProducerVatId.
            int producerVatId = GetProducerVatId(unitOfWork, device, vatIndex);
            deviceDepartment.VatId = unitOfWork.GetObjectByKey<Vats>(producerVatId);
        }

        /// <summary>
        /// Stores the TSH fiscal printer status. The use percentage is derived from total and free
        /// journal space: total 1000 and free 250 give 100 × 750 / 1000 = 75. The
        /// available-closures figure is set to null for this producer.
        /// </summary>
        private void SaveToshibaFPStatusToDatabase(UnitOfWork unitofWork, SMART.DataLayer.DevMon.Devices device, ToshibaFPStatusResponse fpStatus, DeviceFile file)
        {
            FPDeviceStatus fpDeviceStatus = unitofWork.FindObject<FPDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            if (fpDeviceStatus == null)
            {
                fpDeviceStatus = new FPDeviceStatus(unitofWork);
                fpDeviceStatus.DeviceId = device;
            }

            fpDeviceStatus.ReadTime = DateTime.Now;
            fpDeviceStatus.FpRawStatusValue = file.FileContent;
            fpDeviceStatus.DGFESize = (short)fpStatus.DGFETotalSpace;
            fpDeviceStatus.DGFEUsePercentage = (short)(100 * (fpStatus.DGFETotalSpace - fpStatus.DGFEFreeSpace) / fpStatus.DGFETotalSpace);
            fpDeviceStatus.DGFEAvailableClosures = null;
        }

        /// <summary>
        /// Cuts a DGFE string at fixed positions with no validation; input shorter than nine
        /// characters throws from Substring. For "AB0451201": Operator "AB", EJStatus "0",
        /// EJPercentageUtilisation "45", EJCardSequenceNumber "12", Size "0", NU "1".
        /// </summary>
        private RTDGFEStatus DecodeDGFEStatus(string dgfeInfo)
        {
            // Total lenght for field “DGFE” is of 9 characters.
            // char (1 a 2) - gestore D.G.F.E.
            // char (3) - stato mezzi di conservazione
            // char (4 - 5) - percentuale utilizzo E.J.
            // char (6 - 7) - progressivo scheda E.J.
            // char (8) - dimensione del D.G.F.E.
            RTDGFEStatus dgfeStatus = new RTDGFEStatus();
            dgfeStatus.Operator = dgfeInfo.Substring(0, 2);
            dgfeStatus.EJStatus = dgfeInfo.Substring(2, 1);
            dgfeStatus.EJPercentageUtilisation = dgfeInfo.Substring(3, 2);
            dgfeStatus.EJCardSequenceNumber = dgfeInfo.Substring(5, 2);
            dgfeStatus.Size = dgfeInfo.Substring(7, 1);
            dgfeStatus.NU = dgfeInfo.Substring(8, 1);

            return dgfeStatus;
        }

        /// <summary>
        /// Copies grand totals from an EPS Z-report text into the day header of the matching VAT
        /// file. That file is found by replacing "ZREPORT.txt" with "CORRISP.xml" in this file's
        /// name, matched by name only and not by device; if it or its header is missing, nothing
        /// happens. It commits the unit of work itself, which also commits every change made
        /// earlier in the same upload.
        /// </summary>
        private void DeserializeEpsonZReport(UnitOfWork unitofWork, SMART.DataLayer.DevMon.Devices device, DeviceFile deviceFile)
        {
            string fileContent = deviceFile.FileContent;
            DeviceFiles fileVat = unitofWork.FindObject<DeviceFiles>(CriteriaOperator.Parse("FileName = ?", deviceFile.FileName.Replace("ZREPORT.txt", "CORRISP.xml")));
            if (fileVat == null) return;
            DeviceDayHeaders deviceDayHeader = fileVat.DeviceDayHeadersCollection.FirstOrDefault();
            if (deviceDayHeader == null) return;

            CultureInfo cultureInfo = new CultureInfo("IT"); //In italy we use "," instead of "."
            // Lines are split on '\n' only; a trailing '\r' from CRLF text does not stop parsing
            // because NumberStyles.Number allows trailing white space, and the it culture reads
            // "1.234,56" as 1234.56.
            string[] lines = fileContent.Split('\n');
            foreach (string line in lines)
            {
                // The generic "GRAN TOTALE" test must stay last: every other label starts with it,
                // so tested first it would take those lines and leave text such as "VENDITE 12,00"
                // to decimal.Parse, which throws. "RESO MERCE" and "RESI" both set the returns
                // total, a label seen twice keeps its last value, and a label followed by an
                // unreadable number throws into UploadFile's catch.
                if (line.StartsWith("GRAN TOTALE VENDITE"))
                {
                    string salesGrandTotalStr = line.Replace("GRAN TOTALE VENDITE", "");
                    deviceDayHeader.SalesGrandTotal = decimal.Parse(salesGrandTotalStr, NumberStyles.Number, cultureInfo);
                }
                else if (line.StartsWith("GRAN TOTALE RESO MERCE"))
                {
                    string returnsGrandTotalStr = line.Replace("GRAN TOTALE RESO MERCE", "");
                    deviceDayHeader.ReturnsGrandTotal = decimal.Parse(returnsGrandTotalStr, NumberStyles.Number, cultureInfo);
                }
                else if (line.StartsWith("GRAN TOTALE RESI"))
                {
                    string returnsGrandTotalStr = line.Replace("GRAN TOTALE RESI", "");
                    deviceDayHeader.ReturnsGrandTotal = decimal.Parse(returnsGrandTotalStr, NumberStyles.Number, cultureInfo);
                }
                else if (line.StartsWith("GRAN TOTALE ANNULLAMENTI"))
                {
                    string voidsGrandTotalStr = line.Replace("GRAN TOTALE ANNULLAMENTI", "");
                    deviceDayHeader.VoidsGrandTotal = decimal.Parse(voidsGrandTotalStr, NumberStyles.Number, cultureInfo);
                }
                else if (line.StartsWith("GRAN TOTALE"))
                {
                    string salesGrandTotalStr = line.Replace("GRAN TOTALE", "");
                    deviceDayHeader.SalesGrandTotal = decimal.Parse(salesGrandTotalStr, NumberStyles.Number, cultureInfo);
                }
            }
            unitofWork.CommitChanges();
        }

        /// <summary>
        /// Removes every marker matching "&lt;&lt;digits_ID.XML&gt;&gt;", then trailing 'K'
        /// characters, then trailing 'O' characters, in that order. For
        /// "&lt;&lt;12_ID.XML&gt;&gt;&lt;x/&gt;OK" the regex removes the marker, TrimEnd('K') the
        /// final K and TrimEnd('O') the O, leaving "&lt;x/&gt;". TrimEnd removes whole runs, so
        /// several trailing Ks, then several trailing Os, all go.
        /// </summary>
        private void SanitizeAxonVatDeviceFile(DeviceFile file)
        {
            file.ResultFileContent = Regex.Replace(file.ResultFileContent, "<<[0-9]+_ID\\.XML>>", "").TrimEnd('K').TrimEnd('O');
        }

        /// <summary>
        /// Validates a CTM printer XML reply and returns nothing; it throws so that the caller
        /// stops before deserializing. The response node is the first infoResp element anywhere in
        /// the document, or failing that the first response element. It throws when neither exists,
        /// when the node lacks a success attribute, or when success is exactly "false", adding the
        /// status attribute to the message when present; any other success value passes. Null or
        /// malformed content fails in LoadXml.
        /// </summary>
        private void ManageCustomResponse(string fileContent, int deviceId)
        {
            if (fileContent == "") throw new Exception("The fiscal printer returned an empty response");
            string success = "";
            string returnStatus = "";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(fileContent);
            var responseNode = xmlDoc.DocumentElement.SelectSingleNode("//infoResp") == null ? xmlDoc.DocumentElement.SelectSingleNode("//response") : xmlDoc.DocumentElement.SelectSingleNode("//infoResp");
            if (responseNode == null || responseNode.Attributes["success"] == null)
            {
                LogHelper.LogDebug(String.Format("[{0}] Request XML Response", deviceId) + fileContent);
                throw new Exception("Response node was not found in the fiscal printer response");
            }
            success = responseNode.Attributes["success"].InnerText;
            if (success == "false")
            {
                if (responseNode.Attributes["status"] != null) returnStatus = responseNode.Attributes["status"].InnerText;
                LogHelper.LogDebug(String.Format("[{0}] Request XML Response", deviceId) + fileContent);
                throw new Exception("The request failed with error code" + returnStatus);
            }

        }
        /// <summary>
        /// Maps a CTM printer RT status into the device's RT status row, setting RTType to 'R'.
        /// Values outside the listed cases keep the previous field: an fpuState other than "IN
        /// SERVIZIO" or "DISATTIVA" leaves main and sub status as they were.
        /// </summary>
        private void SaveCustomRTStatusToDatabase(UnitOfWork unitOfWork, DataLayer.DevMon.Devices device, CustomRTPrinterRTStatus rtStatus, DeviceFile file)
        {
            LogHelper.LogInfo(String.Format("[{0}] SavingRTStatus file:", device.DeviceId) + file.FileName + ":" + file.FileContent);
            RTDeviceStatus deviceStatus = device.RTDeviceStatusCollection.FirstOrDefault();
            if (deviceStatus == null)
            {
                LogHelper.LogInfo(String.Format("[{0}] Creating New RTStatus entry", device.DeviceId));
                deviceStatus = new RTDeviceStatus(unitOfWork);
                deviceStatus.DeviceId = device;
            }
            else LogHelper.LogInfo(String.Format("[{0}] Updating existing RTStatus entry, vp : {1}", device.DeviceId, deviceStatus.RTNextFiscalVisit));
            // same Time For all Updates   
            var now = DateTime.Now;
            deviceStatus.ReadTime = now;
            deviceStatus.LastReadAttemptTime = now;
            deviceStatus.LastReadResultMessage = "OK";


            deviceStatus.RTRawStatusValue = file.FileContent;
            deviceStatus.RTType = 'R';

            // simulation sets training mode first, then demoMode below overrides it whenever
            // demoMode is "NO" or "SI", so demoMode wins when both are present.
            if (rtStatus.simulation == "NO") deviceStatus.RTTrainingMode = '0';
            else if (rtStatus.simulation == "SI") deviceStatus.RTTrainingMode = '1';


            switch (rtStatus.fpuState)
            {
                case "IN SERVIZIO":
                    deviceStatus.RTMainStatus = "02";
                    deviceStatus.RTSubStatus = "01";
                    break;
                case "DISATTIVA":
                    deviceStatus.RTMainStatus = "01";
                    deviceStatus.RTSubStatus = "15";
                    break;
            }

            // Both expiry dates come from the single certValidTo field, parsed as day/month/year.
            deviceStatus.RTExpiryCD = Utils.ConvertStringToDateTime(rtStatus.certValidTo, "dd/MM/yyyy");
            deviceStatus.RTExpiryCA = Utils.ConvertStringToDateTime(rtStatus.certValidTo, "dd/MM/yyyy");

            switch (rtStatus.demoMode)
            {
                case "NO":
                    deviceStatus.RTTrainingMode = '0';
                    break;
                case "SI":
                    deviceStatus.RTTrainingMode = '1';
                    break;
            }

            ParseCustomRTStatusLogicState(deviceStatus, rtStatus.logicState);
        }
        /// <summary>
        /// Reads one flag at index 36, the 37th character of logicState: '1' sets RTNoWorkingPeriod
        /// and '0' clears it. A null string, one shorter than 38 characters, or any other character
        /// leaves the stored flag as it was.
        /// </summary>
        private void ParseCustomRTStatusLogicState(RTDeviceStatus deviceStatus, string logicState)
        {
            if (logicState == null)
                return;
            if (logicState.Length >= 38)
            {
                char c = logicState[36];
                if (c == '1')
                    deviceStatus.RTNoWorkingPeriod = true;
                else if (c == '0')
                    deviceStatus.RTNoWorkingPeriod = false;
            }

        }
        /// <summary>
        /// Writes a CTM printer FP status and also needs the device's RT status row, whose stored
        /// raw RT XML is deserialized again to read the journal filling level. With no RT row,
        /// rtDeviceStatus is null and the call throws, so an RTS upload for the device must come
        /// first.
        /// </summary>
        private void SaveCustomFPStatusToDatabase(UnitOfWork unitOfWork, DataLayer.DevMon.Devices device, CustomRTPrinterFPStatusResponse fpStatus, DeviceFile file)
        {
            FPDeviceStatus fpDeviceStatus = unitOfWork.FindObject<FPDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            RTDeviceStatus rtDeviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            CustomRTPrinterRTStatus rtStatus = SMART.Models.XmlManager<CustomRTPrinterRTStatus>.Deserialize(rtDeviceStatus.RTRawStatusValue);
            if (fpDeviceStatus == null)
            {
                fpDeviceStatus = new FPDeviceStatus(unitOfWork);
                fpDeviceStatus.DeviceId = device;
            }

            fpDeviceStatus.ReadTime = DateTime.Now;
            fpDeviceStatus.FpRawStatusValue = file.FileContent;
            fpDeviceStatus.CpuRel = fpStatus.addInfo.cpuRel;
            fpDeviceStatus.FpStatus = CreateCustomFPStatusString(fpStatus);


            // latestZAndDGFENumber holds 8 digits: the first four are the last Z number, the last
            // four the card sequence. For "01230002" on firmware whose cpuRel contains K3F or P3N,
            // available closures are 2500 − 123 = 2377 and the sequence is 2; other firmware gets
            // null closures. A value of any other length changes neither field.
            if (fpStatus.addInfo.latestZAndDGFENumber != null && fpStatus.addInfo.latestZAndDGFENumber.Length == 8)
            {
                if (fpStatus.addInfo.cpuRel.Contains("K3F") || fpStatus.addInfo.cpuRel.Contains("P3N"))
                {
                    fpDeviceStatus.DGFEAvailableClosures = 2500 - (Convert.ToInt32(fpStatus.addInfo.latestZAndDGFENumber.Substring(0, 4)));
                }
                else
                    fpDeviceStatus.DGFEAvailableClosures = null;
                fpDeviceStatus.DGFECardSequenceNumber = Convert.ToInt16(fpStatus.addInfo.latestZAndDGFENumber.Substring(4));
            }
            // ejFilling ends in one unit character that is removed before parsing, and any
            // fraction is dropped: "45%" gives 45. Convert.ToDecimal follows the current culture
            // for the decimal separator.
            if (rtStatus.ejFilling != null)
            {
                fpDeviceStatus.DGFEUsePercentage = (Int16)Math.Truncate(Convert.ToDecimal(rtStatus.ejFilling.Remove((rtStatus.ejFilling.Length - 1))));
            }
            // Only the exact text "OK" counts as a healthy fiscal memory ('0'); anything else,
            // including null, is stored as '1'.
            if (fpStatus.addInfo.mfStatus == "OK")
                fpDeviceStatus.MfStatus = '0';
            else fpDeviceStatus.MfStatus = '1';
        }

        /// <summary>
        /// Builds a five-character status code, one position each for printer link or cover, black
        /// box, drawer, fiscal state, and a final 'X'. printerStatus is indexed at positions 0 to
        /// 4, so it needs at least five characters. For printerStatus "00000", drawerStatus "0",
        /// receiptStep other than 2 and fpStatus "000" the result is "0011X".
        /// </summary>
        private string CreateCustomFPStatusString(CustomRTPrinterFPStatusResponse fpStatus)
        {
            string fpStatusStr = "";

            if (fpStatus.addInfo.printerStatus[0] == '1' || fpStatus.addInfo.printerStatus[1] == '1')
                fpStatusStr = fpStatusStr + "3"; //  Periferica Scollegata
            else
                if (fpStatus.addInfo.printerStatus[2] == '1')
                fpStatusStr = fpStatusStr + "2"; //  Sportello Aperto
            else
                fpStatusStr = fpStatusStr + "0";

            if (fpStatus.addInfo.printerStatus[3] == '1')
                fpStatusStr = fpStatusStr + "5"; //  BlackBox coperchio aperto
            else
                if (fpStatus.addInfo.printerStatus[4] == '1')
                fpStatusStr = fpStatusStr + "1"; //  BlackBox quasi pieno
            else
                fpStatusStr = fpStatusStr + "0";

            if (fpStatus.addInfo.drawerStatus == "0")
                fpStatusStr = fpStatusStr + "1"; //  Cassetto Chiuso
            else if (fpStatus.addInfo.drawerStatus == "1")
                fpStatusStr = fpStatusStr + "0"; // Cassetto Aperto
            else fpStatusStr = fpStatusStr + "X";


            // receiptStep 2 takes precedence over fpStatus; fpStatus codes other than "000", "100"
            // and "010" yield 'X'.
            if (fpStatus.addInfo.receiptStep.ToString() == "2") fpStatusStr = fpStatusStr + "3"; //Fiscal Receipt Printed
            else if (fpStatus.addInfo.fpStatus == "000") fpStatusStr = fpStatusStr + "1"; // Fiscal Ok
            else if (fpStatus.addInfo.fpStatus == "100") fpStatusStr = fpStatusStr + "0"; // Carta o giornale di fondo esaurito
            else if (fpStatus.addInfo.fpStatus == "010") fpStatusStr = fpStatusStr + "2"; // Memoria fiscale o DGFE in condizioni critiche.
            else fpStatusStr = fpStatusStr + "X";

            fpStatusStr = fpStatusStr + "X";


            return fpStatusStr;
        }

        /// <summary>
        /// Reads one VAT entry from a CTM printer reply. responseBuf holds a 2-digit VAT index, a
        /// 4-digit rate in hundredths and a 1-digit exemption marker: for "0122001" the index is 1,
        /// the rate digits "2200" give 22 and the marker is 0. A negative index is ignored. Errors
        /// are logged here and not rethrown, so UploadFile carries on.
        /// </summary>
        public void SaveCustomDeviceVat(UnitOfWork unitOfWork, string printerResponse, SMART.DataLayer.DevMon.Devices device)
        {
            try
            {
                SMART.Models.Custom.PrinterRT.CustomRTPrinterRTStatus response = SMART.Models.XmlManager<SMART.Models.Custom.PrinterRT.CustomRTPrinterRTStatus>.Deserialize(printerResponse);
                if (response != null && response.success == true)
                {
                    string responseData = response.addInfo.responseBuf.ToString();
                    if (String.IsNullOrEmpty(responseData)) throw new Exception("SaveDeviceVat.Response: " + printerResponse);
                    int vatIndex = -1;
                    // 99999800000150
                    vatIndex = Convert.ToInt32(responseData.Substring(0, 2));
                    if (vatIndex >= 0)
                    {
                        int vatRate = 0;
                        // int.TryParse leaves 0 when the digits do not parse, so an unreadable
                        // rate is stored as 0 and takes the exemption path below.
                        int.TryParse(responseData.Substring(2, 4), out vatRate);
                        int vatMarker;
                        int.TryParse(responseData.Substring(6, 1), out vatMarker);
                        DeviceVats deviceVat = device.DeviceVatsCollection.FirstOrDefault(x => x.VatIndex == vatIndex);
                        if (deviceVat == null)
                        {
                            deviceVat = new DeviceVats(unitOfWork);
                            deviceVat.DeviceId = device;
                        }

                        deviceVat.VatIndex = vatIndex;
                        deviceVat.VatRate = (decimal)(vatRate / 100);
                        // A zero rate links to the zero-rate Vats row whose exemption code is "N"
                        // plus the marker, so marker 4 looks up "N4"; a non-zero rate links to the
                        // Vats row whose key equals the VAT index. Either way the link is only
                        // replaced when it is missing or its key differs from the index, so an
                        // existing link equal to the index is kept.
                        if (deviceVat.VatRate == 0 && (deviceVat.VatId == null || deviceVat.VatId.VatId != vatIndex))
                        {
                            deviceVat.VatId = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("Rate = ? AND EIVatExemptionCode = ?", 0, String.Format("N{0}", vatMarker)));
                        }
                        else
                        if (deviceVat.VatId == null || deviceVat.VatId.VatId != vatIndex)
                            deviceVat.VatId = unitOfWork.GetObjectByKey<Vats>(vatIndex);

                        device.VatsLastReadTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("SaveDeviceVat", "VAT", message, 1);
            }

        }

        /// <summary>
        /// Same reply layout as SaveCustomDeviceVat but without the exemption marker: every entry,
        /// zero-rate or not, is linked to the Vats row whose key equals the VAT index.
        /// </summary>
        public void SaveCustomRTDeviceVat(UnitOfWork unitOfWork, string printerResponse, SMART.DataLayer.DevMon.Devices device)
        {
            try
            {
                SMART.Models.Custom.PrinterRT.CustomRTPrinterRTStatus response = SMART.Models.XmlManager<SMART.Models.Custom.PrinterRT.CustomRTPrinterRTStatus>.Deserialize(printerResponse);
                if (response != null && response.success == true)
                {

                    string responseData = response.addInfo.responseBuf.ToString();
                    if (String.IsNullOrEmpty(responseData)) throw new Exception("SaveDeviceVat.Response: " + printerResponse);
                    int vatIndex = -1;
                    // 99999800000150
                    vatIndex = Convert.ToInt32(responseData.Substring(0, 2));
                    if (vatIndex >= 0)
                    {
                        int vatRate = 0;
                        int.TryParse(responseData.Substring(2, 4), out vatRate);
                        DeviceVats deviceVat = device.DeviceVatsCollection.FirstOrDefault(x => x.VatIndex == vatIndex);
                        if (deviceVat == null)
                        {
                            deviceVat = new DeviceVats(unitOfWork);
                            deviceVat.DeviceId = device;
                        }

                        deviceVat.VatIndex = vatIndex;
                        deviceVat.VatRate = (decimal)(vatRate / 100);
                        // Query for VatRate = 0 returns two records. 
                        if (deviceVat.VatId == null || deviceVat.VatId.VatId != vatIndex)
                            deviceVat.VatId = unitOfWork.GetObjectByKey<Vats>(vatIndex);

                        device.VatsLastReadTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("SaveDeviceVat", "VAT", message, 1);
            }

        }

        /// <summary>
        /// Stores only the raw reply, read time and firmware version for RCH printers; the DGFE and
        /// fiscal-memory fields keep what they held.
        /// </summary>
        private void SaveRCHFPStatusToDatabase(UnitOfWork unitOfWork, DataLayer.DevMon.Devices device, RCHResponse status, DeviceFile file)
        {
            FPDeviceStatus fpDeviceStatus = device.FPDeviceStatusCollection.FirstOrDefault();
            if (fpDeviceStatus == null)
            {
                fpDeviceStatus = new FPDeviceStatus(unitOfWork);
                fpDeviceStatus.DeviceId = device;
            }

            fpDeviceStatus.ReadTime = DateTime.Now;
            fpDeviceStatus.FpRawStatusValue = file.FileContent;
            fpDeviceStatus.CpuRel = status.FirmwareVS;

        }

        /// <summary>
        /// Fills the DTR printer's FP status. Only the second position of FpStatus carries data,
        /// from GetDitronDGFEStatus, and the others are '-': at 95 percent the string is "-1---".
        /// </summary>
        private void SaveDitronFPStatusToDatabase(UnitOfWork unitOfWork, DataLayer.DevMon.Devices device, DitronFPStatusResponse status, DeviceFile file)
        {
            FPDeviceStatus fpDeviceStatus = device.FPDeviceStatusCollection.FirstOrDefault();
            if (fpDeviceStatus == null)
            {
                fpDeviceStatus = new FPDeviceStatus(unitOfWork);
                fpDeviceStatus.DeviceId = device;
            }

            fpDeviceStatus.ReadTime = DateTime.Now;
            fpDeviceStatus.FpRawStatusValue = file.FileContent;
            fpDeviceStatus.CpuRel = status.CpuRel;

            int dgfeStatus = GetDitronDGFEStatus(status.DGFEPercentage);
            fpDeviceStatus.FpStatus = String.Format("-{0}---", dgfeStatus);
            fpDeviceStatus.DGFEAvailableClosures = Convert.ToInt32(status.DGFEAvailableClosures);
            fpDeviceStatus.MfStatus = Convert.ToChar(status.hasFiscalMemoryError);

        }

        /// <summary>
        /// Maps journal use percentage to a status digit: 90 to 99 gives 1, exactly 100 gives 5,
        /// and everything else gives 0, including values above 100 and text that does not parse,
        /// which TryParse reads as 0.
        /// </summary>
        private int GetDitronDGFEStatus(string DGFEPercentage)
        {
            int dgfepercentage = 0;
            int dgfestatus = 0;
            int.TryParse(DGFEPercentage, out dgfepercentage);
            if (dgfepercentage >= 90 && dgfepercentage < 100)
                dgfestatus = 1;
            else
            if (dgfepercentage == 100)
                dgfestatus = 5;

            return dgfestatus;
        }

        /// <summary>
        /// For CTM server devices only the raw JSON text, read time and firmware version are kept,
        /// and the available-closures figure is set to null.
        /// </summary>
        private void SaveCustomServerFPStatusToDatabase(UnitOfWork unitOfWork, DataLayer.DevMon.Devices device, CustomRTServerFPStatus status, DeviceFile file)
        {
            FPDeviceStatus fpDeviceStatus = device.FPDeviceStatusCollection.FirstOrDefault();
            if (fpDeviceStatus == null)
            {
                fpDeviceStatus = new FPDeviceStatus(unitOfWork);
                fpDeviceStatus.DeviceId = device;
            }

            fpDeviceStatus.ReadTime = DateTime.Now;
            fpDeviceStatus.FpRawStatusValue = file.FileContent;
            fpDeviceStatus.CpuRel = status.responseVerFW;
            fpDeviceStatus.DGFEAvailableClosures = null;
        }

        /// <summary>
        /// Handles only a document with exactly one tillCount element; with none or several it
        /// returns an empty list, and SaveCRStatusToDatabase then deletes every register row of the
        /// device. The Value of each grandchild node, which is the text of a text node and null for
        /// an element, is wrapped as the attribute list of a new tillCount element: text a="1"
        /// b="2" becomes &lt;tillCount a="1" b="2" /&gt;. Entries that fail to deserialize are
        /// skipped.
        /// </summary>
        public List<CashRegisterStatusResponse> GetCRStatusFromFile(DeviceFile file)
        {
            List<CashRegisterStatusResponse> crList = new List<CashRegisterStatusResponse>();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(file.FileContent);

            XmlNodeList tillCountsList = xmlDoc.GetElementsByTagName("tillCount");
            if (tillCountsList.Count == 1)
            {
                XmlNodeList tillCountList = tillCountsList[0].ChildNodes;
                foreach (XmlNode node in tillCountList)
                {
                    foreach (XmlNode attr in node.ChildNodes)
                    {
                        string tillCount = "<tillCount " + attr.Value + " />";
                        SMART.Models.RTServerStatusResponse.CashRegisterStatusResponse newCR = SMART.Models.XmlManager<SMART.Models.RTServerStatusResponse.CashRegisterStatusResponse>.Deserialize(tillCount);
                        if (newCR != null)
                        {
                            crList.Add(newCR);
                        }
                    }
                }
            }

            return crList;
        }


        public CustomRTServerStatusResponse.Arrayresponse GetCustomRTCRStatusFromFile(DeviceFile file)
        {
            CustomRTServerStatusResponse.Arrayresponse crList = new CustomRTServerStatusResponse.Arrayresponse();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(file.FileContent);

            return crList;
        }

        /// <summary>
        /// Records a failed status read in its own session, so it works outside any upload unit of
        /// work and its Save is written at once. A device without an RT row gets one whose ReadTime
        /// is a fixed past date and which holds no status values; an existing row keeps its
        /// ReadTime, so the last successful read time survives. Failures, including an unknown
        /// device id, are only logged.
        /// </summary>
        public void UploadError(int deviceId, string errorMessage)
        {

            Session session = null;
            SMART.DataLayer.DevMon.Devices device = null;

            try
            {
                session = XpoHelper.GetNewSession();

                device = session.GetObjectByKey<SMART.DataLayer.DevMon.Devices>(deviceId);
                if (device == null) throw new Exception("The Device Id " + deviceId + " does not exist");

                RTDeviceStatus rtStatus = session.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", deviceId));
                if (rtStatus == null)
                {
                    rtStatus = new RTDeviceStatus(session);
                    rtStatus.DeviceId = device;
                    rtStatus.ReadTime = new DateTime(2000, 1, 1);
                }

                //WA for axon fake errors.
                if (device.ProductId.Name == "AXON Printer" && errorMessage.Contains("Inizializzazione TCPIP UDP fallita! Risposta stato RT PERIODO  INATTIVO"))
                {
                    rtStatus.RTNoWorkingPeriod = true;
                }

                rtStatus.LastReadAttemptTime = DateTime.Now;
                rtStatus.LastReadResultMessage = errorMessage;

                rtStatus.Save();
            }
            catch (Exception ex)
            {
                string message = string.Format("DeviceId: {0}, {1}", deviceId, ex.Message);
                SaveLogToDatabase("DATA_COLLECTOR", "RT_ERR", message, 1);
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Copies the EPS RT status fields from the response's addInfo one to one. Expiry dates are
        /// parsed as yyyyMMdd, while the lottery activation date and next fiscal visit use ddMMyy.
        /// </summary>
        private void SaveEpsonRTStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, SMART.Models.RT.RTStatusResponse rtStatus, DeviceFile deviceFile)
        {
            SMART.Models.RT.responseAddInfo rtStatusAddInfo = rtStatus.Body.response.addInfo;

            RTDeviceStatus rtDeviceStatus = device.RTDeviceStatusCollection.FirstOrDefault();
            if (rtDeviceStatus == null)
            {
                rtDeviceStatus = new RTDeviceStatus(unitOfWork);
                rtDeviceStatus.DeviceId = device;
            }

            // same Time For all Updates   
            var now = DateTime.Now;
            rtDeviceStatus.ReadTime = now;
            rtDeviceStatus.LastReadAttemptTime = now;
            rtDeviceStatus.LastReadResultMessage = "OK";

            rtDeviceStatus.RTRawStatusValue = deviceFile.FileContent;
            rtDeviceStatus.LastCommand = rtStatusAddInfo.lastCommand;
            rtDeviceStatus.RTType = Convert.ToChar(rtStatusAddInfo.rtType);
            rtDeviceStatus.RTMainStatus = rtStatusAddInfo.rtMainStatus;
            rtDeviceStatus.RTSubStatus = rtStatusAddInfo.rtSubStatus;
            rtDeviceStatus.RTDailyOpen = rtStatusAddInfo.rtDailyOpen;
            rtDeviceStatus.RTNoWorkingPeriod = rtStatusAddInfo.rtNoWorkingPeriod;
            rtDeviceStatus.RTFileToSend = rtStatusAddInfo.rtFileToSend;
            rtDeviceStatus.RTOldFileToSend = rtStatusAddInfo.rtOldFileToSend;
            rtDeviceStatus.RTFileRejected = rtStatusAddInfo.rtFileRejected;
            rtDeviceStatus.RTExpiryCD = Utils.ConvertStringToDateTime(rtStatusAddInfo.rtExpiryCD, "yyyyMMdd");
            rtDeviceStatus.RTExpiryCA = Utils.ConvertStringToDateTime(rtStatusAddInfo.rtExpiryCA, "yyyyMMdd");
            rtDeviceStatus.RTTrainingMode = Convert.ToChar(rtStatusAddInfo.rtTrainingMode);


            rtDeviceStatus.RTInstantLotteryActivationDate = Utils.ConvertStringToDateTime(rtStatusAddInfo.rtInstantLotteryActivationDate, "ddMMyy");
            rtDeviceStatus.RTPrinterDateTimeDifferance = rtStatusAddInfo.rtPrinterDateTimeDifferance;
            rtDeviceStatus.RTInstantLotteryAvailableCodesCount = rtStatusAddInfo.rtInstantLotteryAvailableCodesCount;
            rtDeviceStatus.RTInstantLotteryVersion = rtStatusAddInfo.rtInstantLotteryVersion;
            rtDeviceStatus.RTInstantLotteryResultCode = rtStatusAddInfo.rtInstantLotteryResultCode;
            rtDeviceStatus.RTInstantLotterySubErrorResultCode = rtStatusAddInfo.rtInstantLotterySubErrorResultCode;

            rtDeviceStatus.RTVatCodeActivation = rtStatusAddInfo.rtVatCodeActivation;
            rtDeviceStatus.RTClosuresCount = Convert.ToInt32(rtStatusAddInfo.rtClosuresCount);

            // The next fiscal visit only moves forward: a parsed DateTime.MinValue is ignored, and
            // so is a date earlier than the stored one. A later date written from a VAT file's
            // technical-intervention entry is therefore not pulled back by the printer's own
            // value.
            DateTime nextFiscalVisit = Utils.ConvertStringToDateTime(rtStatusAddInfo.rtNextFiscalVisit, "ddMMyy");
            if (nextFiscalVisit != DateTime.MinValue && rtDeviceStatus.RTNextFiscalVisit <= nextFiscalVisit) rtDeviceStatus.RTNextFiscalVisit = nextFiscalVisit;

        }
        private void SaveEpsonRTStatusToDatabaseSQL(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, SMART.Models.RT.RTStatusResponse rtStatus, DeviceFile deviceFile)
        {
            SqlConnection sqlConn = null;
            try
            {
                string strSql = @"
    UPDATE RTDeviceStatus SET 
        ReadTime = @ReadTime, 
        LastReadAttemptTime = @LastReadAttemptTime, 
        LastReadResultMessage = @LastReadResultMessage, 
        RTRawStatusValue = @RTRawStatusValue, 
        LastCommand = @LastCommand, 
        RTType = @RTType, 
        RTMainStatus = @RTMainStatus, 
        RTSubStatus = @RTSubStatus, 
        RTDailyOpen = @RTDailyOpen, 
        RTNoWorkingPeriod = @RTNoWorkingPeriod, 
        RTFileToSend = @RTFileToSend, 
        RTOldFileToSend = @RTOldFileToSend, 
        RTFileRejected = @RTFileRejected, 
        RTExpiryCD = @RTExpiryCD, 
        RTExpiryCA = @RTExpiryCA, 
        RTTrainingMode = @RTTrainingMode 
    WHERE 
        DeviceId = @DeviceId 
 
IF @@ROWCOUNT = 0 
   INSERT INTO RTDeviceStatus (DeviceId, ReadTime, LastReadAttemptTime, LastReadResultMessage, RTRawStatusValue, LastCommand, RTType, RTMainStatus, 
        RTSubStatus, RTDailyOpen, RTNoWorkingPeriod, RTFileToSend, RTOldFileToSend, RTFileRejected, RTExpiryCD, RTExpiryCA, RTTrainingMode) 
    SELECT 
        @DeviceId AS DeviceId, 
        @ReadTime AS ReadTime, 
        @LastReadAttemptTime AS LastReadAttemptTime, 
        @LastReadResultMessage AS LastReadResultMessage, 
        @RTRawStatusValue AS RTRawStatusValue, 
        @LastCommand AS LastCommand, 
        @RTType AS RTType, 
        @RTMainStatus AS RTMainStatus, 
        @RTSubStatus AS RTSubStatus, 
        @RTDailyOpen AS RTDailyOpen, 
        @RTNoWorkingPeriod AS RTNoWorkingPeriod, 
        @RTFileToSend AS RTFileToSend, 
        @RTOldFileToSend AS RTOldFileToSend, 
        @RTFileRejected AS RTFileRejected, 
        @RTExpiryCD AS RTExpiryCD, 
        @RTExpiryCA AS RTExpiryCA, 
        @RTTrainingMode AS RTTrainingMode ";

                DateTime now = DateTime.Now;
                SMART.Models.RT.responseAddInfo rtStatusAddInfo = rtStatus.Body.response.addInfo;


                sqlConn = new SqlConnection(XpoHelper.ConnectionString);
                SqlCommand sqlCommand = new SqlCommand(strSql, sqlConn);

                sqlCommand.Parameters.AddWithValue("@DeviceId", device.DeviceId);
                sqlCommand.Parameters.AddWithValue("@ReadTime", now);
                sqlCommand.Parameters.AddWithValue("@LastReadAttemptTime", now);
                sqlCommand.Parameters.AddWithValue("@LastReadResultMessage", "OK");
                sqlCommand.Parameters.AddWithValue("@RTRawStatusValue", deviceFile.FileContent);
                sqlCommand.Parameters.AddWithValue("@LastCommand", rtStatusAddInfo.lastCommand);
                sqlCommand.Parameters.AddWithValue("@RTType", Convert.ToChar(rtStatusAddInfo.rtType));
                sqlCommand.Parameters.AddWithValue("@RTMainStatus", rtStatusAddInfo.rtMainStatus);
                sqlCommand.Parameters.AddWithValue("@RTSubStatus", rtStatusAddInfo.rtSubStatus);
                sqlCommand.Parameters.AddWithValue("@RTDailyOpen", rtStatusAddInfo.rtDailyOpen);
                sqlCommand.Parameters.AddWithValue("@RTNoWorkingPeriod", rtStatusAddInfo.rtNoWorkingPeriod);
                sqlCommand.Parameters.AddWithValue("@RTFileToSend", rtStatusAddInfo.rtFileToSend);
                sqlCommand.Parameters.AddWithValue("@RTOldFileToSend", rtStatusAddInfo.rtOldFileToSend);
                sqlCommand.Parameters.AddWithValue("@RTFileRejected", rtStatusAddInfo.rtFileRejected);
                sqlCommand.Parameters.AddWithValue("@RTExpiryCD", Utils.ConvertStringToDateTime(rtStatusAddInfo.rtExpiryCD, "yyyyMMdd"));
                sqlCommand.Parameters.AddWithValue("@RTExpiryCA", Utils.ConvertStringToDateTime(rtStatusAddInfo.rtExpiryCA, "yyyyMMdd"));
                sqlCommand.Parameters.AddWithValue("@RTTrainingMode", Convert.ToChar(rtStatusAddInfo.rtTrainingMode));


                sqlConn.Open();
                sqlCommand.ExecuteNonQuery();
          
            }
            finally
            {
                if (sqlConn != null && sqlConn.State != ConnectionState.Closed) sqlConn.Close();
            }
        }

        /// <summary>
        /// Maps an AXN status into the RT row and then writes FP status, VAT rates and departments
        /// from the same object. VAT rates are written before departments because
        /// SaveAxonDeviceDepartments takes each department's VAT link from the device's VAT rows.
        /// </summary>
        private void SaveAxonRTStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, AxonRTStatus rtStatus, DeviceFile deviceFile)
        {
            RTDeviceStatus rtDeviceStatus = device.RTDeviceStatusCollection.FirstOrDefault();
            if (rtDeviceStatus == null)
            {
                rtDeviceStatus = new RTDeviceStatus(unitOfWork);
                rtDeviceStatus.DeviceId = device;
            }

            // same Time For all Updates   
            var now = DateTime.Now;
            rtDeviceStatus.ReadTime = now;
            rtDeviceStatus.LastReadAttemptTime = now;
            rtDeviceStatus.LastReadResultMessage = "OK";
            // Only a null serial is replaced; an empty string stays. UploadFile has already set
            // the serial from the reported value when one was given.
            if (device.SerialNumber == null) device.SerialNumber = rtStatus.Serial_Number_Info;

            // Cleared on every successful AXN read; UploadError sets it again when the device
            // reports the no-working-period error text.
            rtDeviceStatus.RTNoWorkingPeriod = false;
            rtDeviceStatus.RTType = 'R';

            // The tenth character of MFRTStatus decides the status: '0' sets main status 01 and
            // keeps the previous sub status, '1' gives 02/-, '2' gives 01/15 and '3' gives 01/11;
            // any other character changes neither.
            switch (rtStatus.MFRTStatus[9])
            {
                case '0':
                    rtDeviceStatus.RTMainStatus = "01";
                    break;
                case '1':
                    rtDeviceStatus.RTMainStatus = "02";
                    rtDeviceStatus.RTSubStatus = "-";
                    break;
                case '2':
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "15";
                    break;
                case '3':
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "11";
                    break;
            }

            rtDeviceStatus.RTRawStatusValue = deviceFile.FileContent;
            rtDeviceStatus.LastCommand = rtStatus.CmdSent;
            // A non-zero FiscalByte is read as a bit field where 0x02 means the day is open: 3
            // gives open and 1 gives closed. Only when FiscalByte is 0 does the parsed Pstatus
            // value decide.
            if (rtStatus.FiscalByte == 0) rtDeviceStatus.RTDailyOpen = rtStatus.Pstatus.Fiscal.DayOpen;
            else rtDeviceStatus.RTDailyOpen = (rtStatus.FiscalByte & 0x02) != 0;

            // Training mode is character 32 of the fourth '/'-separated field of SetupMessage. A
            // shorter message throws, and the FP, VAT and department steps below are then skipped
            // for this upload.
            if (rtStatus.SetupMessage != null)
            {
                var splittedMessage = rtStatus.SetupMessage.Split('/');
                rtDeviceStatus.RTTrainingMode = splittedMessage[3][32];
            }

            

            SaveAxonFpStatus(unitOfWork, device, rtStatus, deviceFile);
            SaveAxonDeviceVat(unitOfWork, device, rtStatus);
            SaveAxonDeviceDepartments(unitOfWork, device, rtStatus);
        }



        /// <summary>
        /// DGFESDStatus is split on '/': field 0 is the card sequence number and the first
        /// character of field 7 is the fiscal memory status, so at least eight fields are needed.
        /// Firmware and version strings are copied unchanged.
        /// </summary>
        private void SaveAxonFpStatus(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, AxonRTStatus rtStatus, DeviceFile deviceFile)
        {
            FPDeviceStatus fpDeviceStatus = device.FPDeviceStatusCollection.FirstOrDefault();
            if (fpDeviceStatus == null)
            {
                fpDeviceStatus = new FPDeviceStatus(unitOfWork);
                fpDeviceStatus.DeviceId = device;
            }

            string[] subFields = rtStatus.DGFESDStatus.Split('/');
            fpDeviceStatus.MfStatus = subFields[7][0];
            fpDeviceStatus.DGFECardSequenceNumber = Convert.ToInt16(subFields[0]);

            fpDeviceStatus.ReadTime = DateTime.Now;
            fpDeviceStatus.CpuRel = rtStatus.FW_Version_Info;
            fpDeviceStatus.FpRawStatusValue = deviceFile.FileContent;
            fpDeviceStatus.FpMateRel = rtStatus.Versione;

        }

        /// <summary>
        /// Maps a DTR printer's RT status and sets RTType to 'M'. RTStatus comes either as a digit
        /// or as a TM_STATUS_ name; the digits 1 to 5 map to the same pairs as the matching names,
        /// so "4" and "TM_STATUS_COMMISSIONED" both give 02/01. Any unlisted value leaves main and
        /// sub status unchanged.
        /// </summary>
        private void SaveDitronRTStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, DitronRTStatusResponse rtStatus, DeviceFile deviceFile)
        {
            RTDeviceStatus rtDeviceStatus = device.RTDeviceStatusCollection.FirstOrDefault();
            if (rtDeviceStatus == null)
            {
                rtDeviceStatus = new RTDeviceStatus(unitOfWork);
                rtDeviceStatus.DeviceId = device;
            }

            // same Time For all Updates   
            var now = DateTime.Now;
            rtDeviceStatus.ReadTime = now;
            rtDeviceStatus.LastReadAttemptTime = now;
            rtDeviceStatus.LastReadResultMessage = "OK";

            rtDeviceStatus.RTRawStatusValue = deviceFile.FileContent;
            rtDeviceStatus.RTType = 'M';

            rtDeviceStatus.RTActivationDate = rtStatus.RTActivationDate;
            switch (rtStatus.RTStatus)
            {
                case "1":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "05";
                    break;
                case "2":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "06";
                    break;
                case "3":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "07";
                    break;
                case "4":
                    rtDeviceStatus.RTMainStatus = "02";
                    rtDeviceStatus.RTSubStatus = "01";
                    break;
                case "5":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "11";
                    break;
                case "6":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "12";
                    break;

                case "Y":
                    rtDeviceStatus.RTMainStatus = "02";
                    rtDeviceStatus.RTSubStatus = "--";
                    break;
                case "N":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "--";
                    break;
                case "TM_STATUS_VIRGIN":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "02";
                    break;
                case "TM_STATUS_INIT":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "05";
                    break;
                case "TM_STATUS_CENSUS":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "06";
                    break;
                case "TM_STATUS_ACTIVATED":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "07";
                    break;
                case "TM_STATUS_COMMISSIONED":
                    rtDeviceStatus.RTMainStatus = "02";
                    rtDeviceStatus.RTSubStatus = "01";
                    break;
                case "TM_STATUS_DISMISSED":
                    rtDeviceStatus.RTMainStatus = "01";
                    rtDeviceStatus.RTSubStatus = "11";
                    break;
            }

            char rtTrainingMode = '0';
            char.TryParse(rtStatus.RTTrainingMode, out rtTrainingMode);
            rtDeviceStatus.RTTrainingMode = rtTrainingMode;

            // A missing or unparsable count comes out as 0.
            int rtFileToSend = 0;
            int.TryParse(rtStatus.RTFilesToSend, out rtFileToSend);
            rtDeviceStatus.RTFileToSend = rtFileToSend;

            // An empty day-opened value keeps the stored flag; "1" means open and any other text
            // means closed.
            if (!String.IsNullOrEmpty(rtStatus.RTDayOpened))
            {
                if (rtStatus.RTDayOpened == "1") rtDeviceStatus.RTDailyOpen = true;
                else rtDeviceStatus.RTDailyOpen = false;
            }

            //FP Status
            if (!String.IsNullOrEmpty(rtStatus.CpuRel))
            {
                // The FP row is touched only when the reply carries a firmware release, and then
                // only its read time and CpuRel change.
                FPDeviceStatus fpDeviceStatus = device.FPDeviceStatusCollection.FirstOrDefault();
                if (fpDeviceStatus == null)
                {
                    fpDeviceStatus = new FPDeviceStatus(unitOfWork);
                    fpDeviceStatus.DeviceId = device;
                }

                fpDeviceStatus.ReadTime = DateTime.Now;
                fpDeviceStatus.CpuRel = rtStatus.CpuRel;
            }
        }

        /// <summary>
        /// Maps an RCH RT status. When the parsed reply is null, only the read times, "OK" message
        /// and raw text are written.
        /// </summary>
        private void SaveRCHRTStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, RCHResponse rtStatus, DeviceFile deviceFile)
        {
            RTDeviceStatus rtDeviceStatus = device.RTDeviceStatusCollection.FirstOrDefault();
            if (rtDeviceStatus == null)
            {
                rtDeviceStatus = new RTDeviceStatus(unitOfWork);
                rtDeviceStatus.DeviceId = device;
            }

            // same Time For all Updates   
            var now = DateTime.Now;

            rtDeviceStatus.ReadTime = now;
            rtDeviceStatus.LastReadAttemptTime = now;
            rtDeviceStatus.LastReadResultMessage = "OK";

            rtDeviceStatus.RTRawStatusValue = deviceFile.FileContent;

            if (rtStatus != null)
            {
                if (rtStatus.RTStatus != null)
                {
                    // RTStatus is a string of one-character flags read from positions 0 to 5, so
                    // it needs at least six characters. The flags are checked in order and each
                    // match overwrites the previous one, so the last set flag wins: for "110000"
                    // the flag at position 1 overrides position 0 and gives 01/07. With no flag
                    // set the stored status is kept.
                    string tagEnableRtStatus = rtStatus.RTStatus.Substring(0, 1);
                    string tagDoingCensusOpStatus = rtStatus.RTStatus.Substring(1, 1);
                    string tagDoingClosureOpStatus = rtStatus.RTStatus.Substring(2, 1);
                    string tagErroreStampante = rtStatus.RTStatus.Substring(3, 1);
                    string tagRestituzioneDocumentiFiscali = rtStatus.RTStatus.Substring(4, 1);
                    string tagFunzioneFirmaDigitale = rtStatus.RTStatus.Substring(5, 1);
                    if (tagEnableRtStatus == "1")
                    {
                        rtDeviceStatus.RTMainStatus = "01";
                        rtDeviceStatus.RTSubStatus = "06";
                    }
                    if (tagDoingCensusOpStatus == "1")
                    {
                        rtDeviceStatus.RTMainStatus = "01";
                        rtDeviceStatus.RTSubStatus = "07";
                    }
                    if (tagDoingClosureOpStatus == "1")
                    {
                        rtDeviceStatus.RTMainStatus = "02";
                        rtDeviceStatus.RTSubStatus = "-";
                    }
                    if (tagErroreStampante == "1")
                    {
                        rtDeviceStatus.RTMainStatus = "02";
                        rtDeviceStatus.RTSubStatus = "-";
                    }

                    if (tagFunzioneFirmaDigitale == "1")
                    {
                        rtDeviceStatus.RTMainStatus = "01";
                        rtDeviceStatus.RTSubStatus = "11";
                    }
                }

                // These two are copied on every non-null reply, even when RTStatus is missing.
                rtDeviceStatus.RTNoWorkingPeriod = rtStatus.RTInactiveStatus;
                rtDeviceStatus.RTFileToSend = rtStatus.RTFilesToSend;
            }
        }

        /// <summary>
        /// Maps an RT server status from the parsed addInfo, converting fields with the Convert
        /// class. Unlike the other RT writers it does not set LastReadResultMessage.
        /// </summary>
        private void SaveRTServerStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, SMART.Models.RTServerStatusResponse.RTServerStatusResponse rtServerStatus, DeviceFile deviceFile)
        {
            SMART.Models.RTServerStatusResponse.responseAddInfo rtServerStatusAddInfo = rtServerStatus.Body.response.addInfo;

            RTDeviceStatus rtDeviceStatus = device.RTDeviceStatusCollection.FirstOrDefault();
            if (rtDeviceStatus == null)
            {
                rtDeviceStatus = new RTDeviceStatus(unitOfWork);
                rtDeviceStatus.DeviceId = device;
            }

            DateTime now = DateTime.Now;
            rtDeviceStatus.LastReadAttemptTime = now;
            rtDeviceStatus.ReadTime = now;
            rtDeviceStatus.RTRawStatusValue = deviceFile.FileContent;
            rtDeviceStatus.RTType = Convert.ToChar(rtServerStatusAddInfo.rtType);
            rtDeviceStatus.RTMainStatus = rtServerStatusAddInfo.rtMainStatus;
            rtDeviceStatus.RTSubStatus = rtServerStatusAddInfo.rtSubStatus;
            rtDeviceStatus.RTDailyOpen = Convert.ToBoolean(rtServerStatusAddInfo.rtDailyOpen);
            rtDeviceStatus.RTNoWorkingPeriod = Convert.ToBoolean(rtServerStatusAddInfo.rtNoWorkingPeriod);
            rtDeviceStatus.RTFileToSend = Convert.ToInt32(rtServerStatusAddInfo.rtFileToSend);
            rtDeviceStatus.RTOldFileToSend = Convert.ToInt32(rtServerStatusAddInfo.rtOldFileToSend);
            rtDeviceStatus.RTFileRejected = Convert.ToInt32(rtServerStatusAddInfo.rtFileRejected);
            rtDeviceStatus.RTExpiryCD = Utils.ConvertStringToDateTime(rtServerStatusAddInfo.rtExpiryCD, "yyyyMMdd");
            rtDeviceStatus.RTExpiryCA = Utils.ConvertStringToDateTime(rtServerStatusAddInfo.rtExpiryCA, "yyyyMMdd");
            rtDeviceStatus.RTTrainingMode = Convert.ToChar(rtServerStatusAddInfo.rtTrainingMode);
        }

        /// <summary>
        /// Writes the EPS printer FP status and estimates the remaining journal closures from the
        /// RT row's RTClosuresCount. The device's RT row must exist and device.SerialNumber must be
        /// set, or this throws into UploadFile's catch.
        /// </summary>
        private void SaveFPStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, SMART.Models.FP.FPStatusResponse fpStatus, DeviceFile deviceFile)
        {
            SMART.Models.FP.responseAddInfo fpStatusAddInfo = fpStatus.Body.response.addInfo;

            FPDeviceStatus fpDeviceStatus = device.FPDeviceStatusCollection.FirstOrDefault();
            RTDeviceStatus rtDeviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId=?", device.DeviceId));
            if (fpDeviceStatus == null)
            {
                fpDeviceStatus = new FPDeviceStatus(unitOfWork);
                fpDeviceStatus.DeviceId = device;
            }


            fpDeviceStatus.ReadTime = DateTime.Now;
            fpDeviceStatus.FpRawStatusValue = deviceFile.FileContent;
            fpDeviceStatus.LastCommand = fpStatusAddInfo.lastCommand;
            fpDeviceStatus.CpuRel = fpStatusAddInfo.cpuRel;
            //add build version as //CPU rel. – TTTK 1.5.5 build  193/2193
            if(!String.IsNullOrEmpty(fpStatusAddInfo.fwBuildNumber))
                fpDeviceStatus.CpuRel = string.Format("{0} build {1}", fpStatusAddInfo.cpuRel, fpStatusAddInfo.fwBuildNumber);
            fpDeviceStatus.MfRel = fpStatusAddInfo.mfRel;
            fpDeviceStatus.MfStatus = Convert.ToChar(fpStatusAddInfo.mfStatus);
            fpDeviceStatus.FpStatus = fpStatusAddInfo.fpStatus;

            // For serials starting "99MEX", the six characters from index 6 are read as a number
            // that picks the capacity: 500000 and above use 2300, 200000 to 249998 use 2000, and
            // any other value below 500000 uses 3000. For digits 210000 and 150 closures the
            // result is 2000 − 150 = 1850. Every other serial uses 3650.
            if (device.SerialNumber.StartsWith("99MEX"))
            {
                int serialNo = Convert.ToInt32(device.SerialNumber.Substring(6, 6));
                if (serialNo >= 500000)
                    fpDeviceStatus.DGFEAvailableClosures = 2300 - rtDeviceStatus.RTClosuresCount;
                else if (serialNo >= 200000 && serialNo <= 249998)
                    fpDeviceStatus.DGFEAvailableClosures = 2000 - rtDeviceStatus.RTClosuresCount;
                else if (serialNo < 500000)
                    fpDeviceStatus.DGFEAvailableClosures = 3000 - rtDeviceStatus.RTClosuresCount;

            }
            else  // 99CTE
                fpDeviceStatus.DGFEAvailableClosures = 3650 - rtDeviceStatus.RTClosuresCount;


            // An all-zero DGFE string is taken as no data and leaves the previous DGFE fields
            // untouched; the decoded fields go through Convert.ToInt16, so non-digits there throw.
            if (fpStatusAddInfo.fpDGFEInfo != null && fpStatusAddInfo.fpDGFEInfo != "000000000")
            {
                RTDGFEStatus dgfeStatus = DecodeDGFEStatus(fpStatusAddInfo.fpDGFEInfo);
                fpDeviceStatus.DGFEUsePercentage = Convert.ToInt16(dgfeStatus.EJPercentageUtilisation);
                fpDeviceStatus.DGFECardSequenceNumber = Convert.ToInt16(dgfeStatus.EJCardSequenceNumber);
                fpDeviceStatus.DGFESize = Convert.ToInt16(dgfeStatus.Size);
            }
        }

        /// <summary>
        /// Inserts or updates one CashRegisterStatus per till id in the list, then deletes every
        /// stored register of the device whose id is not in the list, so the stored set ends up
        /// matching the file. An empty list deletes them all. DeviceId is set again on every row,
        /// existing ones included.
        /// </summary>
        private void SaveCRStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, List<CashRegisterStatusResponse> crStatusList, DeviceFile deviceFile)
        {
            foreach (SMART.Models.RTServerStatusResponse.CashRegisterStatusResponse crStatus in crStatusList)
            {
                CashRegisterStatus cashRegisterStatus = device.CashRegisterStatusCollection.FirstOrDefault(x => x.CashRegisterId == crStatus.TillId);
                if (cashRegisterStatus == null)
                {
                    cashRegisterStatus = new CashRegisterStatus(unitOfWork);
                    cashRegisterStatus.CashRegisterId = crStatus.TillId;
                }
                cashRegisterStatus.DeviceId = device;
                cashRegisterStatus.ClosureNumber = crStatus.ZRepNumber;
                cashRegisterStatus.DayOpen = crStatus.DailyOpen;
                cashRegisterStatus.DayTotalAmount = crStatus.DailyAmount;
                cashRegisterStatus.Status = crStatus.TillStatus;
                cashRegisterStatus.ReceiptsCount = crStatus.RecNumber;
                cashRegisterStatus.LastUpdateTime = DateTime.Now;
            }


            // Delete missing cash registers
            XPCollection<CashRegisterStatus> cashRegisters = new XPCollection<CashRegisterStatus>(unitOfWork);
            cashRegisters.Criteria = CriteriaOperator.Parse("DeviceId = ?", device.DeviceId);
            foreach (CashRegisterStatus r in cashRegisters)
            {
                bool found = false;
                foreach (SMART.Models.RTServerStatusResponse.CashRegisterStatusResponse crResponse in crStatusList)
                {
                    if (r.CashRegisterId == crResponse.TillId)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) r.Delete();
            }
        }

        /// <summary>
        /// Same insert-or-update-then-delete pattern as SaveCRStatusToDatabase, keyed by cashuuid.
        /// Entries with a non-zero responseCode are logged and still stored. The grand total
        /// arrives in hundredths, so "123456" becomes 1234.56; a register counts as day-open unless
        /// its last document number is "0", and any cashStatus other than "0" is stored as "1".
        /// </summary>
        private void SaveCustomRTCRStatusToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, CustomRTServerStatusResponse crStatusResponse, DeviceFile deviceFile)
        {
            foreach (CustomRTServerStatusResponse.Arrayresponse crStatus in crStatusResponse.ArrayResponse)
            {
                if (crStatus.responseCode != 0)
                    LogHelper.LogInfo(String.Format("{0}-{1}", crStatus.responseCode, crStatus.responseDesc));

                CashRegisterStatus cashRegisterStatus = device.CashRegisterStatusCollection.FirstOrDefault(x => x.CashRegisterId == crStatus.cashuuid);
                if (cashRegisterStatus == null)
                {
                    cashRegisterStatus = new CashRegisterStatus(unitOfWork);
                    cashRegisterStatus.CashRegisterId = crStatus.cashuuid;
                }
                cashRegisterStatus.DeviceId = device;
                cashRegisterStatus.ClosureNumber = Convert.ToInt32(crStatus.numberClosure);
                cashRegisterStatus.DayOpen = crStatus.cashLastDocNumber == "0" ? false : true;
                cashRegisterStatus.DayTotalAmount = (Convert.ToDecimal(crStatus.grandTotalDB)) / 100;
                cashRegisterStatus.Status = crStatus.cashStatus == "0" ? "0" : "1";
                cashRegisterStatus.ReceiptsCount = Convert.ToInt32(crStatus.cashLastDocNumber);
                cashRegisterStatus.LastUpdateTime = DateTime.Now;
            }


            // Delete missing cash registers
            XPCollection<CashRegisterStatus> cashRegisters = new XPCollection<CashRegisterStatus>(unitOfWork);
            cashRegisters.Criteria = CriteriaOperator.Parse("DeviceId = ?", device.DeviceId);
            foreach (CashRegisterStatus r in cashRegisters)
            {
                bool found = false;
                foreach (CustomRTServerStatusResponse.Arrayresponse crResponse in crStatusResponse.ArrayResponse)
                {
                    if (r.CashRegisterId == crResponse.cashuuid)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) r.Delete();
            }
        }

        /// <summary>
        /// Builds a CTM server's RT row from the device's stored files, not from the reply, which
        /// is only checked for responseCode 0; a non-zero code throws before anything changes. The
        /// raw status text is set to an empty string and RTType to 'S'.
        /// </summary>
        private void SaveCustomServerRTStatus(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, CustomRTServerStatusResponse crStatusResponse)
        {
            if(crStatusResponse.responseCode != 0) throw new Exception(String.Format("{0}-{1}", crStatusResponse.responseCode, crStatusResponse.responseDesc));


            RTDeviceStatus rtDeviceStatus = device.RTDeviceStatusCollection.FirstOrDefault();
            if (rtDeviceStatus == null)
            {
                rtDeviceStatus = new RTDeviceStatus(unitOfWork);
                rtDeviceStatus.DeviceId = device;
            }

            DateTime now = DateTime.Now;
            rtDeviceStatus.ReadTime = now;
            rtDeviceStatus.LastReadAttemptTime = now;
            rtDeviceStatus.LastReadResultMessage = "OK";
            rtDeviceStatus.RTRawStatusValue = "";
            rtDeviceStatus.RTType = 'S';

            int crToSendCount = 0;
            int crOldToSendCount = 0;
            int crRejectedCount = 0;

            // TSN files created within the last three days count as to send, older TSN files as
            // old to send, and REJ files as rejected; other statuses are not counted. With five
            // TSN files, two from yesterday and three from a week ago, the counts are 2 and 3.
            foreach (DeviceFiles f in device.DeviceFilesCollection)
            {
                if (f.FileStatus == "TSN")
                {
                    if (f.CreateTime >= DateTime.Now.AddDays(-3))
                        crToSendCount++;
                    else
                        crOldToSendCount++;
                }
                else
                if (f.FileStatus == "REJ")
                {
                    crRejectedCount++;
                }
            }

            rtDeviceStatus.RTFileToSend = crToSendCount;
            rtDeviceStatus.RTOldFileToSend = crOldToSendCount;
            rtDeviceStatus.RTFileRejected = crRejectedCount;
        }

        /// <summary>
        /// Finds the device's DeviceFiles row by file name and device id, or creates one with
        /// IsNewFile set and an empty status; CreateTime comes from the upload only on creation.
        /// Content, type and read time are overwritten on every upload of the same name. Errors
        /// while reading a result are logged, and the row is still returned.
        /// </summary>
        private DeviceFiles SaveDeviceFileToDatabase(UnitOfWork unitOfWork, DataLayer.DevMon.Devices device, DeviceFile file)
        {

            DeviceFiles deviceFile = unitOfWork.FindObject<DeviceFiles>(CriteriaOperator.Parse("FileName = ? AND DeviceId.DeviceId = ?", file.FileName, device.DeviceId));
            if (deviceFile == null)
            {
                deviceFile = new DeviceFiles(unitOfWork);
                deviceFile.IsNewFile = true;
                deviceFile.FileStatus = "";
                deviceFile.CreateTime = file.CreateTime;
            }
            else deviceFile.IsNewFile = false;


            deviceFile.DeviceId = device;
            deviceFile.FileName = file.FileName;
            deviceFile.FileType = file.FileType;
            deviceFile.FileContent = file.FileContent;
            deviceFile.ReadTime = DateTime.Now;

            // Notes are only replaced by a non-null value, so an upload without notes keeps the
            // stored ones.
            if (file.Notes != null) deviceFile.Notes = file.Notes;

            // Each upload flagged COR adds one to the retry counter; nothing in this class resets
            // it.
            if (file.FileStatus == "COR")
                deviceFile.CorruptedFileRetriesCount++;

            // For product code TCX7-RT1 an upload with no status is marked SNT; for other products
            // an empty status keeps the stored one and a non-empty status replaces it.
            if (device.ProductId.Code.ToUpper() == "TCX7-RT1" && String.IsNullOrEmpty(file.FileStatus))
                deviceFile.FileStatus = "SNT";
            else if (String.IsNullOrEmpty(file.FileStatus) == false)
                deviceFile.FileStatus = file.FileStatus;

            try
            {
                if (file.FileType == "RPT")
                {
                    deviceFile.ResultCode = file.ResultCode;
                    deviceFile.ResultDescription = file.ResultDescription;
                }

                // A VAT result whose name contains "RETRY" puts the file back to TSN, and its
                // result content is not stored. AdEStatus is set in the VAT branches only while
                // ManagedTime has no value, so once the file has been handled that field stays as
                // it is.
                if (file.FileType == "VAT" && file.ResultFileName != null && file.ResultFileName.Contains("RETRY"))
                {
                    deviceFile.FileStatus = "TSN";
                    if (!deviceFile.ManagedTime.HasValue)
                        deviceFile.AdEStatus = "NOT RECEIVED";
                }
                else
                if (file.ResultFileName != null && file.ResultFileContent != null)
                {
                    deviceFile.ResultFileName = file.ResultFileName;
                    deviceFile.ResultFileContent = file.ResultFileContent;
                    deviceFile.ResultCreateTime = DateTime.Now;

                    //read result file if is a VAT
                    if (file.FileType == "VAT")
                    {
                        // A result that does not deserialize marks the file REJ and returns early;
                        // OperationId and the result codes keep their previous values.
                        DeviceDayVatResult deviceDayVatResult = SMART.Models.XmlManager<DeviceDayVatResult>.Deserialize(file.ResultFileContent);
                        if (deviceDayVatResult == null)
                        {
                            deviceFile.FileStatus = "REJ";
                            if (!deviceFile.ManagedTime.HasValue)
                                deviceFile.AdEStatus = "NOT RECEIVED";

                            string message = string.Format("DeviceId: {0},  Unable to deserialize result file: {1}. DeviceDayVat record will not be created", device.DeviceId, file.ResultFileName);
                            SaveLogToDatabase("UPLOAD_FILE", file.FileType, message, 1);
                            return deviceFile;
                        }

                        // An Errori element means rejection: the Errore code and description are
                        // stored and the status becomes REJ. Otherwise the file is SNT with code
                        // "OK" and an empty description. The operation id is stored either way.
                        if (deviceDayVatResult.Errori != null)
                        {
                            deviceFile.ResultCode = deviceDayVatResult.Errori.Errore.Codice.ToString();
                            deviceFile.ResultDescription = deviceDayVatResult.Errori.Errore.Descrizione;
                            deviceFile.FileStatus = "REJ";
                            if (!deviceFile.ManagedTime.HasValue)
                                deviceFile.AdEStatus = "NOT RECEIVED";
                        }
                        else
                        {
                            deviceFile.ResultCode = "OK";
                            deviceFile.ResultDescription = "";
                            deviceFile.FileStatus = "SNT";
                            if (!deviceFile.ManagedTime.HasValue)
                                deviceFile.AdEStatus = "RECEIVED OK";
                        }
                        deviceFile.OperationId = deviceDayVatResult.IdOperazione;
                    }
                    else if (file.FileType == "LOT")
                    {
                        // Both the lottery file and its result must deserialize as UTF-8. A
                        // failure throws into the local catch, so the row is still returned with
                        // the fields set above and no lottery receipt row is written.
                        SMART.Models.Lottery.Lottery lotteryFile = SMART.Models.XmlManager<SMART.Models.Lottery.Lottery>.Deserialize(file.FileContent, SMART.Models.XmlManager<SMART.Models.Lottery.Lottery>.EncodingType.Utf8);
                        if (lotteryFile == null)
                        {
                            LogHelper.LogInfo(string.Format("DeviceId: {0}, try deserialize file: FileName: {1}", device.DeviceId, file.FileName));
                            throw new Exception("Unable to deserialize LotteryFile");
                        }

                        SMART.Models.LotteryResult.LotteryResult lotteryResponseFile = SMART.Models.XmlManager<SMART.Models.LotteryResult.LotteryResult>.Deserialize(file.ResultFileContent, SMART.Models.XmlManager<SMART.Models.LotteryResult.LotteryResult>.EncodingType.Utf8);
                        if (lotteryResponseFile == null)
                        {
                            LogHelper.LogInfo(string.Format("DeviceId: {0}, try deserialize file: FileName: {1}", device.DeviceId, file.FileName));
                            throw new Exception("Unable to deserialize LotteryResponseFile");
                        }

                        deviceFile.OperationId = lotteryResponseFile.IdOperazione;

                        // Outcomes AC and SE count as accepted (SNT, "RECEIVED OK"); SC counts as
                        // rejected (REJ) and takes the code and description of the first listed
                        // error. Other outcomes leave status and codes as they were. Unlike the
                        // VAT branch, AdEStatus is set here without the ManagedTime check.
                        if (lotteryResponseFile.Esito == SMART.Models.LotteryResult.EsitoType.AC || lotteryResponseFile.Esito == SMART.Models.LotteryResult.EsitoType.SE)
                        {
                            deviceFile.AdEStatus = "RECEIVED OK";
                            deviceFile.ResultCode = "OK";
                            deviceFile.FileStatus = "SNT";
                        }
                        else if (lotteryResponseFile.Esito == SMART.Models.LotteryResult.EsitoType.SC)
                        {
                            deviceFile.AdEStatus = "NOT RECEIVED";
                            deviceFile.FileStatus = "REJ";
                            if (lotteryResponseFile.Errori != null && lotteryResponseFile.Errori.Errore != null)
                            {
                                SMART.Models.LotteryResult.ErroreType error = lotteryResponseFile.Errori.Errore.FirstOrDefault();
                                if (error != null)
                                {
                                    deviceFile.ResultCode = error.Codice;
                                    deviceFile.ResultDescription = error.Descrizione;
                                }
                            }
                        }
                        // Called for every parsed lottery result, whatever the outcome, so the
                        // receipt row follows the latest result.
                        SaveLotteryResultToDatabase(unitOfWork, device, lotteryResponseFile, deviceFile);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return deviceFile;
        }

        /// <summary>
        /// Creates one day header and one DeviceDayVats row per non-empty rate line of an
        /// older-schema daily VAT file, and sums the lines into the header. It always creates a new
        /// header, so it relies on UploadFile calling it only for newly stored files. The file's
        /// CreateTime is replaced by the detection time from the content.
        /// </summary>
        void SaveDeviceVatsToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, DatiCorrispettiviType deviceDayVats, DeviceFiles deviceFile)
        {
            DeviceDayHeaders deviceDayHeader = new DeviceDayHeaders(unitOfWork);
            deviceDayHeader.DeviceId = device;
            deviceDayHeader.CreateTime = deviceDayVats.DataOraRilevazione;
            deviceDayHeader.ClosureNumber = deviceDayVats.Trasmissione.Progressivo.ToString();
            deviceDayHeader.DeviceFileId = deviceFile;
            // The cash register defaults to the device's own value and is replaced by the device
            // id from the transmission block when one is given.
            deviceDayHeader.CashRegister = device.CashRegister.ToString();
            if (deviceDayVats.Trasmissione.Dispositivo != null && deviceDayVats.Trasmissione.Dispositivo.IdDispositivo != null)
                deviceDayHeader.CashRegister = deviceDayVats.Trasmissione.Dispositivo.IdDispositivo;

            deviceDayHeader.StoreId = device.StoreId;
            deviceFile.CreateTime = deviceDayVats.DataOraRilevazione;

            decimal totalSalesVatExcluded = 0;
            decimal totalNetVatValue = 0;
            decimal totalNetSalesVatIncluded = 0;
            decimal totalReturnsVatExcluded = 0;
            decimal totalVoidsVatExcluded = 0;

            ElencoCorrispettiviType elencoCorrispettivi = (ElencoCorrispettiviType)deviceDayVats.Item;
            foreach (DatiRegistratoriTelematiciType vats in elencoCorrispettivi.Riepilogo)
            {
                // A line whose amount, returns and voids are all zero is skipped and adds nothing
                // to the totals.
                if (vats.Ammontare == 0 && vats.TotaleAmmontareResi == 0 && vats.TotaleAmmontareAnnulli == 0)
                {
                    continue;
                }


                DeviceDayVats deviceVat = new DeviceDayVats(unitOfWork);
                deviceVat.DeviceDayHeaderId = deviceDayHeader;

                // A taxed line links to the Vats row with the same rate and adds its tax to the
                // total; an exempt line has rate and tax 0 and links by exemption code, the text
                // of its Item. When no Vats row matches, VatId stays unset.
                if (vats.Item is IVAType)
                {
                    IVAType iva = (IVAType)vats.Item;
                    deviceVat.VatRate = iva.AliquotaIVA;
                    deviceVat.NetVatValue = iva.Imposta;
                    totalNetVatValue += iva.Imposta;
                    Vats vat = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("Rate = ?", iva.AliquotaIVA));
                    if (vat != null)
                        deviceVat.VatId = vat.VatId;

                }
                else if (vats.Item is NaturaType)
                {
                    NaturaType natura = (NaturaType)vats.Item;
                    deviceVat.ExemptionNature = natura.ToString();
                    deviceVat.VatRate = 0;
                    deviceVat.NetVatValue = 0;
                    Vats vat = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("EIVatExemptionCode = ?", vats.Item.ToString()));
                    if (vat != null)
                        deviceVat.VatId = vat.VatId;
                }

                deviceVat.SalesVatExcluded = vats.Ammontare;
                totalSalesVatExcluded += deviceVat.SalesVatExcluded;
                deviceVat.ReturnsVatExcluded = vats.TotaleAmmontareResi;
                totalReturnsVatExcluded += deviceVat.ReturnsVatExcluded;
                deviceVat.VoidsVatExcluded = vats.TotaleAmmontareAnnulli;
                totalVoidsVatExcluded += deviceVat.VoidsVatExcluded;
                // Net sales include tax and subtract returns and voids: sales 100, returns 10,
                // voids 5 and tax 22 give 107.
                deviceVat.NetSalesVatIncluded = deviceVat.SalesVatExcluded - deviceVat.ReturnsVatExcluded - deviceVat.VoidsVatExcluded + deviceVat.NetVatValue;
                totalNetSalesVatIncluded += deviceVat.NetSalesVatIncluded;
            }
            deviceDayHeader.TotalSalesVatExcluded = totalSalesVatExcluded;
            deviceDayHeader.TotalReturnsVatExcluded = totalReturnsVatExcluded;
            deviceDayHeader.TotalVoidsVatExcluded = totalVoidsVatExcluded;
            deviceDayHeader.TotalNetVatValue = totalNetVatValue;
            deviceDayHeader.TotalNetSalesVatIncluded = totalNetSalesVatIncluded;

            //Save fiscal visit spxml fiscal only if the status is SNT
            if (deviceDayVats.InterventoTecnico != null && deviceDayVats.InterventoTecnico.Length > 0 && deviceFile.FileStatus == "SNT")
            {
                // SaveNextFiscalVisit is called once per "03" entry and itself loops over all
                // entries, so each call sets the same date, the one from the last "03" entry.
                foreach (InterventoTecnicoType it in deviceDayVats.InterventoTecnico)
                {
                    if (it.Codice == "03")
                    {
                        SaveNextFiscalVisit(unitOfWork, deviceDayVats, device);
                    }
                }
            }
        }
        /// <summary>
        /// Sets the next fiscal visit to two years after the date of each technical-intervention
        /// entry with code "03", the last such entry winning. The device must already have an RT
        /// status row, or the assignment throws and the upload ends in the log. Unlike the EPS RT
        /// writer, it does not compare with the stored date, so it can move the visit earlier.
        /// </summary>
        void SaveNextFiscalVisit(UnitOfWork unitOfWork, DatiCorrispettiviType deviceDayVats, SMART.DataLayer.DevMon.Devices device)
        {
            RTDeviceStatus deviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            foreach (InterventoTecnicoType it in deviceDayVats.InterventoTecnico)
            {
                if (it.Codice == "03")
                {
                    deviceStatus.RTNextFiscalVisit = it.DataOra.AddYears(2);
                }
            }
        }

        /// <summary>
        /// Same as SaveDeviceVatsToDatabase for the V7 schema, plus payment, document and ticket
        /// totals on the header and more amounts per rate line. It differs in how net sales per
        /// line are computed and in saving the fiscal visit whatever the file status.
        /// </summary>
        void SaveDeviceVatsV7ToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, SMART.Models.DeviceDayVatsV7.DatiCorrispettiviTypeV7 deviceDayVatsV7, DeviceFiles deviceFile)
        {
            DeviceDayHeaders deviceDayHeader = new DeviceDayHeaders(unitOfWork);
            deviceDayHeader.DeviceId = device;
            deviceDayHeader.CreateTime = deviceDayVatsV7.DataOraRilevazione;
            deviceDayHeader.ClosureNumber = deviceDayVatsV7.Trasmissione.Progressivo.ToString();
            deviceDayHeader.DeviceFileId = deviceFile;
            deviceDayHeader.CashRegister = device.CashRegister.ToString();
            if (deviceDayVatsV7.Trasmissione.Dispositivo != null && deviceDayVatsV7.Trasmissione.Dispositivo.IdDispositivo != null)
                deviceDayHeader.CashRegister = deviceDayVatsV7.Trasmissione.Dispositivo.IdDispositivo;

            deviceDayHeader.StoreId = device.StoreId;
            deviceFile.CreateTime = deviceDayVatsV7.DataOraRilevazione;

            decimal totalSalesVatExcluded = 0;
            decimal totalNetVatValue = 0;
            decimal totalNetSalesVatIncluded = 0;
            decimal totalReturnsVatExcluded = 0;
            decimal totalVoidsVatExcluded = 0;

            SMART.Models.DeviceDayVatsV7.ElencoCorrispettiviType elencoCorrispettivi = (SMART.Models.DeviceDayVatsV7.ElencoCorrispettiviType)deviceDayVatsV7.Item;

            //Header extra items
            deviceDayHeader.CommercialDocumentCount = Convert.ToInt32(elencoCorrispettivi.Totali.NumeroDocCommerciali);
            deviceDayHeader.CashPayment = elencoCorrispettivi.Totali.PagatoContanti;
            deviceDayHeader.ElectronicPayment = elencoCorrispettivi.Totali.PagatoElettronico;
            deviceDayHeader.DiscountPayment = elencoCorrispettivi.Totali.ScontoApagare;
            // Ticket amount and count are set only when a Ticket block exists; otherwise those
            // header fields keep their defaults. Counts go through Convert.ToInt32.
            if (elencoCorrispettivi.Totali.Ticket != null)
            {
                deviceDayHeader.TicketPayment = elencoCorrispettivi.Totali.Ticket.PagatoTicket;
                deviceDayHeader.TicketCount = Convert.ToInt32(elencoCorrispettivi.Totali.Ticket.NumeroTicket);
            }

            foreach (SMART.Models.DeviceDayVatsV7.DatiRegistratoriTelematiciType vats in elencoCorrispettivi.Riepilogo)
            {
                if (vats.Ammontare == 0 && vats.TotaleAmmontareResi == 0 && vats.TotaleAmmontareAnnulli == 0)
                {
                    continue;
                }

                DeviceDayVats deviceVat = new DeviceDayVats(unitOfWork);
                deviceVat.DeviceDayHeaderId = deviceDayHeader;

                if (vats.Item is SMART.Models.DeviceDayVatsV7.IVAType)
                {
                    SMART.Models.DeviceDayVatsV7.IVAType iva = (SMART.Models.DeviceDayVatsV7.IVAType)vats.Item;
                    deviceVat.VatRate = iva.AliquotaIVA;
                    deviceVat.NetVatValue = iva.Imposta;
                    totalNetVatValue += iva.Imposta;
                    Vats vat = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("Rate = ?", iva.AliquotaIVA));
                    if (vat != null)
                        deviceVat.VatId = vat.VatId;

                }
                else if (vats.Item is SMART.Models.DeviceDayVatsV7.NaturaType)
                {
                    SMART.Models.DeviceDayVatsV7.NaturaType natura = (SMART.Models.DeviceDayVatsV7.NaturaType)vats.Item;
                    deviceVat.ExemptionNature = natura.ToString();
                    deviceVat.VatRate = 0;
                    deviceVat.NetVatValue = 0;
                    Vats vat = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("EIVatExemptionCode = ?", vats.Item.ToString()));
                    if (vat != null)
                        deviceVat.VatId = vat.VatId;
                }

                deviceVat.NormativeRef = vats.RifNormativo;
                deviceVat.PartialAmount = vats.ImportoParziale;
                deviceVat.PendingGoods = vats.BeniInSospeso;
                deviceVat.NotChargedServices = vats.NonRiscossoServizi;
                deviceVat.NotChargedInvoices = vats.NonRiscossoFatture;
                deviceVat.TotalRTInvoices = vats.TotaleDaFattureRT;
                deviceVat.NotChargedDCRaSSN = vats.NonRiscossoDCRaSSN;
                deviceVat.NotChargedFreeItem = vats.NonRiscossoOmaggio;
                deviceVat.ActivityCode = Convert.ToInt32(vats.CodiceAttivita);

                deviceVat.SalesVatExcluded = vats.Ammontare;
                totalSalesVatExcluded += deviceVat.SalesVatExcluded;
                deviceVat.ReturnsVatExcluded = vats.TotaleAmmontareResi;
                totalReturnsVatExcluded += deviceVat.ReturnsVatExcluded;
                deviceVat.VoidsVatExcluded = vats.TotaleAmmontareAnnulli;
                totalVoidsVatExcluded += deviceVat.VoidsVatExcluded;
                // Here net sales are the partial amount plus tax, with returns and voids not
                // subtracted: partial 80 and tax 17.60 give 97.60.
                deviceVat.NetSalesVatIncluded = deviceVat.PartialAmount + deviceVat.NetVatValue;
                totalNetSalesVatIncluded += deviceVat.NetSalesVatIncluded;
            }
            deviceDayHeader.TotalSalesVatExcluded = totalSalesVatExcluded;
            deviceDayHeader.TotalReturnsVatExcluded = totalReturnsVatExcluded;
            deviceDayHeader.TotalVoidsVatExcluded = totalVoidsVatExcluded;
            deviceDayHeader.TotalNetVatValue = totalNetVatValue;
            deviceDayHeader.TotalNetSalesVatIncluded = totalNetSalesVatIncluded;


            // There is no file-status check here, unlike the older-schema path, so the visit date
            // is taken even from a file not yet marked SNT.
            if (deviceDayVatsV7.InterventoTecnico != null && deviceDayVatsV7.InterventoTecnico.Length > 0)
            {
                foreach (SMART.Models.DeviceDayVatsV7.InterventoTecnicoType it in deviceDayVatsV7.InterventoTecnico)
                {
                    if (it.Codice == "03")
                    {
                        SaveNextFiscalVisit(unitOfWork, deviceDayVatsV7, device);
                    }
                }
            }
        }
        /// <summary>
        /// V7 overload of SaveNextFiscalVisit; it also logs each "03" date it finds. Same two-year
        /// rule and same need for an existing RT row.
        /// </summary>
        private void SaveNextFiscalVisit(UnitOfWork unitOfWork, SMART.Models.DeviceDayVatsV7.DatiCorrispettiviTypeV7 deviceDayVatsV7, SMART.DataLayer.DevMon.Devices device)
        {
            RTDeviceStatus deviceStatus = unitOfWork.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
            foreach (SMART.Models.DeviceDayVatsV7.InterventoTecnicoType it in deviceDayVatsV7.InterventoTecnico)
            {
                if (it.Codice == "03")
                {
                    LogHelper.LogInfo(string.Format("DeviceId: [{0}] Found Intervento Tecnico Date : {1}", device.DeviceId, it.DataOra));
                    deviceStatus.RTNextFiscalVisit = it.DataOra.AddYears(2);
                }
            }
        }

        /// <summary>
        /// Keeps one LotteryReceipts row per DeviceFiles row. The closure number is cut from fixed
        /// positions in the file name, only when the row is created: index 38 for EPS subfamily
        /// RTS, 29 for EPS subfamily RTP, 28 otherwise. In a name built by
        /// DeserializeToshibaLotteryFiles with an 11-character serial, index 28 is where the
        /// four-character shift number starts. A shorter name throws, which
        /// SaveDeviceFileToDatabase catches and logs.
        /// </summary>
        private void SaveLotteryResultToDatabase(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, SMART.Models.LotteryResult.LotteryResult lotteryResult, DeviceFiles deviceFile)
        {
            LotteryReceipts lotteryReceipts = unitOfWork.FindObject<LotteryReceipts>(CriteriaOperator.Parse("DeviceFileId = ?", deviceFile.DeviceFileId));
            if (lotteryReceipts == null)
            {
                lotteryReceipts = new LotteryReceipts(unitOfWork);
                lotteryReceipts.CreateTime = deviceFile.CreateTime;
                lotteryReceipts.DeviceId = device;
                lotteryReceipts.DeviceFileId = deviceFile;

                if (device.ProductId.ProducerId.Code == "EPS" && device.ProductId.ProductSubfamilyId.Code == "RTS")
                    lotteryReceipts.ClosureNumber = deviceFile.FileName.Substring(38, 4);
                else if (device.ProductId.ProducerId.Code == "EPS" && device.ProductId.ProductSubfamilyId.Code == "RTP")
                    lotteryReceipts.ClosureNumber = deviceFile.FileName.Substring(29, 4);
                else
                    lotteryReceipts.ClosureNumber = deviceFile.FileName.Substring(28, 4);
            }

            // Count, operation id, outcome, time and errors are refreshed on every result.
            lotteryReceipts.ReceiptsCount = Convert.ToInt32(lotteryResult.NumElementi);
            lotteryReceipts.OperationId = lotteryResult.IdOperazione;
            lotteryReceipts.State = lotteryResult.Esito.ToString();
            lotteryReceipts.ReceiveTime = lotteryResult.DataOra;
            lotteryReceipts.Errors = lotteryResult.GetErrorsString();
            lotteryReceipts.ErrorCount = lotteryResult.GetErrorsCount();
        }

        /// <summary>
        /// Writes the log entry through a new XPO session, not the caller's unit of work, so it is
        /// kept even when the upload's changes are never committed; Save on a plain Session writes
        /// at once.
        /// </summary>
        private void SaveLogToDatabase(string operationId, string dataType, string message, byte level)
        {
            Session session = XpoHelper.GetNewSession();
            ApplicationLog applicationLog = new ApplicationLog(session);
            applicationLog.OperationId = operationId;
            applicationLog.ApplicationLogType = dataType;
            applicationLog.CreateTime = DateTime.Now;
            applicationLog.Text = message;
            applicationLog.Level = level;
            applicationLog.Save();
        }

        /// <summary>
        /// Reads one VAT entry from an EPS printer XML reply, with the same 2-digit index and
        /// 4-digit rate layout as the CTM reader but no exemption marker, and links it to the Vats
        /// row whose key equals the index. A null Body throws and is logged here, not rethrown.
        /// </summary>
        public void SaveEpsonDeviceVat(UnitOfWork unitOfWork, string printerResponse, SMART.DataLayer.DevMon.Devices device)
        {
            try
            {
                DeviceVatResponse response = SMART.Models.XmlManager<DeviceVatResponse>.Deserialize(printerResponse);
                if (response.Body.response != null && response.Body.response.success == true)
                {
                    string responseData = response.Body.response.addInfo.responseData.ToString();
                    if (String.IsNullOrEmpty(responseData)) throw new Exception("SaveDeviceVat.Response: " + printerResponse);
                    int vatIndex = -1;
                    // 99999800000150
                    vatIndex = Convert.ToInt32(responseData.Substring(0, 2));
                    if (vatIndex >= 0)
                    {
                        int vatRate = 0;
                        int.TryParse(responseData.Substring(2, 4), out vatRate);
                        DeviceVats deviceVat = device.DeviceVatsCollection.FirstOrDefault(x => x.VatIndex == vatIndex);
                        if (deviceVat == null)
                        {
                            deviceVat = new DeviceVats(unitOfWork);
                            deviceVat.DeviceId = device;
                        }

                        deviceVat.VatIndex = vatIndex;
                        deviceVat.VatRate = (decimal)(vatRate / 100);
                        // Query for VatRate = 0 returns two records. 
                        if (deviceVat.VatId == null || deviceVat.VatId.VatId != vatIndex)
                            deviceVat.VatId = unitOfWork.GetObjectByKey<Vats>(vatIndex);

                        device.VatsLastReadTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("SaveDeviceVat", "VAT", message, 1);
            }

        }



        /// <summary>
        /// Reads one department from an EPS reply at fixed positions: index at 0–1, a 20-character
        /// description at 2–21, VAT index at 50–51, and, when the data is longer than 67
        /// characters, sales type at 67, sales attribute at 68–69 and ATECO index at 70–71. Shorter
        /// replies store null for those three.
        /// </summary>
        public void SaveEpsonDeviceDepartment(UnitOfWork unitOfWork, string printerResponse, SMART.DataLayer.DevMon.Devices device)
        {
            try
            {
                DeviceVatResponse departmentResponse = SMART.Models.XmlManager<DeviceVatResponse>.Deserialize(printerResponse);
                if (departmentResponse.Body.response != null && departmentResponse.Body.response.success == true)
                {
                    string responseData = departmentResponse.Body.response.addInfo.responseData.ToString();
                    if (String.IsNullOrEmpty(responseData)) throw new Exception("SaveDeviceDepartment.Response: " + printerResponse);
                    int departmentIndex = -1;
                    departmentIndex = Convert.ToInt32(responseData.Substring(0, 2));
                    int vatIndex = -1;
                    vatIndex = Convert.ToInt32(responseData.Substring(50, 2));
                    string description = responseData.Substring(2, 20);

                    string salesType;
                    string salesAttribute;
                    string atecoIndex;
                    if (responseData.Length > 67)
                    {
                        salesType = responseData.Substring(67, 1);
                        salesAttribute = responseData.Substring(68, 2);
                        atecoIndex = responseData.Substring(70, 2);
                    }
                    else
                    {
                        salesType = null;
                        salesAttribute = null;
                        atecoIndex = null;
                    }


                    // A VAT index of -1, or a department index the brand does not list, leaves the
                    // device's departments unchanged.
                    if (vatIndex == -1)
                    {
                        return;
                    }
                    Departments refDepartment = device.StoreId.BrandId.DepartmentsCollection.FirstOrDefault(x => x.DepartmentIndex == departmentIndex);
                    if (refDepartment == null) return;
                    DeviceDepartments deviceDepartment = device.DeviceDepartmentsCollection.FirstOrDefault(x => x.DepartmentId == refDepartment);
                    if (deviceDepartment == null)
                    {
                        deviceDepartment = new DeviceDepartments(unitOfWork);
                        deviceDepartment.DepartmentId = refDepartment;
                        deviceDepartment.DeviceId = device;
                    }
                    deviceDepartment.DepartmentIndex = departmentIndex;
                    deviceDepartment.DepartmentName = description;
                    deviceDepartment.VatIndex = vatIndex;
                    deviceDepartment.SalesType = salesType;
                    deviceDepartment.SalesAttribute = salesAttribute;
                    deviceDepartment.ATECOIndex = atecoIndex;

                    int producerVatId = GetProducerVatId(unitOfWork, device, vatIndex);
                    deviceDepartment.VatId = unitOfWork.GetObjectByKey<Vats>(producerVatId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("SaveDeviceDepartment", "VAT", message, 1);
            }
        }
        /// <summary>
        /// Writes VAT slots 1 to 12 from the AXN status, one DeviceVats row per slot number. A
        /// missing or unparsable rate counts as 0, and the slot then links to the zero-rate Vats
        /// row whose exemption code is "N" plus the matching IVA_Reparto value, so "4" gives "N4".
        /// </summary>
        public void SaveAxonDeviceVat(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, AxonRTStatus rtStatus)
        {
            try
            {
                string[] fileAlIVA = { rtStatus.IVA_Reparto1_InfoN,
                                      rtStatus.IVA_Reparto2_InfoN, rtStatus.IVA_Reparto3_InfoN,
                                      rtStatus.IVA_Reparto4_InfoN, rtStatus.IVA_Reparto5_InfoN,
                                      rtStatus.IVA_Reparto6_InfoN, rtStatus.IVA_Reparto7_InfoN,
                                      rtStatus.IVA_Reparto8_InfoN, rtStatus.IVA_Reparto9_InfoN,
                                      rtStatus.IVA_Reparto10_InfoN, rtStatus.IVA_Reparto11_InfoN,
                                      rtStatus.IVA_Reparto12_InfoN, rtStatus.IVA_Reparto13_InfoN,
                                      rtStatus.IVA_Reparto14_InfoN, rtStatus.IVA_Reparto15_InfoN,
                                      rtStatus.IVA_Reparto16_InfoN, rtStatus.IVA_Reparto17_InfoN,
                                      rtStatus.IVA_Reparto18_InfoN, rtStatus.IVA_Reparto19_InfoN,
                                      rtStatus.IVA_Reparto20_InfoN };

                string[] filePValue = { rtStatus.AliquotaIVA1_Info, 
                                      rtStatus.AliquotaIVA2_Info, 
                                      rtStatus.AliquotaIVA3_Info,
                                      rtStatus.AliquotaIVA4_Info, 
                                      rtStatus.AliquotaIVA5_Info, 
                                      rtStatus.AliquotaIVA6_Info, 
                                      rtStatus.AliquotaIVA7_Info, 
                                      rtStatus.AliquotaIVA8_Info, 
                                      rtStatus.AliquotaIVA9_Info, 
                                      rtStatus.AliquotaIVA10_Info, 
                                      rtStatus.AliquotaIVA11_Info, 
                                      rtStatus.AliquotaIVA12_Info};



                for (int i = 1; i <= 12; i++)
                {
                    Vats refVat = null;



                    int aliquotaVatIndex = 0;
                    aliquotaVatIndex = i;
                    if (aliquotaVatIndex < 0)
                    {
                    }
                    else
                    {
                        CultureInfo cultureInfo = new CultureInfo("it-IT");

                        decimal aliquotaPValue = 0;


                        if (filePValue[i - 1] != null)
                        {
                            decimal aliquotaValue;
                            // '.' is the group separator in it-IT, so it is turned into ',' first:
                            // "22.00" becomes "22,00" and parses to 22, where "22.00" as given
                            // would read as 2200.
                            if (Decimal.TryParse((filePValue[i - 1]).Replace(".", ","), NumberStyles.Number, cultureInfo, out aliquotaValue))
                            {
                                aliquotaPValue = aliquotaValue;
                            }
                        }
                        if (aliquotaPValue == 0)
                        {
                            string vatExeccode = fileAlIVA[i - 1];
                            refVat = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("Rate = 0 AND EIVatExemptionCode = ?", "N" + vatExeccode));
                        }

                        DeviceVats deviceVat = device.DeviceVatsCollection.FirstOrDefault(x => x.VatIndex == aliquotaVatIndex);
                        if (deviceVat == null)
                        {
                            deviceVat = new DeviceVats(unitOfWork);
                            deviceVat.DeviceId = device;
                        }
                        deviceVat.VatIndex = aliquotaVatIndex;
                        deviceVat.VatRate = aliquotaPValue;
                        // Query for VatRate = 0 returns two records. 
                        if (deviceVat.VatId == null || deviceVat.VatId.VatId != aliquotaVatIndex)
                        {
                            // When the link is missing or points to another key, an exemption row
                            // found above takes priority over the Vats row whose key equals the
                            // slot number. A link whose key already equals the slot number is
                            // kept, even for a zero rate.
                            if (refVat != null)
                                deviceVat.VatId = refVat;
                            else
                                deviceVat.VatId = unitOfWork.GetObjectByKey<Vats>(aliquotaVatIndex);
                        }

                        device.VatsLastReadTime = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("SaveDeviceVat", "VAT", message, 1);
            }
        }

        /// <summary>
        /// Writes departments 1 to 20 from DepartmentData, each entry '/'-separated: field 3 is the
        /// name, field 4 the VAT index, field 9 holds the sales type. Entries with a VAT index
        /// outside 1–12, or with no matching brand department, are skipped. A malformed entry
        /// throws, and because the try wraps the whole loop, the departments after it are not
        /// written in that call.
        /// </summary>
        public void SaveAxonDeviceDepartments(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, AxonRTStatus rtStatus)
        {
            try
            {
                for (int i = 1; i <= 20; i++)
                {
                    int vatIndex = -1;
                    int departmentIndex = i;
                    string[] departmentFields = rtStatus.DepartmentData[i - 1].Split('/');
                    vatIndex = Convert.ToInt32(departmentFields[4]);
                    if (vatIndex > 12 || vatIndex < 1)
                    {
                    }
                    else
                    {
                        DeviceDepartments deviceDepartment = device.DeviceDepartmentsCollection.FirstOrDefault(x => x.DepartmentIndex == departmentIndex);
                        Departments refDepartment = device.StoreId.BrandId.DepartmentsCollection.FirstOrDefault(x => x.DepartmentIndex == departmentIndex);

                        DeviceVats deviceVat = device.DeviceVatsCollection.FirstOrDefault(x => x.VatIndex == vatIndex);

                        if (refDepartment != null)
                        {
                            if (deviceDepartment != null)
                            {
                                deviceDepartment.DepartmentName = departmentFields[3];
                                deviceDepartment.VatIndex = vatIndex;
                            }
                            else
                            {
                                deviceDepartment = new DeviceDepartments(unitOfWork);
                                deviceDepartment.DeviceId = device;
                                deviceDepartment.DepartmentIndex = departmentIndex;
                                deviceDepartment.DepartmentName = departmentFields[3];
                                deviceDepartment.VatIndex = vatIndex;
                            }

                            string salesTypeField = departmentFields[9];

                            // ElementAt(7) is the eighth character of the field; a null field
                            // gives null, a shorter one throws.
                            deviceDepartment.SalesType = salesTypeField?.ElementAt(7).ToString();


                            // The device's own VAT row for that index provides the link when it
                            // exists, which is why SaveAxonRTStatusToDatabase writes VAT rates
                            // first; only otherwise is the producer mapping used.
                            int producerVatId = GetProducerVatId(unitOfWork, device, vatIndex);
                            Vats vatInfo = unitOfWork.GetObjectByKey<Vats>(producerVatId);
                            if (deviceVat != null)
                            {
                                deviceDepartment.VatId = deviceVat.VatId;
                            }
                            else
                            {
                                deviceDepartment.VatId = vatInfo;
                            }

                            deviceDepartment.DepartmentId = refDepartment;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("SaveDeviceDepartment", "VAT", message, 1);
            }
        }

        /// <summary>
        /// Sets a definition flag on the device's existing RT status row in its own session and
        /// saves at once: type "CRS" sets IsTillMapDefined, "USR" sets IsUserDefined, and any other
        /// type saves the row unchanged. A missing device or RT row is logged, not thrown.
        /// </summary>
        public void UploadDefineStatus(int deviceId, bool status, string type)
        {
            Session session = null;
            SMART.DataLayer.DevMon.Devices device = null;
            try
            {
                session = XpoHelper.GetNewSession();

                device = session.GetObjectByKey<SMART.DataLayer.DevMon.Devices>(deviceId);
                if (device == null) throw new Exception("The Device Id " + deviceId + " does not exist");

                RTDeviceStatus rtStatus = session.FindObject<RTDeviceStatus>(CriteriaOperator.Parse("DeviceId = ?", device.DeviceId));
                if (rtStatus == null) throw new Exception("The RTStatus for device Id " + deviceId + " does not exist");

                if (type == "CRS")
                    rtStatus.IsTillMapDefined = status;
                else if (type == "USR")
                    rtStatus.IsUserDefined = status;

                rtStatus.Save();
            }
            catch (Exception ex)
            {
                string message = string.Format("DeviceId: {0}, {1}. {2}", deviceId, ex.Message, ex.StackTrace);
                SaveLogToDatabase("UPLOAD_FILE", type, message, 1);
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Applies DTR daily-closure results to the day files they belong to. Each result is
        /// matched to a day header by device id and closure number, then to that header's
        /// DeviceFiles row. Results for closures with no stored header are only logged, and any
        /// exception stops the remaining results and is logged.
        /// </summary>
        public void UpdateDitronDeviceDayVatsResult(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, string fileContent)
        {
            try
            {
                List<DitronRTDayVatsResponse> deviceVatsResponse = GetDeviceDayVatsStatusFromFile(fileContent, device.SerialNumber);

                foreach (DitronRTDayVatsResponse vats in deviceVatsResponse)
                {
                    string criteria = String.Format("DeviceId = {0} AND ClosureNumber = {1}", device.DeviceId, vats.closureNumber);
                    DeviceDayHeaders deviceDayHeader = unitOfWork.FindObject<DeviceDayHeaders>(CriteriaOperator.TryParse(criteria));
                    if (deviceDayHeader != null)
                    {
                        if (deviceDayHeader.DeviceFileId != null)
                        {
                            DeviceFiles deviceFile = unitOfWork.GetObjectByKey<DeviceFiles>(deviceDayHeader.DeviceFileId.DeviceFileId);
                            // A present operation id other than "0" means the closure was
                            // transmitted: sendResult "0" marks it accepted, and any other value
                            // marks it rejected with that value as ResultCode unless the file is
                            // already "RECEIVED OK", so an accepted file is never downgraded.
                            // Without an operation id the file goes back to TSN under the same
                            // guard.
                            if (String.IsNullOrEmpty(vats.operationId) == false && vats.operationId != "0")
                            {
                                if (vats.sendResult == "0")
                                {
                                    deviceFile.FileStatus = "SNT";
                                    deviceFile.AdEStatus = "RECEIVED OK";
                                    deviceFile.ResultCode = "OK";
                                }
                                else
                                {
                                    if (deviceFile.AdEStatus != "RECEIVED OK")
                                    {
                                        deviceFile.FileStatus = "REJ";
                                        deviceFile.AdEStatus = "NOT RECEIVED";
                                        deviceFile.ResultCode = vats.sendResult;
                                    }
                                }
                                // Sets ResultDescription from ResultCode; after an acceptance the
                                // code is "OK", which the table does not list, so the description
                                // becomes null.
                                CheckDitronResultErrorType(deviceFile);
                            }
                            else
                            {

                                if (deviceFile.AdEStatus != "RECEIVED OK")
                                {
                                    deviceFile.FileStatus = "TSN";
                                    deviceFile.AdEStatus = "NOT RECEIVED";
                                }
                            }
                            // Result file name, content, time and operation id are overwritten for
                            // every matched result, whatever the outcome.
                            deviceFile.ResultFileName = vats.ResultFilename;
                            deviceFile.ResultFileContent = vats.ResultFileContent;
                            deviceFile.ResultCreateTime = vats.closureDateTime;
                            deviceFile.OperationId = vats.operationId;
                            LogHelper.LogInfo(string.Format("Device File {0} has been updated.", deviceFile.DeviceFileId));
                        }
                    }
                    else
                        LogHelper.LogInfo(string.Format("Device Day Header not found for criteria {0}.", criteria));
                }

            }
            catch (Exception ex)
            {
                string message = string.Format("{0}, {1}", ex.Message, ex.StackTrace);
                SaveLogToDatabase("UpdateDeviceDayVatsResponse", "VATS_Status", message, 1);
            }
        }

        /// <summary>
        /// Translates a DTR result code into an Italian description. A null code gives "N/A", "0"
        /// gives "File OK", and any unlisted code, including "OK", clears the description.
        /// </summary>
        void CheckDitronResultErrorType(DeviceFiles deviceFile)
        {

            //Ditron Error Code	Error Description
            //00000	Invalid XML
            //00200	Device not “ACTIVE”
            //00202	Manager not recognized
            //00203	Date in the future on the DateTimeDetection element
            //00204	Date in the future on the TechnicalIntervention / Date element
            //00206	Date in the future on the Signals / DateTime element
            //00207	Incongruity of Device Type and Section of Accounting Data
            //00208	Incongruous technical intervention data
            //00209	Inconsistent reporting data
            //00215	ATECO business category that doesn't exist
            //00216	Incongruity between Device Classification and Communication Endpoint
            //99999	XML with Digital Signature not compliant



            if (deviceFile.ResultCode == null) deviceFile.ResultDescription = "N/A";
            else switch (deviceFile.ResultCode)
                {
                    case "00000":
                        deviceFile.ResultDescription = "XML non conforme al tracciato";
                        break;
                    case "00200":
                        deviceFile.ResultDescription = "Dispositivo non “ATTIVATO”";
                        break;
                    case "00202":
                        deviceFile.ResultDescription = "Gestore non censtio";
                        break;
                    case "00203":
                        deviceFile.ResultDescription = "Data nel futuro sull’elemento DataOraRilevazione";
                        break;
                    case "00204":
                        deviceFile.ResultDescription = "Data nel futuro sull’elemento InterventoTecnico/DataOra";
                        break;
                    case "00206":
                        deviceFile.ResultDescription = "Data nel futuro sull’elemento Segnalazioni/DataOra";
                        break;
                    case "00207":
                        deviceFile.ResultDescription = "Incongruenza Tipo Dispositivo e Sezione Dati contabili";
                        break;
                    case "00208":
                        deviceFile.ResultDescription = "Dati intervento tecnico non congruenti";
                        break;
                    case "00209":
                        deviceFile.ResultDescription = "Dati segnalazioni non congruenti";
                        break;
                    case "00215":
                        deviceFile.ResultDescription = "Codice attività ATECO non esistente";
                        break;
                    case "00216":
                        deviceFile.ResultDescription = "Incongruenza Classificazione Dispositivo ed Endpoint di Trasmissione";
                        break;
                    case "99999":
                        deviceFile.ResultDescription = "XML con Firma non integra";
                        break;
                    case "0":
                        deviceFile.ResultDescription = "File OK";
                        break;
                    default: deviceFile.ResultDescription = null;
                        break;
                }
        }

        /// <summary>
        /// Extracts every dailyClosureResult element from DTR result text and deserializes each one
        /// on its own. Text that does not contain "xml" anywhere is wrapped in an &lt;xml&gt; root
        /// first, so a series of sibling elements still loads as one document. Each result gets its
        /// inner XML as result content and a name of the form
        /// serial-closureTime-number-ESITO-operationId.XML, with the closure number padded to four
        /// digits (7 becomes 0007). Elements that fail to deserialize are logged and skipped.
        /// </summary>
        public List<DitronRTDayVatsResponse> GetDeviceDayVatsStatusFromFile(string fileContent, string serialNumber)
        {
            string newxmlstr = fileContent;
            if (!newxmlstr.Contains("xml")) newxmlstr = "<xml>" + fileContent + "</xml>";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(newxmlstr);

            List<DitronRTDayVatsResponse> deviceVats = new List<DitronRTDayVatsResponse>();
            XmlNodeList nodeVatsStatusList = xmlDoc.GetElementsByTagName("dailyClosureResult");
            foreach (XmlNode vatsNode in nodeVatsStatusList)
            {
                string dailyClosureXml = "<dailyClosureResult>" + vatsNode.InnerXml + "</dailyClosureResult>";
                DitronRTDayVatsResponse vats = SMART.Models.XmlManager<DitronRTDayVatsResponse>.Deserialize(dailyClosureXml);
                if (vats != null)
                {
                    // Invariant culture keeps the time text free of culture-specific characters;
                    // "HH" is the 24-hour hour.
                    string closureTime = vats.closureDateTime.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture);
                    string closureNum = vats.closureNumber.ToString().PadLeft(4, '0');
                    vats.ResultFileContent = vatsNode.InnerXml;
                    string fileNameResult = string.Format("{0}-{1}-{2}-ESITO-{3}.XML", serialNumber, closureTime, closureNum, vats.operationId);
                    vats.ResultFilename = fileNameResult;
                    deviceVats.Add(vats);
                }
                else
                    LogHelper.LogInfo("Unable to deserialize Daily Closure Result. " + newxmlstr);
            }
            return deviceVats;

        }

        /// <summary>
        /// Reads one VAT entry from DTR text of the form key=value,key=value: the first pair's
        /// value is the VAT index and the second pair's value the rate, so "a=3,b=22.00" gives
        /// index 3 and rate 22.00, stored without dividing. An index that does not parse comes out
        /// as 0. The Vats link goes through the producer mapping.
        /// </summary>
        public void SaveDitronDeviceVat(UnitOfWork unitOfWork, string printerResponse, SMART.DataLayer.DevMon.Devices device)
        {
            try
            {
                if (String.IsNullOrEmpty(printerResponse)) throw new Exception("DitronSaveDeviceVat: " + printerResponse);
                string[] fields = printerResponse.Split(',');
                string[] subFields = fields[0].Split('=');
                string[] subFields2 = fields[1].Split('=');
                int vatIndex = -1;
                int.TryParse(subFields[1], out vatIndex);
                int producerVatId = GetProducerVatId(unitOfWork, device, vatIndex);
                if (vatIndex >= 0)
                {
                    decimal vatRate = 0;
                    decimal.TryParse(subFields2[1], out vatRate);
                    DeviceVats deviceVat = device.DeviceVatsCollection.FirstOrDefault(x => x.VatIndex == vatIndex);
                    if (deviceVat != null)
                        deviceVat.VatRate = vatRate;
                    else
                    {
                        deviceVat = new DeviceVats(unitOfWork);
                        deviceVat.DeviceId = device;
                        deviceVat.VatIndex = vatIndex;
                        deviceVat.VatRate = vatRate;
                    }
                    deviceVat.VatId = unitOfWork.GetObjectByKey<Vats>(producerVatId);
                    device.VatsLastReadTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("DitronSaveDeviceVat", "DVT", message, 1);
            }
        }

        /// <summary>
        /// Reads one department from DTR key=value text: pair 0 is the department index, pair 1 the
        /// description, pair 4 the VAT index, so at least five pairs are needed. The row is written
        /// only when GetProducerVatId does not return -1, which its fallback gives when the VAT
        /// index itself is -1. The brand department link is set even when no brand department
        /// matches, leaving it null.
        /// </summary>
        public void SaveDitronDeviceDepartment(UnitOfWork unitOfWork, string printerResponse, SMART.DataLayer.DevMon.Devices device)
        {
            try
            {
                if (String.IsNullOrEmpty(printerResponse)) throw new Exception("SaveDeviceDepartmentDitron.Response: " + printerResponse);
                string[] fields = printerResponse.Split(',');
                string[] subFields = fields[0].Split('=');
                string[] subFields2 = fields[1].Split('=');
                string[] subFields3 = fields[4].Split('=');
                int departmentIndex = -1;
                int.TryParse(subFields[1], out departmentIndex);

                int vatIndex = -1;
                int.TryParse(subFields3[1], out vatIndex);
                // Substring(1, Length - 1) drops only the first character of the value; a trailing
                // character is kept.
                string description = subFields2[1].Substring(1, subFields2[1].Length - 1);
                int producerVatId = GetProducerVatId(unitOfWork, device, vatIndex);
                if (producerVatId != -1)
                {
                    DeviceDepartments deviceDepartment = device.DeviceDepartmentsCollection.FirstOrDefault(x => x.DepartmentIndex == departmentIndex);
                    if (deviceDepartment != null)
                    {
                        deviceDepartment.DepartmentName = description;
                        deviceDepartment.VatIndex = vatIndex;
                    }
                    else
                    {
                        deviceDepartment = new DeviceDepartments(unitOfWork);
                        deviceDepartment.DeviceId = device;
                        deviceDepartment.DepartmentIndex = departmentIndex;
                        deviceDepartment.DepartmentName = description;
                        deviceDepartment.VatIndex = vatIndex;
                    }
                    deviceDepartment.VatId = unitOfWork.GetObjectByKey<Vats>(producerVatId);
                    Departments refDepartment = device.StoreId.BrandId.DepartmentsCollection.FirstOrDefault(x => x.DepartmentIndex == departmentIndex);
                    deviceDepartment.DepartmentId = refDepartment;
                    deviceDepartment.Save();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                string message = string.Format("DeviceId: {0}, {1}", device.DeviceId, ex.Message);
                SaveLogToDatabase("SaveDeviceDepartmentDitron", "VAT", message, 1);
            }
        }
        /// <summary>
        /// Translates a device-reported VAT index into a Vats key through the producer's mapping
        /// table; with no mapping the index itself is returned. If a producer maps index 1 to Vats
        /// key 7, index 1 gives 7, while an unmapped index 3 gives 3.
        /// </summary>
        public int GetProducerVatId(UnitOfWork unitOfWork, SMART.DataLayer.DevMon.Devices device, int vatIndex)
        {
            ProducerVats producerVat = device.ProductId.ProducerId.ProducerVatsCollection.FirstOrDefault(x => x.VatIndex == vatIndex);
            if (producerVat != null) return producerVat.VatId.VatId;

            return vatIndex;
        }

        /// <summary>
        /// Runs the issue checks after an upload with an IssueManager bound to the same unit of
        /// work. The VAT and department check runs only when VAT data has never been read or was
        /// read less than ten minutes ago: read 4 minutes ago it runs, 15 minutes ago it is
        /// skipped. Errors are only logged.
        /// </summary>
        public void FinalizeUpload(SMART.DataLayer.DevMon.Devices device, UnitOfWork unitOfWork)
        {
            try
            {
                IssueManager issueManager = new IssueManager(unitOfWork);
                issueManager.QuickCheckDevice(device);

                if (device.VatsLastReadTime == null || device.VatsLastReadTime.Value.AddMinutes(10) > DateTime.Now)
                    issueManager.CheckDeviceVATandDEPT(device);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Splits one TSH lottery file and its result file, which can cover several transmission
        /// operations, into one LOT DeviceFile per operation, ready to pass to UploadFile. Each
        /// part keeps only the receipts of its operation, gets a result built from those receipts,
        /// and is named after the serial, the first receipt's result time, its shift number and the
        /// operation id. Any error is logged and the files built so far are returned.
        /// </summary>
        public List<DeviceFile> DeserializeToshibaLotteryFiles(DeviceFile file, SMART.DataLayer.DevMon.Devices device)
        {
            List<DeviceFile> deviceFiles = new List<DeviceFile>();
            try
            {
                if (string.IsNullOrEmpty(file.FileContent) || string.IsNullOrEmpty(file.ResultFileContent)) throw new Exception("Invalid Toshiba Lottery File.");

                if (LogHelper.IsDebugEnabled)
                {
                    LogHelper.LogDebug("LotteryFile: \n" + file.FileContent);
                    LogHelper.LogDebug("LotteryResultFile: \n" + file.ResultFileContent);
                }

                ToshibaLottery lottery = SMART.Models.XmlManager<ToshibaLottery>.Deserialize(file.FileContent);
                ToshibaLotteryResult lotteryResult = SMART.Models.XmlManager<ToshibaLotteryResult>.Deserialize(file.ResultFileContent);
                if (lottery == null || lotteryResult == null) throw new Exception("Error deserializing Toshiba Lottery File.");

                List<string> distinctOperations = GetDistinctLotteryOperations(lotteryResult);

                foreach (string operation in distinctOperations)
                {
                    DocumentiLotteriaDocumentoLotteria firstReceipt = lotteryResult.DocumentoLotteria.FirstOrDefault(l => l.IdOperazione == operation);
                    // The shift number is the first four characters of the first receipt's
                    // Progressivo, and its result date becomes the file time;
                    // SaveLotteryResultToDatabase later cuts the shift back out of the name as the
                    // closure number.
                    string shiftNumber = firstReceipt.Progressivo.Substring(0, 4);
                    DateTime createTime = firstReceipt.DataEsito;

                    List<DocumentiLotteriaDocumentoLotteria> receipts = GetReceiptsForOperation(lotteryResult, operation);
                    ToshibaLottery lotteryFile = GetLotteryFileForOperation(lottery, receipts);
                    SMART.Models.LotteryResult.LotteryResult resultFile = GetLotteryResultFile(operation, createTime, receipts);

                    DeviceFile deviceFile = new DeviceFile();
                    deviceFile.CreateTime = createTime;
                    deviceFile.Device = device.DeviceId.ToString();
                    // Content is serialized to bytes and decoded as UTF-8, matching the UTF-8
                    // deserialization in the LOT branch of SaveDeviceFileToDatabase.
                    deviceFile.FileContent = System.Text.Encoding.UTF8.GetString(SMART.Models.XmlManager<ToshibaLottery>.Serialize(lotteryFile));
                    // "HH" is a 24-hour hour, so 14:05 shows as 14.
                    deviceFile.FileName = string.Format("{0}-{1:yyyyMMddTHHmmss}-{2}-{3}-LOTTERIA.xml", device.SerialNumber, createTime, shiftNumber, operation);
                    deviceFile.FileType = "LOT";
                    deviceFile.ResultFileContent = System.Text.Encoding.UTF8.GetString(SMART.Models.XmlManager<SMART.Models.LotteryResult.LotteryResult>.Serialize(resultFile));
                    deviceFile.ResultFileName = string.Format("{0}-{1:yyyyMMddTHHmmss}-{2}-{3}-LOTTERIAESITO.xml", device.SerialNumber, createTime, shiftNumber, operation);

                    deviceFiles.Add(deviceFile);

                }

            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return deviceFiles;
        }

        /// <summary>
        /// Collects operation ids in first-seen order without duplicates.
        /// </summary>
        List<string> GetDistinctLotteryOperations(ToshibaLotteryResult lotteryResult)
        {
            List<string> operations = new List<string>();
            foreach (DocumentiLotteriaDocumentoLotteria lottery in lotteryResult.DocumentoLotteria)
            {
                if (!operations.Contains(lottery.IdOperazione)) operations.Add(lottery.IdOperazione);
            }
            return operations;
        }

        /// <summary>
        /// Returns the result receipts of one operation in file order.
        /// </summary>
        List<DocumentiLotteriaDocumentoLotteria> GetReceiptsForOperation(ToshibaLotteryResult lotteryResult, string operation)
        {
            List<DocumentiLotteriaDocumentoLotteria> receipts = new List<DocumentiLotteriaDocumentoLotteria>();
            foreach (DocumentiLotteriaDocumentoLotteria lottery in lotteryResult.DocumentoLotteria)
            {
                if (lottery.IdOperazione == operation) receipts.Add(lottery);
            }
            return receipts;

        }

        /// <summary>
        /// Returns a copy of the lottery file holding only the commercial documents whose
        /// NumeroProgressivo equals the Progressivo of one of the given receipts. Documents to drop
        /// are collected during the loop and removed from a separate list afterwards, which is then
        /// written back to the copy as an array.
        /// </summary>
        ToshibaLottery GetLotteryFileForOperation(ToshibaLottery lottery, List<DocumentiLotteriaDocumentoLotteria> receipts)
        {
            ToshibaLottery singleOperation = lottery.Clone();

            List<DocumentoCommerciale> removedReceipts = new List<DocumentoCommerciale>();
            foreach (DocumentoCommerciale receipt in singleOperation.DocumentoCommerciale)
            {
                DocumentiLotteriaDocumentoLotteria foundReceipt = receipts.FirstOrDefault(r => r.Progressivo == receipt.NumeroProgressivo);
                if (foundReceipt == null) removedReceipts.Add(receipt);
            }

            List<DocumentoCommerciale> lotteryReceipts = singleOperation.DocumentoCommerciale.ToList();
            foreach (DocumentoCommerciale receipt in removedReceipts) lotteryReceipts.Remove(receipt);

            singleOperation.DocumentoCommerciale = lotteryReceipts.ToArray();

            return singleOperation;
        }

        /// <summary>
        /// Builds the per-operation result: operation id, receipt count as text, time and outcome.
        /// No Errori are set, so a rejected part is stored as REJ by SaveDeviceFileToDatabase
        /// without a result code.
        /// </summary>
        SMART.Models.LotteryResult.LotteryResult GetLotteryResultFile(string operation, DateTime createTime, List<DocumentiLotteriaDocumentoLotteria> receipts)
        {
            SMART.Models.LotteryResult.LotteryResult lotteryResult = new SMART.Models.LotteryResult.LotteryResult();
            lotteryResult.IdOperazione = operation;
            lotteryResult.NumElementi = receipts.Count.ToString();
            lotteryResult.DataOra = createTime;
            lotteryResult.Esito = GetLotteryResultFileStatus(receipts);
            return lotteryResult;
        }

        /// <summary>
        /// AC only when every receipt's Esito is exactly "OK"; the first other value makes it SC,
        /// and an empty list gives AC. SaveDeviceFileToDatabase maps AC to SNT and SC to REJ.
        /// </summary>
        SMART.Models.LotteryResult.EsitoType GetLotteryResultFileStatus(List<DocumentiLotteriaDocumentoLotteria> receipts)
        {
            foreach (DocumentiLotteriaDocumentoLotteria receipt in receipts)
            {
                if (receipt.Esito != "OK") return SMART.Models.LotteryResult.EsitoType.SC;
            }
            return SMART.Models.LotteryResult.EsitoType.AC;
        }
    }
}
