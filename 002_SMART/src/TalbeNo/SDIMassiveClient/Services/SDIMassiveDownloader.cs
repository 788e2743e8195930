/*
 * Builds, signs and submits bulk download requests through an ISDIMassiveServiceClient, then
 * checks their outcome and imports the returned archive into the database. CreateRequestXml and
 * SerializeToXml build the request XML, and SignFileAndReturnBytes can sign it. Submission goes
 * through inoltroRichiesta on the client, called from InoltroRichiesta, DownloadCorrispettiviFile
 * and CreateMassiveDownloadRequest. DownloadCorrispettiviFile stores the returned IdRichiesta on
 * an SDIMassiveRequests row. ProcessMassiveDownloadRequestAsync later reads that row's state and,
 * on ST03, saves the archive to the output directory. It then hands the archive to
 * ExtractAndTransformCorrispettiviZip, which turns each XML file into an AEDeviceDayHeaders row
 * with AEDeviceDayVats children, all on one caller-supplied UnitOfWork committed at several
 * points.
 */
using SMART.Alerts.Service.SDIMassiveDownloadClient;
using SMART.Alerts.Service.ServiziMassivi.Models;
using TalbeNo.SDIMassiveClient.Configuration;
using TalbeNo.SDIMassiveClient.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.IO.Compression;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using SMART.DataLayer.DevMon;
using SMART.Alerts;
using SMART.Alerts.Service;

namespace TalbeNo.SDIMassiveClient.Services
{
    /// <summary>
    /// Keeps one configuration and one service client for its whole lifetime. The configuration
    /// constructor fixes both, and the request, signing and download methods read them.
    /// </summary>
    public class SDIMassiveDownloader
    {
        /// <summary>
        /// Supplies the certificate path and password, service URL, output directory and polling
        /// limits. It stays null when the parameterless constructor is used.
        /// </summary>
        private readonly SDIMassiveConfig _config;
        /// <summary>
        /// Either the test client or the certificate-backed real client. Every remote call made by
        /// this class goes through it, so switching UseTestService changes all of them at once.
        /// </summary>
        private readonly ISDIMassiveServiceClient _serviceClient;

        /// <summary>
        /// The configuration is validated first, before the test or real client is chosen, and a
        /// certificate is only read when the real client is needed.
        /// </summary>
        public SDIMassiveDownloader(SDIMassiveConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _config.ValidateConfiguration();

            if (_config.UseTestService)
            {
                _serviceClient = new TestSDIMassiveServiceClient();
            }
            else
            {
                // Declared outside the try so the certificate loaded inside it can be passed to
                // the real client after the catch.
                X509Certificate2 cert = null;
                // Any failure while checking or loading the certificate, including the two
                // exceptions thrown here, is logged with the path and rethrown, so construction
                // fails and no half-built instance is returned.
                try
                {
                    // Check if certificate file exists
                    if (!File.Exists(_config.CertificatePath))
                    {
                        // The message shows the full path and the current directory, because a
                        // relative CertificatePath is resolved against the process working
                        // directory, not the executable's folder.
                        throw new FileNotFoundException($"Certificate file not found at: {Path.GetFullPath(_config.CertificatePath)}\nCurrent directory: {Directory.GetCurrentDirectory()}\nPlease ensure the certificate is deployed to the correct location.");
                    }

                    // A wrong password or an unreadable file throws here, and that exception
                    // reaches the catch below.
                    cert = new X509Certificate2(_config.CertificatePath, _config.CertificatePassword);
                    
                    // Validate certificate content
                    if (cert == null || string.IsNullOrEmpty(cert.Thumbprint))
                    {
                        throw new InvalidOperationException($"Failed to load certificate from: {_config.CertificatePath}\nCertificate appears to be invalid or empty.");
                    }
                    
                    System.Diagnostics.Debug.WriteLine($"✓ Certificate loaded successfully: {cert.Thumbprint}");
                }
                catch (Exception ex)
                {
                    var errorMsg = $"Certificate loading failed:\nPath: {_config.CertificatePath}\nError: {ex.Message}";
                    LogHelper.LogError(errorMsg, ex);
                    // A bare throw keeps the original exception type and stack trace, so callers
                    // see, for example, the FileNotFoundException rather than a wrapper.
                    throw;
                }

                // The loaded certificate travels with the service URL into the real client.
                _serviceClient = new RealSDIMassiveServiceClient(_config.ServiceUrl, cert);
            }
        }

        /// <summary>
        /// Leaves _config and _serviceClient null. On such an instance only members that read
        /// neither field work, such as the static helpers, CreateRequestXml, CreateFileRichiestaXML
        /// and ExtractAndTransformCorrispettiviZip.
        /// </summary>
        public SDIMassiveDownloader()
        {
        }

        // Convert an XML string to Base64
        public static string XmlStringToBase64(string xml)
        {
            // Example: "<a/>" becomes the UTF-8 bytes 3C 61 2F 3E, which encode to "PGEvPg==".
            if (xml == null) throw new ArgumentNullException(nameof(xml));
            // Convert the string to a byte array using UTF8 encoding
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xml);
            // Convert the byte array to Base64
            return Convert.ToBase64String(xmlBytes);
        }

        // Convert an XML string to a byte array
        public static byte[] XmlStringToByteArray(string xml)
        {
            // Produces the same bytes that XmlStringToBase64 encodes, without the Base64 step.
            if (xml == null) throw new ArgumentNullException(nameof(xml));
            // Convert the string to a byte array using UTF8 encoding
            return Encoding.UTF8.GetBytes(xml);
        }

        // Convert a byte array to an XmlDocument
        public static XmlDocument XmlDocumentFromBytes(byte[] xmlBytes)
        {
            // StreamReader decodes the bytes as UTF-8 and skips a leading byte order mark.
            // Malformed XML makes Load throw an XmlException. Whitespace nodes are kept, so child
            // lists may contain text nodes between elements.
            if (xmlBytes == null) throw new ArgumentNullException(nameof(xmlBytes));
            // Create a new XmlDocument
            var xmlDoc = new XmlDocument
            {
                PreserveWhitespace = true // Preserve whitespace to match the input XML
            };
            // Use a MemoryStream and StreamReader to load the XML from the byte array
            using (var ms = new MemoryStream(xmlBytes))
            using (var sr = new StreamReader(ms, Encoding.UTF8))
            {
                xmlDoc.Load(sr);
            }
            return xmlDoc;
        }
        /// <summary>
        /// Sends the row's stored FileName and RequestFile as they are, without building or signing
        /// anything here. Only the returned IdRichiesta is written back to the row.
        /// </summary>
        public void DownloadCorrispettiviFile(UnitOfWork unitOfWork, SDIMassiveRequests pendingRequest)
        {
            var invoiceRequest = new InoltroRichiestaRequestType
            {
                FileRichiesta = new FileType
                {
                    NomeFile = pendingRequest.FileName,
                    File = pendingRequest.RequestFile
                }
            };
            LogHelper.LogDebug($"InoltroRichiesta NomeFile: {invoiceRequest.FileRichiesta.NomeFile}");
            Console.Write("Submitting request to SDI... ");
            var invoiceResponse = _serviceClient.inoltroRichiesta(invoiceRequest);
            // An Errore in the response throws before RequestId is set, so the row is left
            // unsubmitted and nothing is committed.
            if (invoiceResponse.Errore != null) throw new Exception(string.Format("Inoltro Request returned error {0} - {1}", invoiceResponse.Errore.Codice, invoiceResponse.Errore.Descrizione));
            // ProcessMassiveDownloadRequestAsync rejects rows whose RequestId is null. Storing and
            // committing the id here is what makes the row ready to be polled.
            pendingRequest.RequestId = invoiceResponse.IdRichiesta;
            unitOfWork.CommitChanges();
        }
        /// <summary>
        /// Returns IdRichiesta without looking at Errore and without saving anything. Checking the
        /// response and persisting the id are left to the caller.
        /// </summary>
        public string InoltroRichiesta(string filename, byte[] fileBytes)
        {
            var invoiceRequest = new InoltroRichiestaRequestType
            {
                FileRichiesta = new FileType
                {
                    NomeFile = filename,
                    File = fileBytes
                }
            };
            LogHelper.LogDebug($"InoltroRichiesta NomeFile: {invoiceRequest.FileRichiesta.NomeFile}");
            Console.Write("Submitting request to SDI... ");
            var invoiceResponse = _serviceClient.inoltroRichiesta(invoiceRequest);

            return invoiceResponse.IdRichiesta;
        }
        /// <summary>
        /// Blocks the calling thread on the async version. GetAwaiter().GetResult() rethrows any
        /// exception directly instead of wrapping it in an AggregateException.
        /// </summary>
        public SDIMassiveDownloadResult ProcessMassiveDownloadRequest(SDIMassiveRequests pendingRequest, UnitOfWork unitOfWork, List<string> vat = default) 
        {
            return ProcessMassiveDownloadRequestAsync(pendingRequest, unitOfWork, vat).GetAwaiter().GetResult();
        }
        public async Task<SDIMassiveDownloadResult> ProcessMassiveDownloadRequestAsync(SDIMassiveRequests pendingRequest, UnitOfWork unitOfWork, List<string> vat = default)
        {
            // A row that was never submitted is rejected before any remote call, and nothing is
            // committed on this path.
            if (pendingRequest.RequestId == null)
            {
                return SDIMassiveDownloadResult.Failure("Invalid request ID returned from SDI");
            }
            // Only the ST03 branch replaces this empty result. A Stato value not matched below
            // therefore falls through, and this default is returned after the commit at the end.
            var finalResult = new SDIMassiveDownloadResult();
            try
            {
                // Check request status(DOWNLOADING XML FILE)
                var statusRequest = new EsitoRichiestaRequestType
                {
                    IdRichiesta = pendingRequest.RequestId.ToString()
                };

                //Status Code and Message
                var esitoResponse = _serviceClient.esitoRichiesta(statusRequest);
                // The ST00, ST01 and ST02 branches return from inside the try, leaving before the
                // LatestMessageTime update and CommitChanges at the end. The status fields they
                // set are saved only if the caller commits the UnitOfWork.
                if (esitoResponse.Stato == StatoType.ST00)
                {
                    pendingRequest.StatusCode = "ST00";
                    pendingRequest.StatusMessage = "ID not valid";
                    return SDIMassiveDownloadResult.Failure("ID not valid", esitoResponse.Stato);
                }

                if (esitoResponse.Stato == StatoType.ST01)
                {
                    // Still processing - save the request ID to process later
                    LogHelper.LogDebug($"Request {pendingRequest.RequestId} is still being processed (ST01). Will check again later.");
                    pendingRequest.StatusCode = "ST01";
                    pendingRequest.StatusMessage = $"Request {pendingRequest.RequestId} is still being processed.";
                    return SDIMassiveDownloadResult.Pending("ID not valid", DateTime.Now);
                }

                if (esitoResponse.Stato == StatoType.ST02)
                {
                    // Request Error - extract error information
                    string errorMessage = "";
                    // The message comes from the attached outcome file when there is one. A parse
                    // failure puts the parse error text in the message instead, and with no file
                    // the stored message stays empty.
                    if (esitoResponse.EsitoFile != null)
                    {
                        try
                        {
                            errorMessage = InterpretEsitoXML(esitoResponse, errorMessage);
                        }
                        catch (Exception ex)
                        {
                            errorMessage = "Failed to parse error details: " + ex.Message;
                        }
                    }
                    pendingRequest.StatusCode = "ST02";
                    pendingRequest.StatusMessage = errorMessage;
                    LogHelper.LogError($"Request {pendingRequest.RequestId} returned error status (ST02): {errorMessage}");
                    return SDIMassiveDownloadResult.Failure($"Request Error: {errorMessage}", esitoResponse.Stato);
                }

                // In the success path the outcome file names the archive to fetch; the archive is
                // downloaded, written to OutputDirectory and imported before the row is marked
                // ST03.
                if (esitoResponse.Stato == StatoType.ST03)
                {
                    LogHelper.LogInfo($"Request {pendingRequest.RequestId} is ready for download (ST03). Downloading file...");

                    byte[] resultFileXml = esitoResponse.EsitoFile.File;
                    var xmlDocument = XmlDocumentFromBytes(resultFileXml);
                    // A bare-name XPath such as //Archivio matches only elements with no
                    // namespace. If nothing matches, the next line throws, and the catch turns
                    // that into the generic failure.
                    XmlNode archiveNode = xmlDocument.SelectSingleNode("//Archivio");
                    // The text of the first child node of the first Archivio element is the only
                    // id sent, so a single archive is fetched per call.
                    var idFile = archiveNode.FirstChild.InnerText;
                    var fileRequestType = new ScaricoFileRequestType
                    {
                        IdRichiesta = pendingRequest.RequestId,
                        IdFile = idFile   // dynamically chosen XAdES file ID
                    };
                    var finalResultFile = _serviceClient.scaricoFile(fileRequestType);
                    // Path.GetFileName drops any directory part of the name the service sent, and
                    // empty, "." or ".." names are refused. The file therefore lands directly in
                    // OutputDirectory; for example, "x/../a.zip" is reduced to "a.zip".
                    string archiveFileName = Path.GetFileName(finalResultFile.ArchivioFile.NomeFile);
                    if (string.IsNullOrEmpty(archiveFileName) || archiveFileName == "." || archiveFileName == "..")
                    {
                        throw new InvalidDataException($"Invalid archive file name: {finalResultFile.ArchivioFile.NomeFile}");
                    }
                    // The path is joined with a backslash; for example, OutputDirectory C:\Out and
                    // a.zip give C:\Out\a.zip. An existing file with that name is overwritten by
                    // WriteAllBytes.
                    string filepath = _config.OutputDirectory + "\\" + archiveFileName;
                    File.WriteAllBytes(filepath, finalResultFile.ArchivioFile.File);
                    // Extraction runs on a thread-pool thread and is awaited. The import finishes,
                    // or its exception reaches the catch below, before the row is marked ST03.
                    await Task.Run(() => ExtractAndTransformCorrispettiviZip(filepath, unitOfWork));
                    pendingRequest.StatusCode = "ST03";
                    pendingRequest.StatusMessage = "Download Successful";
                    // The success result carries the request id as text and the raw archive bytes,
                    // not the extracted data.
                    finalResult = SDIMassiveDownloadResult.Success(pendingRequest.RequestId.ToString(), finalResultFile.ArchivioFile.File, DateTime.Now);
                }
            }
            catch (Exception e)
            {
                // Every exception, including extraction and database errors, is logged and ends up
                // here as one generic message. Status fields already assigned before the throw are
                // still committed below.
                LogHelper.LogError($"Error while checking request {pendingRequest.RequestId} status", e);
                finalResult = SDIMassiveDownloadResult.Failure("Error while checking request status");
            }
            // Reached after ST03, after an unmatched state or after the catch. The timestamp and
            // the status fields set so far are committed together here.
            pendingRequest.LatestMessageTime = DateTime.Now;
            unitOfWork.CommitChanges();
            return finalResult;
        }

        /// <summary>
        /// Returns the incoming errorMessage unchanged unless an Errore element with both Codice
        /// and Descrizione is found. For example,
        /// &lt;Errore&gt;&lt;Codice&gt;E1&lt;/Codice&gt;&lt;Descrizione&gt;bad&lt;/Descrizione&gt;&lt;/Errore&gt;
        /// yields "E1 - bad".
        /// </summary>
        private static string InterpretEsitoXML(EsitoRichiestaResponseType esitoResponse, string errorMessage)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // The bytes are decoded as UTF-8 and parsed with LoadXml. Malformed content throws to
            // the caller, which turns it into a parse-failure message.
            string responseXml = Encoding.UTF8.GetString(esitoResponse.EsitoFile.File);
            xmlDocument.LoadXml(responseXml);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
            nsmgr.AddNamespace("ns2", "http://ivaservizi.agenziaentrate.gov.it/docs/xs/ServiziMassivi/output/ScaricoRichiestaEsito/v1.0");

            XmlNode errorNode = xmlDocument.SelectSingleNode("//ns2:Errore", nsmgr);
            if (errorNode == null)
            {
                // Try without namespace if the above didn't work
                errorNode = xmlDocument.SelectSingleNode("//Errore");
            }
            if (errorNode != null)
            {
                // Each child is tried first in the namespace and then by bare name. If either
                // child is missing both ways, the message is returned unchanged.
                XmlNode codeNode = errorNode.SelectSingleNode("ns2:Codice", nsmgr);
                XmlNode descNode = errorNode.SelectSingleNode("ns2:Descrizione", nsmgr);
                // Try without namespace if the above didn't work
                if (codeNode == null) codeNode = errorNode.SelectSingleNode("Codice");
                if (descNode == null) descNode = errorNode.SelectSingleNode("Descrizione");

                if (codeNode != null && descNode != null)
                {
                    errorMessage = codeNode.InnerText + " - " + descNode.InnerText;
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// Wraps the XML from CreateRequestXml as the raw File bytes of a FileRichiesta and returns
        /// the serialized wrapper, unsigned. The default name is Richiesta_&lt;first
        /// VAT&gt;_&lt;from as yyyyMMdd&gt;_&lt;to as yyyyMMdd&gt;.xml, so only the first VAT
        /// number appears even when several are given.
        /// </summary>
        public string CreateFileRichiestaXML(List<string> vat, DateTime from, DateTime to, string requestType = "CORR", string fileName = null)
        {
            if (vat == null || vat.Count == 0)
            {
                throw new ArgumentException("VAT list cannot be null or empty", nameof(vat));
            }
            string requestXml = CreateRequestXml(vat, from, to, requestType);
            byte[] fileBytes = Encoding.UTF8.GetBytes(requestXml);
            if (fileName == null)
                fileName = $"Richiesta_{vat.First()}_{from:yyyyMMdd}_{to:yyyyMMdd}.xml";
            var fileRichiesta = new FileRichiesta
            {
                TipoRichiesta = requestType,
                NomeFile = fileName,
                File = fileBytes
            };
            return SerializeToXml(fileRichiesta);
        }

        /// <summary>
        /// Builds the inner request, wraps it in FileRichiesta, signs the wrapper and submits the
        /// signed bytes. The response is handed back through inoltroResponse without inspecting
        /// Errore. A null vat list is allowed by the log line, which then prints an empty list.
        /// </summary>
        private void CreateMassiveDownloadRequest(List<string> vat, DateTime from, DateTime to, string requestType, out InoltroRichiestaResponseType inoltroResponse)
        {
            LogHelper.LogInfo($"\nDownloading {requestType} invoices for VAT {(vat == null ? "" : string.Join(", ", vat))}...");
            LogHelper.LogInfo($"Date range: {from:yyyy-MM-dd} to {to:yyyy-MM-dd}");
            LogHelper.LogDebug("Creating request XML... ");
            string requestXml = CreateRequestXml(vat, from, to, requestType);
            LogHelper.LogDebug("Request XML Done: " + requestXml);
            byte[] fileBytes = Encoding.UTF8.GetBytes(requestXml);
            var fileRichiesta = new FileRichiesta
            {
                TipoRichiesta = requestType,
                NomeFile = $"Richiesta_{from:yyyyMMdd}_{to:yyyyMMdd}.xml",
                File = fileBytes
            };
            //explicit signing of the XML file
            byte[] signed = SignFileAndReturnBytes(fileRichiesta);
            // The submitted name is the wrapper name plus .p7m, such as
            // Richiesta_<from>_<to>.xml.p7m. That is also the name under which
            // SignFileAndReturnBytes saves its copy in OutputDirectory.
            var invoiceRequest = new InoltroRichiestaRequestType
            {
                FileRichiesta = new FileType
                {
                    NomeFile = fileRichiesta.NomeFile + ".p7m",
                    File = signed
                }
            };
            LogHelper.LogDebug($"InoltroRichiesta NomeFile: {invoiceRequest.FileRichiesta.NomeFile}");
            Console.Write("Submitting request to SDI... ");
            inoltroResponse = _serviceClient.inoltroRichiesta(invoiceRequest);
        }

        /// <summary>
        /// Serializes the wrapper, which gets the rsm root and schemaLocation from SerializeToXml,
        /// signs that text with a signer built from configuration, and saves the signed bytes
        /// before returning them. Errors are logged at debug level only and rethrown unchanged.
        /// </summary>
        public byte[] SignFileAndReturnBytes(FileRichiesta request)
        {
            try
            {
                string reqXML = SerializeToXml(request);
                LogHelper.LogDebug("File Richiesta XML Done: " + reqXML);
                var signer = EUQESClient.CreateFromConfig();
                byte[] signedBytes = signer.SignXml(reqXML);
                // A copy of the signed bytes is also written to the output directory, which
                // configuration validation creates.
                File.WriteAllBytes(_config.OutputDirectory + "\\" + request.NomeFile + ".p7m", signedBytes);
                return signedBytes;
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"[SDIMassiveDownloader] Error signing file: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Signs XML the caller already holds as bytes, decoded as UTF-8, using the same signer as
        /// the other overload. Nothing is written to disk here.
        /// </summary>
        public byte[] SignFileAndReturnBytes(byte[] fileBytes)
        {
            try

            {
                string reqXML = Encoding.UTF8.GetString(fileBytes);
                LogHelper.LogDebug("File Richiesta XML Done: " + reqXML);
                var signer = EUQESClient.CreateFromConfig();
                return signer.SignXml(reqXML);
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"[SDIMassiveDownloader] Error signing file: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Polls GetStatusAsync until ST02 or ST03 arrives, a call fails, or MaxWaitSeconds have
        /// passed. A final or failed status is returned as received, and a timeout returns a
        /// failure result.
        /// </summary>
        private async Task<EsitoRichiestaResponse> MonitorRequestAsync(string requestId)
        {
            var stopwatch = Stopwatch.StartNew();
            int pollCount = 0;

            // The time limit is checked only before each poll. For example, with MaxWaitSeconds 60
            // and PollingIntervalSeconds 25, polls happen near 0, 25 and 50 seconds, and the check
            // at about 75 seconds ends the loop.
            while (stopwatch.Elapsed.TotalSeconds < _config.MaxWaitSeconds)
            {
                var statusResponse = await _serviceClient.GetStatusAsync(requestId);

                // A failed status call ends monitoring at once with no retry, and is returned as
                // it came.
                if (!statusResponse.IsSuccess)
                    return statusResponse;

                pollCount++;
                Console.Write(".");

                // Final status codes:
                // ST02: Richiesta acquisita ma con errori rilevati (Request processed with errors)
                // ST03: Richiesta acquisita (Request processed successfully)

                if (statusResponse.Status == "ST02" || statusResponse.Status == "ST03")
                {
                    Console.WriteLine();
                    return statusResponse;
                }

                // The wait does not block a thread. It is skipped entirely once a final status has
                // arrived.
                await Task.Delay(TimeSpan.FromSeconds(_config.PollingIntervalSeconds));
            }

            Console.WriteLine();
            return EsitoRichiestaResponse.Failure("Request monitoring timed out");
        }

        /// <summary>
        /// Only "FATT" and "CORR" fill TipoRichiesta, and the comparison is case-sensitive. Any
        /// other value, "corr" included, serializes an InputMassivo whose TipoRichiesta has neither
        /// part set.
        /// </summary>
        public string CreateRequestXml(List<string> vat, DateTime from, DateTime to, string requestType)
        {
            var input = new InputMassivo
            {
                TipoRichiesta = new TipoRichiesta()
            };

            if (requestType == "FATT")
            {
                input.TipoRichiesta.Fatture = CreateFattureRequest(vat, from, to);
            }
            else if (requestType == "CORR")
            {
                input.TipoRichiesta.Corrispettivi = CreateCorrispettiviRequest(vat, from, to);
            }

            return SerializeToXml(input);
        }

        /// <summary>
        /// Both dates are cut to their date part and written as yyyy-MM-dd, so the time of day
        /// never reaches the request.
        /// </summary>
        private Fatture CreateFattureRequest(List<string> vat, DateTime from, DateTime to)
        {
            return new Fatture
            {
                Richiesta = "FATT",
                ElencoPiva = new ElencoPiva { Piva = vat },
                TipoRicerca = "PUNTUALE",
                TipoOutput = "FILE_FATTURA",
                FattureRicevute = new FattureRicevute
                {
                    DataRicezione = new DataRange
                    {
                        Da = from.Date.ToString("yyyy-MM-dd"),
                        A = to.Date.ToString("yyyy-MM-dd")
                    },
                    Flusso = new Flusso { Tutte = "ALL" },
                    Ruolo = "CESSIONARIO"
                }
            };
        }

        /// <summary>
        /// Unlike the FATT request there is no search or output type, and the date range goes into
        /// DataRilevazione; dates are cut to yyyy-MM-dd the same way.
        /// </summary>
        private Corrispettivi CreateCorrispettiviRequest(List<string> vat, DateTime from, DateTime to)
        {
            return new Corrispettivi
            {
                Richiesta = "CORR",
                DataRilevazione = new DataRange
                {
                    Da = from.Date.ToString("yyyy-MM-dd"),
                    A = to.Date.ToString("yyyy-MM-dd")
                },
                ElencoPiva = new ElencoPiva { Piva = vat },
                TipoCorrispettivo = "RT"
            };
        }
        /// <summary>
        /// The namespace is taken from T's XmlRoot attribute. For FileRichiesta it is bound to the
        /// rsm prefix; for every other type it becomes the default namespace. Both cases declare
        /// xsi, and FileRichiesta output is then reshaped by AddSchemaLocationAttribute.
        /// </summary>
        private string SerializeToXml<T>(T obj) where T : class
        {
            try
            {
                var serializer = new XmlSerializer(typeof(T));
                var settings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                    OmitXmlDeclaration = false
                };

                // Get the namespace from the XmlRoot attribute
                var xmlRoot = typeof(T).GetCustomAttribute<XmlRootAttribute>();
                var namespaces = new XmlSerializerNamespaces();
                
                // Special handling for FileRichiesta which uses rsm: prefix
                if (typeof(T) == typeof(FileRichiesta))
                {
                    namespaces.Add("rsm", xmlRoot?.Namespace ?? "");
                    namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                }
                else
                {
                    namespaces.Add("", xmlRoot?.Namespace ?? "");
                    namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                }

                // Utf8StringWriter makes the XML declaration say UTF-8. A plain StringWriter
                // reports UTF-16, and XmlWriter would declare that encoding instead.
                using (var stringWriter = new Utf8StringWriter())
                using (var xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(xmlWriter, obj, namespaces);
                    var xmlContent = stringWriter.ToString();
                    
                    // For FileRichiesta, replace the root element with rsm: prefix and add schemaLocation attribute
                    if (typeof(T) == typeof(FileRichiesta))
                    {
                        xmlContent = AddSchemaLocationAttribute(xmlContent);
                    }
                    
                    return xmlContent;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        // StringWriter that reports UTF-8 encoding
        public class Utf8StringWriter : System.IO.StringWriter
        {
            public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
        }
        /// <summary>
        /// Renames the root to rsm:FileRichiesta, reparses, sets the root's xsi:schemaLocation, and
        /// then edits the output string. The edits remove rsm: prefixes and the default xmlns
        /// declaration from every element except the root. For example, &lt;rsm:NomeFile&gt;
        /// becomes &lt;NomeFile&gt;. The opening-tag rename needs whitespace after the name, so it
        /// fires only when the root tag carries attributes.
        /// </summary>
        private string AddSchemaLocationAttribute(string xmlContent)
        {
            try
            {
                // Replace FileRichiesta with rsm:FileRichiesta for both opening and closing tags
                // During serialization, XmlSerializer used XmlRoot("FileRichiesta") which matches "FileRichiesta"
                // (XmlSerializer strips namespace prefixes when matching, so "rsm:FileRichiesta" would not match)
                // So we need to replace "FileRichiesta" (no prefix) with "rsm:FileRichiesta"
                // Match opening tag: <FileRichiesta followed by whitespace or >
                xmlContent = Regex.Replace(xmlContent, @"<FileRichiesta(\s)", "<rsm:FileRichiesta$1");
                // Match closing tag
                xmlContent = Regex.Replace(xmlContent, @"</FileRichiesta>", "</rsm:FileRichiesta>");

                // Load the XML document
                var xmlDoc = new XmlDocument();
                // Reparsing requires the renamed text to be well-formed with rsm declared. If it
                // is not, LoadXml throws and the catch returns xmlContent as the two renames left
                // it, without schemaLocation.
                xmlDoc.LoadXml(xmlContent);

                // Get the root element
                var root = xmlDoc.DocumentElement;

                const string XSI_NAMESPACE = "http://www.w3.org/2001/XMLSchema-instance";

                // Remove any existing schemaLocation attribute
                if (root.HasAttribute("schemaLocation", XSI_NAMESPACE))
                {
                    root.RemoveAttribute("schemaLocation", XSI_NAMESPACE);
                }

                // Add the schemaLocation attribute (no xmlns - rsm prefix is already bound)
                var schemaLocInstanceAttr = xmlDoc.CreateAttribute("xsi", "schemaLocation", XSI_NAMESPACE);
                // The xsi:schemaLocation value is a pair made of a namespace name and a schema
                // file name, separated by one space.
                schemaLocInstanceAttr.Value = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/ServiziMassivi/input/RichiestaServiziMassivi/v1.0 RichiestaServiziMassivi_v1.0.xsd";
                root.Attributes.Append(schemaLocInstanceAttr);

                // Get the XML string and post-process to remove namespace declarations from child elements
                var xmlString = xmlDoc.OuterXml;
                
                // Remove rsm: namespace prefix from all child elements EXCEPT the root FileRichiesta
                // Match for opening tags: <Richiesta, <Fatture, <ElencoPiva, etc., but not <rsm:FileRichiesta
                // Use a more robust pattern: match <rsm: followed by anything except FileRichiesta, then capture and match the closing >
                xmlString = Regex.Replace(xmlString, @"<rsm:(?!FileRichiesta)([A-Za-z][A-Za-z0-9]*)([\s>])", "<$1$2");
                // Match closing tags: </rsm:Richiesta>, </rsm:Fatture>, etc., but not </rsm:FileRichiesta>
                xmlString = Regex.Replace(xmlString, @"</rsm:(?!FileRichiesta)([A-Za-z][A-Za-z0-9]*)>", "</$1>");
                
                // Remove xmlns="URL" attributes from child elements (but keep it on root FileRichiesta)
                // Use greedy matching to handle nested elements, then verify it's not the root FileRichiesta
                var ns = "http://ivaservizi.agenziaentrate.gov.it/docs/xsd/ServiziMassivi/input/RichiestaServiziMassivi/v1.0";
                
                // Remove xmlns from any opening tag that's not FileRichiesta
                // Pattern: find opening tags (not FileRichiesta) with xmlns="..." and remove it
                // This regex removes xmlns from any tag that comes after a space and doesn't have FileRichiesta as its name
                var childElementPattern = @"(<(?!rsm:FileRichiesta)[^>]*?)\s+xmlns=""" + Regex.Escape(ns) + @"""([^>]*>)";
                // Removes one default xmlns with this exact namespace from each opening tag not
                // named rsm:FileRichiesta. For example, <TipoRichiesta xmlns="ns"> becomes
                // <TipoRichiesta>, while an xmlns with any other value is kept.
                xmlString = Regex.Replace(xmlString, childElementPattern, "$1$2");

                // The string comes from OuterXml of a document loaded without preserved
                // whitespace, so the indentation set in SerializeToXml is lost for this type.
                return xmlString;
            }
            catch (Exception ex)
            {
                // If schemaLocation addition fails, just return the original content
                LogHelper.LogError($"Error adding schemaLocation attribute: {ex.Message}", ex);
                return xmlContent;
            }
        }
        /// <summary>
        /// Unzips next to the ZIP into Extracted_&lt;zip name&gt;, for example C:\Out\a.zip into
        /// C:\Out\Extracted_a, and imports every .xml below it, subfolders included. A missing ZIP
        /// returns an empty list. A failure in any file is wrapped with the file name and rethrown.
        /// That stops the loop and leaves the folder in place, while files already imported stay
        /// committed.
        /// </summary>
        public List<AEDeviceDayHeaders> ExtractAndTransformCorrispettiviZip(string zipFilePath, UnitOfWork unitOfWork)
        {
            var aeDeviceDayHeaders = new List<AEDeviceDayHeaders>();
            
            try
            {
                if (!File.Exists(zipFilePath))
                {
                    LogHelper.LogError($"ZIP file not found: {zipFilePath}");
                    return aeDeviceDayHeaders;
                }

                LogHelper.LogInfo($"Extracting Corrispettivi data from ZIP: {zipFilePath}");

                // Create extraction directory
                string extractPath = Path.Combine(Path.GetDirectoryName(zipFilePath), "Extracted_" + 
                    Path.GetFileNameWithoutExtension(zipFilePath));
                
                // Clean up existing extraction directory
                if (Directory.Exists(extractPath))
                {
                    // ExtractToDirectory throws when a target file already exists, so an
                    // extraction left over from an earlier run of the same archive has to be
                    // removed first.
                    Directory.Delete(extractPath, true);
                }

                // Extract ZIP file
                using (var zipArchive = ZipFile.OpenRead(zipFilePath))
                {
                    zipArchive.ExtractToDirectory(extractPath);
                }

                LogHelper.LogInfo($"ZIP extracted to: {extractPath}");

                // Process all XML files in the extracted directory
                var xmlFiles = Directory.GetFiles(extractPath, "*.xml", SearchOption.AllDirectories);
                LogHelper.LogInfo($"Found {xmlFiles.Length} XML files to process");

                foreach (var xmlFile in xmlFiles)
                {
                    try
                    {
                        // A null result means the file produced no header, either because the
                        // device was unknown or deserialization returned nothing. The file is
                        // skipped and not counted.
                        var aeDeviceDayHeader = TransformCorrispettiviXmlToAEDeviceDayHeader(xmlFile, unitOfWork);
                        if (aeDeviceDayHeader != null)
                        {
                            aeDeviceDayHeaders.Add(aeDeviceDayHeader);
                            LogHelper.LogInfo($"Successfully transformed: {Path.GetFileName(xmlFile)}");
                            // With several files, the company's LastMassiveDownloadTime ends at
                            // the CreateTime of the last file processed, in enumeration order. A
                            // null store or company throws and is wrapped below. The value is
                            // saved by a later commit on the same UnitOfWork, not by this one.
                            aeDeviceDayHeader.StoreId.CompanyId.LastMassiveDownloadTime = aeDeviceDayHeader.CreateTime;
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"Error transforming XML file {Path.GetFileName(xmlFile)}: {ex.Message}", ex);
                    }
                }

                // Clean up extracted directory
                try
                {
                    // A failed cleanup is only logged, and the imported headers are still
                    // returned.
                    Directory.Delete(extractPath, true);
                    LogHelper.LogInfo($"Cleaned up extracted directory: {extractPath}");
                }
                catch (Exception ex)
                {
                    LogHelper.LogError($"Error cleaning up extracted directory: {ex.Message}", ex);
                }

                LogHelper.LogInfo($"Completed extraction and transformation. Created {aeDeviceDayHeaders.Count} AEDeviceDayHeaders objects");
                return aeDeviceDayHeaders;
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error extracting and transforming Corrispettivi ZIP file: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Reads one file, deserializes it, finds the device by serial number, creates a header
        /// linked to the device and its store, and fills totals from DatiRT when present, then
        /// commits. The serial number falls back to the file name without extension, so ABC123.xml
        /// gives ABC123.
        /// </summary>
        private AEDeviceDayHeaders TransformCorrispettiviXmlToAEDeviceDayHeader(string xmlFilePath, UnitOfWork unitOfWork)
        {
            try
            {
                // Read and parse XML file
                string xmlContent = File.ReadAllText(xmlFilePath);
                
                var datiCorrispettivi = DeserializeXml<DatiCorrispettivi>(xmlContent);

                if (datiCorrispettivi == null)
                {
                    LogHelper.LogError($"Failed to deserialize Corrispettivi XML: {xmlFilePath}");
                    return null;
                }

                var trasmissione = datiCorrispettivi.Trasmissione;
                // A missing DataOraRilevazione falls back to the import time, which then also
                // becomes the company's LastMassiveDownloadTime.
                var dataOraRilevazione = datiCorrispettivi.DataOraRilevazione ?? DateTime.Now;

                // Find the device using the device serial number
                string deviceSerialNumber = trasmissione?.Dispositivo?.IdDispositivo ?? 
                                          Path.GetFileNameWithoutExtension(xmlFilePath);

                // FirstOrDefault takes one match, so when serial numbers are duplicated a single
                // device chosen by the query receives the data.
                var device = unitOfWork.Query<Devices>().FirstOrDefault(d => d.SerialNumber == deviceSerialNumber);
                if (device == null)
                {
                    LogHelper.LogInfo($"Device not found for ID: {deviceSerialNumber}. Skipping record.");
                    return null;
                }

                // Create AEDeviceDayHeaders record
                var aeDeviceDayHeader = new AEDeviceDayHeaders(unitOfWork)
                {
                    DeviceId = device,
                    CreateTime = dataOraRilevazione,
                    ReadTime = DateTime.Now,
                    Notes = $"Corrispettivi data from {Path.GetFileName(xmlFilePath)}",
                    StoreId = device.StoreId
                };

                // Map data based on document type
                if (datiCorrispettivi.DatiRT != null)
                {
                    // Registratori Telematici data
                    MapRegistratoriTelematiciData(aeDeviceDayHeader, datiCorrispettivi.DatiRT, trasmissione.Progressivo, unitOfWork); 
                }

                // Committing once per file keeps each imported file stored even if a later file in
                // the same archive fails.
                unitOfWork.CommitChanges();
                LogHelper.LogInfo($"Created AEDeviceDayHeaders record for device {deviceSerialNumber}");

                return aeDeviceDayHeader;
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error transforming Corrispettivi XML to AEDeviceDayHeaders: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Does nothing when Riepilogo is null or empty, so the header keeps its default totals.
        /// Otherwise payments come from Totali. Each Riepilogo entry with a nonzero amount, return
        /// or void total becomes an AEDeviceDayVats row, and its amounts are added into the header
        /// totals.
        /// </summary>
        private void MapRegistratoriTelematiciData(
            AEDeviceDayHeaders header,
            ElencoCorrispettivi datiRT,
            long progressivo ,UnitOfWork unitOfWork)
        {
            if (datiRT?.Riepilogo != null && datiRT.Riepilogo.Count > 0)
            {
                // Set totals from main totals
                var totali = datiRT.Totali;
                decimal totalSalesVatExcluded = 0;
                decimal totalNetVatValue = 0;
                decimal totalReturnsVatExcluded = 0;
                decimal totalVoidsVatExcluded = 0;
                decimal totalNetSalesVatIncluded = 0;
                if (totali != null)
                {
                    // Payment values missing in the source become zero, and a missing Totali
                    // leaves all payment fields as they were.
                    header.CashPayment = totali.PagatoContanti ?? 0;
                    header.ElectronicPayment = totali.PagatoElettronico ?? 0;
                    header.DiscountPayment = totali.ScontoApagare ?? 0;

                    if (totali.Ticket != null)
                    {
                        header.TicketPayment = totali.Ticket.PagatoTicket ?? 0;
                        header.TicketCount = (int)(totali.Ticket.NumeroTicket ?? 0);
                    }
                }
                try
                {
                    // Process each Riepilogo entry and create AEDeviceDayVats records
                    foreach (var riepilogo in datiRT.Riepilogo)
                    {
                        // Skip entries without any sales, returns or voids
                        if ((riepilogo.Ammontare ?? 0) == 0 && (riepilogo.TotaleAmmontareResi ?? 0) == 0 && (riepilogo.TotaleAmmontareAnnulli ?? 0) == 0)
                        {
                            // Example: Ammontare 0, TotaleAmmontareResi null and
                            // TotaleAmmontareAnnulli 0 is skipped, while Ammontare 0 with
                            // TotaleAmmontareResi 5 is kept.
                            continue;
                        }

                        // Create AEDeviceDayVats record for each Riepilogo entry
                        var vatRecord = new AEDeviceDayVats(unitOfWork);
                        vatRecord.AEDeviceDayHeaderId = header;
                        // Map basic amounts
                        if (riepilogo.IVA != null)
                        {
                            // Map IVA (positive VAT)
                            var iva = riepilogo.IVA;
                            
                            vatRecord.VatRate = iva.AliquotaIVA;
                            // If Imposta is an empty nullable, .Value throws. The catch below
                            // rethrows it, so the whole file fails.
                            vatRecord.NetVatValue = iva.Imposta.Value;
                            totalNetVatValue += iva.Imposta.Value;
                            
                            // Find corresponding VAT record in database
                            var correspondingVats =
                                unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("Rate = ?", iva.AliquotaIVA ));
                            
                            // The lookup compares Rate with AliquotaIVA exactly. With no match
                            // VatId stays unset, and with several matches FindObject returns just
                            // one.
                            if(correspondingVats != null)
                                vatRecord.VatId = correspondingVats.VatId;
                        }
                        else if (riepilogo.Natura != null )
                        {
                            // VAT-exempt amounts (exemption nature)
                            string natura = riepilogo.Natura;
                            // Exempt entries carry no tax, so the rate and tax are set to zero and
                            // the row is matched by EIVatExemptionCode instead of Rate. An entry
                            // with neither IVA nor Natura gets only the amounts below.
                            vatRecord.ExemptionNature = natura;
                            vatRecord.VatRate = 0;
                            vatRecord.NetVatValue = 0;

                            // Find corresponding VAT record in database by EIVatExemptionCode
                            var correspondingVats = unitOfWork.FindObject<Vats>(CriteriaOperator.Parse("EIVatExemptionCode = ?", natura ));
                            if (correspondingVats != null)
                                vatRecord.VatId = correspondingVats.VatId;
                        }
                        vatRecord.SalesVatExcluded = riepilogo.Ammontare ?? 0;
                        totalSalesVatExcluded += vatRecord.SalesVatExcluded;
                        vatRecord.ReturnsVatExcluded = riepilogo.TotaleAmmontareResi ?? 0;
                        totalReturnsVatExcluded += vatRecord.ReturnsVatExcluded;
                        vatRecord.VoidsVatExcluded = riepilogo.TotaleAmmontareAnnulli ?? 0;
                        totalVoidsVatExcluded += vatRecord.VoidsVatExcluded;
                        // Worked example: Ammontare 100, returns 10, voids 5 and Imposta 22 give
                        // 100 - 10 - 5 + 22 = 107.
                        vatRecord.NetSalesVatIncluded = vatRecord.SalesVatExcluded - vatRecord.ReturnsVatExcluded - vatRecord.VoidsVatExcluded + vatRecord.NetVatValue;
                        totalNetSalesVatIncluded += vatRecord.NetSalesVatIncluded;
                        
                        LogHelper.LogInfo($"Created AEDeviceDayVats record for header {header.AEDeviceDayHeaderId} with VAT rate {riepilogo.IVA?.AliquotaIVA ?? 0}%");
                    }
                    
                    // Skipped entries contribute nothing, so each total equals the sum over the
                    // AEDeviceDayVats rows created above.
                    header.TotalSalesVatExcluded = totalSalesVatExcluded;
                    header.TotalReturnsVatExcluded = totalReturnsVatExcluded;
                    header.TotalVoidsVatExcluded = totalVoidsVatExcluded;
                    header.TotalNetVatValue = totalNetVatValue;
                    header.TotalNetSalesVatIncluded = totalNetSalesVatIncluded;

                    LogHelper.LogInfo($"Successfully created {datiRT.Riepilogo.Count} AEDeviceDayVats records for header {header.AEDeviceDayHeaderId}");
                }
                catch (Exception ex)
                {
                    LogHelper.LogError($"Error creating AEDeviceDayVats records: {ex.Message}", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Periodo takes priority over Cumulato. With neither, or a null datiDA, the header is left
        /// untouched, and only sold and collected amounts are mapped.
        /// </summary>
        private void MapDistributoriAutomaticiData(AEDeviceDayHeaders header, DatiDistributoriAutomatici datiDA)
        {
            // Map vending machine data to appropriate fields
            if (datiDA?.Periodo != null)
            {

                header.TotalNetSalesVatIncluded = datiDA.Periodo.Venduto;
                header.CashPayment = datiDA.Periodo.Incassato;
            }
            else if (datiDA?.Cumulato != null)
            {
                header.TotalNetSalesVatIncluded = datiDA.Cumulato.Venduto;
                header.CashPayment = datiDA.Cumulato.Incassato;
            }
        }

        /// <summary>
        /// datiDC is dereferenced at once, so it must not be null. Payment and count fields missing
        /// in the source become zero, while the ticket fields keep their old values when Ticket is
        /// absent.
        /// </summary>
        private void MapDocumentiCommercialiData(AEDeviceDayHeaders header, DocumentoCommerciale datiDC)
        {
            // Map commercial documents data to appropriate fields
            header.TotalSalesVatExcluded = datiDC.Imponibile;
            header.TotalNetVatValue = datiDC.Iva;
            header.TotalReturnsVatExcluded = datiDC.TotaleResi;
            header.TotalVoidsVatExcluded = datiDC.TotaleAnnulli;
            header.CashPayment = datiDC.PagatoContanti ?? 0;
            header.ElectronicPayment = datiDC.PagatoElettronico ?? 0;
            header.CommercialDocumentCount = (int)(datiDC.NumeroDocCommerciali ?? 0);
            header.DiscountPayment = datiDC.ScontoApagare ?? 0;
            
            if (datiDC.Ticket != null)
            {
                header.TicketPayment = datiDC.Ticket.PagatoTicket ?? 0;
                header.TicketCount = (int)(datiDC.Ticket.NumeroTicket ?? 0);
            }
        }

        /// <summary>
        /// Every parse or deserialize error is logged and rethrown, so the file fails and the
        /// request is not reported as successful.
        /// </summary>
        private T DeserializeXml<T>(string xmlContent) where T : class
        {
            try
            {
                var xDoc = XDocument.Parse(xmlContent);
                // The root's namespace decides the route. If it has one, every element is moved
                // into it, so <p:A xmlns:p="u"><B/></p:A> reads as A and B both in u. If it has
                // none, all namespaces are stripped.
                var ns = xDoc.Root?.Name.NamespaceName ?? string.Empty;

                if (!string.IsNullOrEmpty(ns))
                {
                    NormalizeNamespaces(xDoc.Root, XNamespace.Get(ns));
                }
                else
                {
                    RemoveNamespaces(xDoc.Root);
                }

                var serializer = new XmlSerializer(typeof(T));
                using (var reader = xDoc.CreateReader())
                {
                    // Deserialize reports content problems as an InvalidOperationException, which
                    // is logged and rethrown like any other error here.
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError($"Error deserializing XML: {ex.Message}", ex);
                throw;
            }
        }

        private void NormalizeNamespaces(XElement element, XNamespace ns)
        {
            if (element == null) return;

            // Recurses once per element, so the call depth follows the document's nesting.
            // Attribute names keep their own namespaces, and only xmlns declarations are removed.
            element.Name = ns + element.Name.LocalName;
            // Remove xmlns attributes to avoid mismatch if they are document-default namespaces
            element.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();

            foreach (var child in element.Elements())
            {
                NormalizeNamespaces(child, ns);
            }
        }

        private void RemoveNamespaces(XElement element)
        {
            if (element == null) return;
            // Assigning a bare string gives a name with no namespace. Namespaced attributes such
            // as xsi:schemaLocation are removed below, and plain attributes are kept.
            element.Name = element.Name.LocalName;
            element.Attributes().Where(a => a.IsNamespaceDeclaration).Remove();
            // XmlSerializer ignores attributes without null namespace. 
            // Other attributes (like xsi:schemaLocation) are also ignored.
            // However, to be safe, we can remove them.
            var attrs = new List<XAttribute>();
            // Namespaced attributes are collected into a list first, because removing them while
            // walking Attributes() would change the sequence being enumerated.
            foreach (var attr in element.Attributes())
            {
                if (attr.Name.NamespaceName != string.Empty)
                {
                    attrs.Add(attr);
                }
            }
            foreach (var attr in attrs)
            {
                attr.Remove();
            }

            foreach (var child in element.Elements())
            {
                RemoveNamespaces(child);
            }
        }
    }

}
