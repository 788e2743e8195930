/*
 * Talks to the SDI bulk-download SOAP service through a generated WCF client that authenticates
 * with an X509 client certificate. The constructor validates the certificate, builds the client
 * from the ServiziScaricoMassivo_port endpoint configuration, swaps in the given URL when it
 * differs, and sets up certificate credentials. Every later call on the instance reuses that one
 * client. SubmitRequestAsync signs the request XML and returns an IdRichiesta, which is the input
 * that GetStatusAsync and DownloadFileAsync take. The async methods turn failures into Failure
 * results or null instead of throwing, while the synchronous pass-through methods call the WCF
 * client directly.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using TalbeNo.SDIMassiveClient.Models;
using SMART.Alerts;
using SMART.Alerts.Service.SDIMassiveDownloadClient;

namespace TalbeNo.SDIMassiveClient.Services
{
    /// <summary>
    /// SDI Massive client using WCF ServiceReference with X509 certificate
    /// </summary>
    public class RealSDIMassiveServiceClient : ISDIMassiveServiceClient
    {
        /// <summary>
        /// Single WCF client built in the constructor and shared by every service call on this
        /// instance.
        /// </summary>
        private readonly ServiziScaricoMassivoClient _wcfClient;
        /// <summary>
        /// Used to sign each submitted request, and also bound to the WCF credentials for transport
        /// authentication.
        /// </summary>
        private readonly X509Certificate2 _certificate;
        private readonly XmlSigningService _signingService;
        private readonly CertificateValidator _certValidator;

        public RealSDIMassiveServiceClient(
            string serviceUrl,
            X509Certificate2 clientCertificate)
        {
            // Argument checks run before validation and WCF setup, so bad arguments fail before
            // any client is built.
            if (string.IsNullOrWhiteSpace(serviceUrl))
                throw new ArgumentNullException(nameof(serviceUrl));
            if (clientCertificate == null)
                throw new ArgumentNullException(nameof(clientCertificate));

            _certificate = clientCertificate;

            // Validate certificate before using it
            try
            {
                _certValidator = new CertificateValidator();
                // Throws for an expired, not-yet-valid, keyless or non-signing certificate, so no
                // WCF client is built for it; the catch only logs and rethrows.
                _certValidator.ValidateCertificate(_certificate);
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"✗ Certificate validation failed: {ex.Message}");
                throw;
            }

            try
            {
                // WCF endpoint name in app.config
                _wcfClient = new ServiziScaricoMassivoClient("ServiziScaricoMassivo_port");

                // Override the address when the configured service URL differs from app.config.
                if (!_wcfClient.Endpoint.Address.Uri.ToString().Equals(serviceUrl.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                {
                    _wcfClient.Endpoint.Address = new System.ServiceModel.EndpointAddress(serviceUrl.TrimEnd('/'));
                    LogHelper.LogDebug($"✓ WCF endpoint overridden to: {serviceUrl}");
                }
                else
                {
                    LogHelper.LogDebug($"✓ Using WCF endpoint from app.config: {_wcfClient.Endpoint.Address.Uri}");
                }

                // Set client certificate
                _wcfClient.ClientCredentials.ClientCertificate.Certificate = clientCertificate;
                LogHelper.LogDebug($"✓ Client certificate set: {clientCertificate.Thumbprint}");

                // Verify client certificate is properly bound
                if (_wcfClient.ClientCredentials.ClientCertificate.Certificate == null)
                {
                    // Makes the constructor fail rather than return a client with no certificate
                    // bound to its credentials.
                    throw new InvalidOperationException("Client certificate was not properly set on WCF client credentials.");
                }

                // The server's certificate must chain to a root trusted on this machine, while
                // revocation status is not checked because of the NoCheck mode below.
                _wcfClient.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode =
                    System.ServiceModel.Security.X509CertificateValidationMode.ChainTrust;
                _wcfClient.ClientCredentials.ServiceCertificate.Authentication.RevocationMode =
                    System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;

                LogHelper.LogDebug("✓ Service certificate validation: ChainTrust");
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"✗ WCF client initialization failed: {ex.Message}");
                throw;
            }

            // Signature uses the certificate directly
            _signingService = new XmlSigningService();

            LogHelper.LogDebug("✓ RealSDIMassiveServiceClient initialized successfully");
        }

        /// <summary>
        /// Submit invoice request to SDI
        /// Flow: Sign → ServiceReference → SDIMassiveDownloadServices
        /// </summary>
        public async Task<InoltroRichiestaResponse> SubmitRequestAsync(string requestXml)
        {
            // Signing and the SOAP call share one try block, so a signing or Base64 failure also
            // comes back as a Failure result rather than an exception.
            try
            {
                // Sign the XML with P7M
                var signedContent = _signingService.SignXmlWithP7M(requestXml, _certificate);
                LogHelper.LogDebug("? Request signed with P7M");

                // Create request object
                var requestObj = CreateInoltroRichiestaRequest(signedContent);

                // Call SOAP service
                LogHelper.LogDebug("? Submitting to SDI service...");
                // The generated async operation wraps the payload in InoltroRichiestaResponse1,
                // which is checked for null before use.
                var response = await _wcfClient.inoltroRichiestaAsync(requestObj);

                // Process response
                if (response == null || response.InoltroRichiestaResponse1 == null)
                {
                    LogHelper.LogDebug("? Response is null");
                    return InoltroRichiestaResponse.Failure("Service returned null response");
                }

                var responseData = response.InoltroRichiestaResponse1;
                // The Errore block is checked before the ID, so an error response returns its code
                // and description even if an IdRichiesta is also present.
                if (responseData.Errore != null)
                {
                    var errorMsg = $"SOAP Error [{responseData.Errore.Codice}]: {responseData.Errore.Descrizione}";
                    LogHelper.LogDebug($"? {errorMsg}");
                    return InoltroRichiestaResponse.Failure(errorMsg);
                }

                if (string.IsNullOrEmpty(responseData.IdRichiesta))
                {
                    LogHelper.LogDebug("? Missing IdRichiesta in response");
                    return InoltroRichiestaResponse.Failure("Response missing required IdRichiesta");
                }

                // When the service omits DataOraRicezione, its Specified flag is false and the
                // current UTC time stands in as the receipt time.
                var timestamp = responseData.DataOraRicezioneSpecified ? responseData.DataOraRicezione : DateTime.UtcNow;
                LogHelper.LogDebug($"? Request accepted with ID: {responseData.IdRichiesta}");
                return InoltroRichiestaResponse.Success(responseData.IdRichiesta, timestamp);
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"? Submit request failed: {ex.Message}");
                LogHelper.LogDebug($"  Stack: {ex.StackTrace}");
                // Any exception, including transport and SOAP faults, becomes a Failure carrying
                // its message, so callers never see it thrown.
                return InoltroRichiestaResponse.Failure($"Request submission failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Check request status
        /// </summary>
        public async Task<EsitoRichiestaResponse> GetStatusAsync(string requestId)
        {
            // Same error mapping as SubmitRequestAsync: a null response, an Errore block or an
            // exception all become Failure results.
            try
            {
                // Create EsitoRichiesta request
                var statusRequest = CreateEsitoRichiestaRequest(requestId);
                LogHelper.LogDebug("? Status request created");

                // Call WCF service
                var response = await _wcfClient.esitoRichiestaAsync(statusRequest);

                if (response == null || response.EsitoRichiestaResponse1 == null)
                {
                    LogHelper.LogDebug("? Status response is null");
                    return EsitoRichiestaResponse.Failure("Service returned null response");
                }

                var responseData = response.EsitoRichiestaResponse1;
                if (responseData.Errore != null)
                {
                    var errorMsg = $"SOAP Error [{responseData.Errore.Codice}]: {responseData.Errore.Descrizione}";
                    LogHelper.LogDebug($"? {errorMsg}");
                    return EsitoRichiestaResponse.Failure(errorMsg);
                }

                LogHelper.LogDebug($"? Request status: {responseData.Stato}");
                // Stato is passed on as its ToString text, so callers compare states as strings.
                return EsitoRichiestaResponse.Success(responseData.Stato.ToString());
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"? Status check failed: {ex.Message}");
                LogHelper.LogDebug($"  Stack: {ex.StackTrace}");
                return EsitoRichiestaResponse.Failure($"Status check failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Download file from SDI
        /// SOAP response contains binary content already encoded in base64, just read as byte array
        /// </summary>
        public async Task<byte[]> DownloadFileAsync(string requestId)
        {
            // A null result covers a null response, a SOAP error, missing content and an exception
            // alike; the reason is only written to the debug log.
            try
            {
                // Create ScaricoFile request
                var downloadRequest = CreateScaricoFileRequest(requestId);
                LogHelper.LogDebug("? Download request created");

                // Call WCF service - response is already decoded from base64
                var response = await _wcfClient.scaricoFileAsync(downloadRequest);

                if (response == null || response.ScaricoFileResponse1 == null)
                {
                    LogHelper.LogDebug("? Download response is null");
                    return null;
                }

                var responseData = response.ScaricoFileResponse1;

                if (responseData.Errore != null)
                {
                    var errorMsg = $"SOAP Error [{responseData.Errore.Codice}]: {responseData.Errore.Descrizione}";
                    LogHelper.LogDebug($"? {errorMsg}");
                    return null;
                }

                // ArchivioFile and its File must both be present; an empty array is not null and
                // is returned as is.
                if (responseData.ArchivioFile == null || responseData.ArchivioFile.File == null)
                {
                    LogHelper.LogDebug("? No binary content found in response");
                    return null;
                }

                // The generated contract already exposes the payload as byte[]
                byte[] binaryData = responseData.ArchivioFile.File;
                LogHelper.LogDebug($"? Extracted {binaryData.Length} bytes from response");
                return binaryData;
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"? File download failed: {ex.Message}");
                LogHelper.LogDebug($"  Stack: {ex.StackTrace}");
                return null;
            }
        }

        // ==================== SOAP Object Creation ====================

        /// <summary>
        /// Create InoltroRichiesta request with the signed P7M as file content
        /// </summary>
        private InoltroRichiestaRequestType CreateInoltroRichiestaRequest(string signedContent)
        {
            // Create request with FileRichiesta as a proper object, not raw XML
            var request = new InoltroRichiestaRequestType
            {
                FileRichiesta = new FileType
                {
                    NomeFile = "richiesta.xml.p7m",
                    File = Convert.FromBase64String(signedContent)
                }
            };
            // signedContent must be Base64 text, because FromBase64String decodes it into the File
            // bytes; invalid input throws FormatException, which SubmitRequestAsync turns into a
            // Failure.
            return request;
        }

        /// <summary>
        /// Create EsitoRichiesta request structure
        /// </summary>
        private EsitoRichiestaRequestType CreateEsitoRichiestaRequest(string requestId)
        {
            // Create proper request object
            return new EsitoRichiestaRequestType
            {
                IdRichiesta = requestId
            };
        }

        /// <summary>
        /// Create ScaricoFile request structure
        /// </summary>
        private ScaricoFileRequestType CreateScaricoFileRequest(string requestId)
        {
            // Create proper request object
            return new ScaricoFileRequestType
            {
                IdRichiesta = requestId
            };
        }

        /// <summary>
        /// Get the WCF client for service calls (exposed for network inspection)
        /// </summary>
        public ServiziScaricoMassivoClient GetWcfClient()
        {
            // Returns the shared instance, so changes a caller makes to it, such as to its
            // endpoint or credentials, affect every later call from this object.
            return _wcfClient;
        }

        /// <summary>
        /// Direct access to SOAP methods for network inspection
        /// </summary>
        public InoltroRichiestaResponseType inoltroRichiesta(InoltroRichiestaRequestType request)
        {
            // These synchronous pass-throughs skip the signing and error mapping of the async
            // methods: the request goes out as given, and exceptions reach the caller.
            return _wcfClient.inoltroRichiesta(request);
        }

        public EsitoRichiestaResponseType esitoRichiesta(EsitoRichiestaRequestType request)
        {
            return _wcfClient.esitoRichiesta(request);
        }

        public ScaricoFileResponseType scaricoFile(ScaricoFileRequestType request)
        {
            return _wcfClient.scaricoFile(request);
        }

        /// <summary>
        /// Escapes XML special characters
        /// </summary>
        private static string XmlEscape(string value)
        {
            return System.Security.SecurityElement.Escape(value) ?? value;
        }
    }
}
