using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SMART.Alerts;
using SMART.DataLayer;
using TalbeNo.SDIMassiveClient.Models;

namespace TalbeNo.SDIMassiveClient.Services
{
    /// <summary>
    /// Client for EU-QES (European Qualified Electronic Signature) signing service
    /// Handles XML document signing with CADES signatures
    /// Reads configuration from App.config
    /// </summary>
    public class EUQESClient
    {
        /// <summary>
        /// Client for a remote signing REST API. A document is posted for signing, then the signed
        /// bytes are fetched by the returned ID.
        /// </summary>
        private readonly string _baseUrl;
        private readonly string _bearerToken;
        private readonly string _certificateUsername;
        private readonly string _certificatePassword;
        /// <summary>
        /// One HttpClient is shared by all instances to avoid exhausting sockets. Its default
        /// headers are therefore shared too.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        
        /// <summary>
        /// Constructor - uses provided parameters or defaults
        /// </summary>
        public EUQESClient(
            string baseUrl = "https://sandbox.eu-qes.com/api",
            string bearerToken = "",
            string certificateUsername = "openapiSandboxUsername",
            string certificatePassword = "openapiSandboxPassword")
        {
            // The trailing slash is removed so the paths built below ("/EU-QES_automatic",
            // "/signatures/...") never contain a double slash. A null baseUrl throws
            // NullReferenceException here.
            _baseUrl = baseUrl.TrimEnd('/');
            _bearerToken = bearerToken;
            _certificateUsername = certificateUsername;
            _certificatePassword = certificatePassword;
        }
        
        /// <summary>
        /// Create EUQESClient from App.config settings
        /// </summary>
        public static EUQESClient CreateFromConfig()
        {
            try
            {
                // Determine active environment
                var activeEnv = System.Configuration.ConfigurationManager.AppSettings["EUQES:ActiveEnvironment"] 
                               ?? "Sandbox";
                // Every key is read as "EUQES:<environment>:<name>". With no active environment
                // set, this gives the prefix "EUQES:Sandbox:".
                var envPrefix = $"EUQES:{activeEnv}:";
                
                // Read environment settings from appSettings
                var baseUrl = System.Configuration.ConfigurationManager.AppSettings[envPrefix + "BaseUrl"];
                // BearerToken is optional and is not validated; when it is empty, no Authorization
                // header is set.
                var bearerToken = System.Configuration.ConfigurationManager.AppSettings[envPrefix + "BearerToken"];
                var encryptedUsername = System.Configuration.ConfigurationManager.AppSettings[envPrefix + "CertificateUsername"];
                var encryptedPassword = System.Configuration.ConfigurationManager.AppSettings[envPrefix + "CertificatePassword"];
                
                // Validate settings
                if (string.IsNullOrWhiteSpace(baseUrl))
                {
                    throw new System.Configuration.ConfigurationErrorsException(
                        $"Required setting '{envPrefix}BaseUrl' not found in App.config");
                }
                
                // The username and password are stored encrypted in configuration and must be
                // present; they are decrypted just below.
                if (string.IsNullOrWhiteSpace(encryptedUsername))
                {
                    throw new System.Configuration.ConfigurationErrorsException(
                        $"Required setting '{envPrefix}CertificateUsername' not found in App.config");
                }
                
                if (string.IsNullOrWhiteSpace(encryptedPassword))
                {
                    throw new System.Configuration.ConfigurationErrorsException(
                        $"Required setting '{envPrefix}CertificatePassword' not found in App.config");
                }
                
                // Decrypt credentials
                var username = EncryptionManager.DecryptStringAES(encryptedUsername);
                var password = EncryptionManager.DecryptStringAES(encryptedPassword);
                
                LogHelper.LogDebug($"[EUQESClient] Created from config. Environment: {activeEnv}, BaseUrl: {baseUrl}");
                
                return new EUQESClient(baseUrl, bearerToken, username, password);
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, so callers still see the
                // original type, such as ConfigurationErrorsException.
                LogHelper.LogDebug($"[EUQESClient] Error creating client from config: {ex.Message}");
                throw;
            }
        }
        
        /// <summary>
        /// Sign an XML document using EU-QES automatic signing service
        /// Implements sequential request-response-result pattern (not concurrent)
        /// </summary>
        /// <param name="xmlContent">XML content to sign</param>
        /// <returns>Signed XML content as byte array</returns>
        public async Task<byte[]> SignXmlAsync(string xmlContent)
        {
            try
            {
                // Convert XML string to base64
                var xmlBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlContent));
                
                // Create signing request
                var signingRequest = new EUQESSigningRequest
                {
                    signatureType = "cades",
                    inputDocuments = xmlBase64,
                    certificateUsername = _certificateUsername,
                    certificatePassword = _certificatePassword
                };
                
                // Send request to EU-QES API - SEQUENTIAL execution
                var url = $"{_baseUrl}/EU-QES_automatic";
                // The JSON field names come from the EUQESSigningRequest property names as
                // declared.
                var jsonContent = JsonConvert.SerializeObject(signingRequest);
                var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                
                // Add authorization header if bearer token is provided
                if (!string.IsNullOrWhiteSpace(_bearerToken))
                {
                    // This sets the header on the shared client, so it applies to every later
                    // request from any instance, including the GET for the signed document.
                    _httpClient.DefaultRequestHeaders.Authorization = 
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _bearerToken);
                }
                
                LogHelper.LogDebug($"[EUQESClient] Signing XML via {url}");
                
                // WAIT for synchronous response before proceeding
                using (var response = await _httpClient.PostAsync(url, content))
                {
                    // The body is read before the status check so that error responses can include
                    // the server's message.
                    var responseContent = await response.Content.ReadAsStringAsync();
                    
                    // CHECK RESPONSE STATUS
                    if (!response.IsSuccessStatusCode)
                    {
                        LogHelper.LogDebug($"[EUQESClient] Signing failed. Status: {response.StatusCode}, Content: {responseContent}");
                        throw new Exception($"EU-QES signing failed: {response.StatusCode} - {responseContent}");
                    }
                    
                    // PARSE AND VALIDATE RESPONSE CONTENT
                    var signingResponse = JsonConvert.DeserializeObject<EUQESSigningResponse>(responseContent);
                    
                    // CHECK RESPONSE SUCCESS FLAG
                    if (signingResponse?.Data == null)
                    {
                        // A success status with an empty or unparseable body ends up here, not in
                        // a deserialization success.
                        throw new Exception("Invalid response from EU-QES signing service");
                    }
                    
                    // CHECK IF SIGNING COMPLETED SUCCESSFULLY
                    if (!signingResponse.Success || signingResponse.Data.State != "DONE")
                    {
                        // The error text prefers the data-level message, then the top-level
                        // message, then a fixed fallback.
                        var errorMsg = signingResponse.Data.ErrorMessage ?? signingResponse.Message ?? "Unknown error";
                        throw new Exception($"EU-QES signing error: {errorMsg}");
                    }
                    
                    // EXTRACT RESULT FROM RESPONSE ONLY AFTER SUCCESS VALIDATION
                    var signedDocumentId = signingResponse.Data.Id;
                    // Without an ID the signed document cannot be fetched, so this is treated as a
                    // failure even though the state is DONE.
                    if (string.IsNullOrEmpty(signedDocumentId))
                    {
                        throw new Exception("Signed document ID not found in response");
                    }
                    
                    LogHelper.LogDebug($"[EUQESClient] XML signed successfully. Signed document ID: {signedDocumentId}");
                    
                    // Retrieve the actual signed document bytes from the returned ID
                    return await GetSignedDocumentAsync(signedDocumentId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"[EUQESClient] Error signing XML: {ex.Message}");
                throw;
            }
        }
        
        /// <summary>
        /// Retrieve the signed document bytes from the document ID returned by signing
        /// This call is executed ONLY after successful signing validation
        /// </summary>
        private async Task<byte[]> GetSignedDocumentAsync(string signedDocumentId)
        {
            try
            {
                var url = $"{_baseUrl}/signatures/{signedDocumentId}/signedDocument";
                LogHelper.LogDebug($"[EUQESClient] Retrieving signed document from {url}");
                
                // This call is SEQUENTIAL - only after signing success
                using (var response = await _httpClient.GetAsync(url))
                {
                    // VALIDATE DOCUMENT RETRIEVAL SUCCESS
                    if (!response.IsSuccessStatusCode)
                    {
                        // On failure the body is read as text only to include it in the error; on
                        // success it is read as raw bytes.
                        var errorContent = await response.Content.ReadAsStringAsync();
                        LogHelper.LogDebug($"[EUQESClient] Failed to retrieve signed document. Status: {response.StatusCode}, Content: {errorContent}");
                        throw new Exception($"Failed to retrieve signed document: {response.StatusCode} - {errorContent}");
                    }
                    
                    // RECEIVE THE DOCUMENT ONLY AFTER SUCCESS VALIDATION
                    var documentBytes = await response.Content.ReadAsByteArrayAsync();
                    LogHelper.LogDebug($"[EUQESClient] Successfully retrieved signed document. Size: {documentBytes.Length} bytes");
                    return documentBytes;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogDebug($"[EUQESClient] Error retrieving signed document: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Synchronous wrapper for SignXmlAsync
        /// </summary>
        public byte[] SignXml(string xmlContent)
        {
            // Blocks on the async call. The HttpClient awaits do not use ConfigureAwait(false), so
            // calling this on a thread with a synchronization context can deadlock.
            try
            {
                // Execute sequential async operation
                var task = SignXmlAsync(xmlContent);
                task.Wait();
                return task.Result;
            }
            catch (AggregateException ae)
            {
                // Unwraps the AggregateException from Wait so callers see the same exception
                // SignXmlAsync would throw.
                throw ae.InnerException ?? ae;
            }
        }
    }
}
