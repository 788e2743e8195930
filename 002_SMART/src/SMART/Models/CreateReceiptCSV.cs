/*
 * Turns decoded receipts from a device file into a semicolon-separated CSV and ships CSV files to
 * an SFTP server. CreateCSV hands the file content to DecodeReceipt, then writes, per receipt, one
 * row per product, one per payment, a total row and ANNULLO or ALTRI ANNULLI rows when those
 * amounts are non-zero; every row repeats the same first seven columns. InitializeSFTPSettings
 * reads the DGFEReceiptSFTP settings rows into an SFTPSettings, which SendCSVFiles or
 * SendCSVManually pass to SFTPManager for a connect, upload and disconnect sequence. It returns
 * null when no URL is configured, so its result needs a null check before reaching the senders.
 */
using DevExpress.Xpo;
using SMART.Alerts;
using SMART.DataLayer;
using SMART.DataLayer.DevMon;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SMART.Models
{
    public class CreateReceiptCSV
    {
        /// <summary>
        /// Creates a CSV file with the given device file data.
        /// </summary>
        /// <param name="deviceFile">The device file data.</param>
        /// <param name="csvFilePath">The path to save the CSV file.</param>
        public void CreateCSV(DeviceFiles deviceFile, string csvFilePath)
        {
            // Create the directory if it doesn't exist
            if (!Directory.Exists(csvFilePath))
            {
                Directory.CreateDirectory(csvFilePath);
            }

            var csv = new StringBuilder();
            // The header has 15 columns and no line break; the empty-content branch writes it
            // alone, and the other branch adds the break before the first data row.
            csv.Append("MATRICOLA DISPOSITIVO;DOCUMENTO;CHECKNUMBER;MP_NAME;POS_NAME_CLOSED;DATEOFCHECKIN;TIMEOFBILL;ITEM_NAME;TAX_RATE;TOTAL;TOTAL_EXCLTAX;LINETAX;DISCOUNTTOTAL;TMED_NAME;TOTAL_LINETAX");

            // The Italian culture is used only for the month abbreviation in DATEOFCHECKIN; the N2
            // amounts below use the thread's current culture, so their separators depend on where
            // the process runs.
            var culture = new CultureInfo("IT");

            // Null or empty content still produces a header-only file, so each device file gets a
            // CSV.
            if (string.IsNullOrEmpty(deviceFile.FileContent))
            {
                var filePath = Path.Combine(csvFilePath, $"{deviceFile.FileName}.csv");

                File.WriteAllText(filePath, csv.ToString());
            }
            else
            {
                var receipts = DecodeReceipt(deviceFile);
                csv.AppendLine();

                foreach (var receipt in receipts)
                {
                    foreach (var product in receipt.ProductRows)
                    {
                        string percent = "%";
                        var discount = product.IsDiscount ? product.DiscountTotal.ToString("N2") : string.Empty;
                        // Product row fills 14 of the 15 columns: TMED_NAME is left empty and
                        // TOTAL_LINETAX is absent. LINETAX gets a percent sign appended, and
                        // DISCOUNTTOTAL stays blank unless the row is a discount.
                        var productLine = $"{receipt.PrinterSN};{receipt.ReceiptNumber};{receipt.CheckNumber};\"{receipt.MPName}\";{receipt.PosNameClosed};{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};{GetTimeAsHHMSS(receipt.TimeOfBill)};\"{product.ProductDescription}\";{product.VATRate.ToString("N2")};{product.TotalPrice.ToString("N2")};{product.TotalExclTax.ToString("N2")};{product.LineTax.ToString()}{percent};{discount};";
                        csv.AppendLine(productLine);
                    }

                    foreach (var payment in receipt.PaymentRows)
                    {
                        string type;
                        // Checked in order on the upper-cased name: exactly CASH or containing
                        // CONTANT wins before TICKET, and any other name counts as electronic.
                        if (payment.Name.ToUpper() == "CASH" || payment.Name.ToUpper().Contains("CONTANT"))
                        {
                            type = $"Pagamento Contanti";
                        }
                        else if (payment.Name.ToUpper().Contains("TICKET"))
                        {
                            type = $"Pagamento Ticket";
                        }
                        else
                        {
                            type = "Pagamento Elettronico";
                        }
                        // TOTAL is the paid value minus the change, e.g. Value 50.00 and Rest
                        // 12.30 give 37.70; the raw payment name goes into TMED_NAME.
                        var paymentLine = $"{receipt.PrinterSN};{receipt.ReceiptNumber};{receipt.CheckNumber};\"{receipt.MPName}\";{receipt.PosNameClosed};{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};{GetTimeAsHHMSS(receipt.TimeOfBill)};\"{type}\";;{(payment.Value - payment.Rest).ToString("N2")};;;;\"{payment.Name}\"";
                        csv.AppendLine(paymentLine);
                    }

                    // TOTAL is recomputed as the sum of the product rows' TotalPrice, while the
                    // last column takes the receipt's own TotalLineTax.
                    var totalGeneralLine = $"{receipt.PrinterSN};{receipt.ReceiptNumber};{receipt.CheckNumber};\"{receipt.MPName}\";{receipt.PosNameClosed};{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};{GetTimeAsHHMSS(receipt.TimeOfBill)};TOTALE Complesivo;;{receipt.ProductRows.Sum(x => x.TotalPrice).ToString("N2")};;;;di cui IVA;{receipt.TotalLineTax.ToString("N2")}";
                    csv.AppendLine(totalGeneralLine);

                    if (receipt.Annullo != decimal.Zero)
                    {
                        var annulloLine = $"{receipt.PrinterSN};{receipt.ReceiptNumber};{receipt.CheckNumber};\"{receipt.MPName}\";{receipt.PosNameClosed};{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};{GetTimeAsHHMSS(receipt.TimeOfBill)};ANNULLO;;{receipt.Annullo.ToString("N2")};;;;;";

                        csv.AppendLine(annulloLine);
                    }

                    if (receipt.OtherAnnullo != decimal.Zero)
                    {
                        var otherAnnulloLine = $"{receipt.PrinterSN};{receipt.ReceiptNumber};{receipt.CheckNumber};\"{receipt.MPName}\";{receipt.PosNameClosed};{receipt.ReceiptDate.ToString("dd-MMM-yy", culture)};{GetTimeAsHHMSS(receipt.TimeOfBill)};ALTRI ANNULLI;;{receipt.OtherAnnullo.ToString("N2")};;;;;";

                        csv.AppendLine(otherAnnulloLine);
                    }
                }

                // WriteAllText replaces an existing file of the same name, so re-running on the
                // same device file overwrites the earlier CSV.
                var filePath = Path.Combine(csvFilePath, $"{deviceFile.FileName}.csv");
                File.WriteAllText(filePath, csv.ToString());

            }
        }


        /// <summary>
        /// Decodes the receipt from the given device file data.
        /// </summary>
        /// <param name="deviceFile">The device file data.</param>
        /// <returns>The decoded receipt.</returns>
        public List<Receipt> DecodeReceipt(DeviceFiles deviceFile)
        {
            // Parsing is left entirely to BravedorReceiptDecoder over the raw FileContent;
            // CreateCSV iterates each receipt's ProductRows and PaymentRows, so these must not be
            // null.
            BravedorReceiptDecoder decoder = new BravedorReceiptDecoder(deviceFile.FileContent);
            return decoder.GetReceipts();
        }

        /// <summary>
        /// Retrieves the time in HH:mm:ss format from a TimeSpan object.
        /// </summary>
        /// <param name="timeSpan">The TimeSpan object.</param>
        /// <returns>The time in HH:mm:ss format.</returns>
        private string GetTimeAsHHMSS(TimeSpan timeSpan)
        {
            // The span's ticks become a time on the first day of year 1, so only the time of day
            // prints: 14:05:09 stays 14:05:09, while a 25-hour span wraps to 01:00:00.
            var date = new DateTime(timeSpan.Ticks);
            return date.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Sends CSV files to the SFTP server.
        /// </summary>
        /// <param name="sftpSettings">The SFTP settings.</param>
        public void SendCSVFiles(SFTPSettings sftpSettings)
        {
            try
            {
                // Uploads the contents of the local CSVPath folder to SFTPRemoteDirectory; any
                // failure is logged and swallowed, so callers get no signal that nothing was sent.
                var sftpManager = new SFTPManager(sftpSettings.SFTPURL, sftpSettings.SFTPPort, sftpSettings.SFTPUserName, sftpSettings.SFTPPassword, sftpSettings.CSVPath, sftpSettings.SFTPRemoteDirectory);
                sftpManager.Connect();
                sftpManager.UploadAllFilesFromLocalDirectory();
                sftpManager.Disconnect();
                LogHelper.LogInfo("All files were sent to SFTP server");
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Could not send CSV Files to SFTP server", ex);
            }
        }

        /// <summary>
        /// Same connect, upload and disconnect sequence as SendCSVFiles, but for one file, and the
        /// failure is logged and rethrown so the caller can report it.
        /// </summary>
        public void SendCSVManually(SFTPSettings sftpSettings, string file)
        {
            try
            {
                var sftpManager = new SFTPManager(sftpSettings.SFTPURL, sftpSettings.SFTPPort, sftpSettings.SFTPUserName, sftpSettings.SFTPPassword, sftpSettings.CSVPath, sftpSettings.SFTPRemoteDirectory);
                sftpManager.Connect();
                sftpManager.UploadFile(file);
                sftpManager.Disconnect();
                LogHelper.LogInfo("File sent to SFTP server");
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Could not send CSV File to SFTP server", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Initializes the SFTP settings from the database.
        /// </summary>
        /// <param name="session">The database session.</param>
        /// <param name="csvFilePath">The CSV file path.</param>
        /// <returns>The initialized SFTP settings.</returns>
        public SFTPSettings InitializeSFTPSettings(Session session, Settings csvFilePath)
        {
            // LIKE fetches every setting whose name starts with DGFEReceiptSFTP in one query; the
            // individual rows are then picked by exact name in memory.
            var xpCollection = new XPCollection<Settings>(session, DevExpress.Data.Filtering.CriteriaOperator.Parse("SettingName LIKE 'DGFEReceiptSFTP%' "));

            // Without the URL row there is nothing to send to, so no settings are returned.
            if (xpCollection.Where(x => x.SettingName == "DGFEReceiptSFTPURL").FirstOrDefault() == null)
            {
                Alerts.LogHelper.LogInfo("No SFTP URL found, no receipts will be sent");
                return null;
            }

            // Port text goes through Convert.ToInt32, which throws on non-numeric text; the
            // password is stored encrypted and is decrypted before use. CSVPath comes from the
            // separate Settings row passed in.
            SFTPSettings sFTPSettings = new SFTPSettings()
            {
                SFTPURL = xpCollection.Where(x => x.SettingName == "DGFEReceiptSFTPURL").FirstOrDefault().SettingValue,
                SFTPPort = Convert.ToInt32(xpCollection.Where(x => x.SettingName == "DGFEReceiptSFTPPort").FirstOrDefault().SettingValue),
                SFTPUserName = xpCollection.Where(x => x.SettingName == "DGFEReceiptSFTPUsername").FirstOrDefault().SettingValue,
                SFTPPassword = EncryptionManager.DecryptStringAES(xpCollection.Where(x => x.SettingName == "DGFEReceiptSFTPPassword").FirstOrDefault().SettingValue),
                SFTPRemoteDirectory = xpCollection.Where(x => x.SettingName == "DGFEReceiptSFTPRemoteDirectory").FirstOrDefault().SettingValue,
                CSVPath = csvFilePath.SettingValue
            };
            return sFTPSettings;
        }
    }
}
