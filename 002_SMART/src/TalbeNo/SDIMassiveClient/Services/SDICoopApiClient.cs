using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace TalbeNo.SDIMassiveClient.Services
{
    /// <summary>
    /// Client for making HTTP calls to the AdEFiscalClosure controller endpoints.
    /// </summary>
    public static class SDICoopApiClient
    {
        /// <summary>
        /// One shared HttpClient serves every call; a URL change through SetBaseApiUrl takes effect
        /// on the next request because each URL is built per call from _baseApiUrl.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        private static string _baseApiUrl = "http://localhost/api";

        /// <summary>
        /// Sets the base API URL for all HTTP calls.
        /// </summary>
        /// <param name="baseUrl">The base URL of the API (e.g., "http://api.example/api")</param>
        public static void SetBaseApiUrl(string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException(nameof(baseUrl));
            
            _baseApiUrl = baseUrl.TrimEnd('/');
        }

        /// <summary>
        /// Makes a GET request to the RequestSDICoopData endpoint to create a pending request.
        /// </summary>
        /// <param name="fromDate">Start date for the data request</param>
        /// <param name="toDate">End date for the data request</param>
        /// <returns>True if the request was successful, false otherwise</returns>
        public static async Task<bool> RequestSDICoopDataAsync(DateTime fromDate, DateTime toDate)
        {
            try
            {
                // Dates go into the path as yyyy-MM-dd with the time part dropped, e.g. 2024-03-05
                // 14:30 becomes "2024-03-05".
                string url = $"{_baseApiUrl}/AdEFiscalClosure/RequestSDICoopData/{fromDate:yyyy-MM-dd}/{toDate:yyyy-MM-dd}";
                
                Debug.WriteLine($"[SDICoopApiClient] Requesting SDI Coop data from API: {url}");
                
                using (var response = await _httpClient.GetAsync(url))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        Debug.WriteLine($"[SDICoopApiClient] Successfully requested SDI Coop data for date range {fromDate:yyyy-MM-dd} to {toDate:yyyy-MM-dd}");
                        return true;
                    }
                    else
                    {
                        // The failure body is read only for logging; any exception thrown while
                        // reading it, or while sending, ends in the catch and also returns false.
                        string errorContent = await response.Content.ReadAsStringAsync();
                        Debug.WriteLine($"[SDICoopApiClient] Failed to request SDI Coop data. Status: {response.StatusCode}, Content: {errorContent}");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[SDICoopApiClient] Error requesting SDI Coop data from API: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Makes a GET request to the ProcessPendingRequest endpoint to process a specific pending request.
        /// </summary>
        /// <param name="requestId">The ID of the request to process</param>
        /// <returns>The ZIP file content if successful, null otherwise</returns>
        public static async Task<byte[]> ProcessPendingRequestAsync(string requestId)
        {
            try
            {
                // The ArgumentNullException thrown here is caught by the catch below, so callers
                // get null for a blank id rather than an exception.
                if (string.IsNullOrWhiteSpace(requestId))
                    throw new ArgumentNullException(nameof(requestId));

                string url = $"{_baseApiUrl}/AdEFiscalClosure/ProcessPendingRequest/{requestId}";
                
                Debug.WriteLine($"[SDICoopApiClient] Processing pending request from API: {url}");
                
                using (var response = await _httpClient.GetAsync(url))
                {
                    // A success status alone decides this; the body is returned as raw bytes
                    // whatever its content type, and it may be empty.
                    if (response.IsSuccessStatusCode)
                    {
                        // Get the file content as byte array
                        byte[] fileContent = await response.Content.ReadAsByteArrayAsync();
                        
                        Debug.WriteLine($"[SDICoopApiClient] Successfully retrieved ZIP file for request {requestId} ({fileContent.Length} bytes)");
                        return fileContent;
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        Debug.WriteLine($"[SDICoopApiClient] Pending request not found: {requestId}");
                        return null;
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        string errorContent = await response.Content.ReadAsStringAsync();
                        Debug.WriteLine($"[SDICoopApiClient] Request processing failed: {errorContent}");
                        return null;
                    }
                    else
                    {
                        string errorContent = await response.Content.ReadAsStringAsync();
                        Debug.WriteLine($"[SDICoopApiClient] Unexpected error processing request {requestId}. Status: {response.StatusCode}, Content: {errorContent}");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[SDICoopApiClient] Error processing pending request from API: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Entry point for processing all pending requests; currently only logs and processes none.
        /// </summary>
        /// <param name="onPendingRequestFound">Callback for a pending request found</param>
        /// <returns>Number of requests processed</returns>
        public static async Task<int> ProcessAllPendingRequestsAsync(Func<string, Task<bool>> onPendingRequestFound)
        {
            // The callback is never invoked and nothing is enumerated, so the result is always 0.
            int processedCount = 0;
            
            try
            {
                Debug.WriteLine("[SDICoopApiClient] Starting to process all pending requests from API");
                
                Debug.WriteLine($"[SDICoopApiClient] Processed {processedCount} pending requests");
                return processedCount;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[SDICoopApiClient] Error processing all pending requests: {ex.Message}");
                return processedCount;
            }
        }

        /// <summary>
        /// Tests connectivity to the API by making a simple request.
        /// </summary>
        /// <returns>True if API is reachable, false otherwise</returns>
        public static async Task<bool> TestConnectivityAsync()
        {
            try
            {
                // Try to call a simple endpoint to test connectivity
                string url = $"{_baseApiUrl}/AdEFiscalClosure/ProcessPendingRequest/test-connectivity";
                
                // The response is disposed without reading its body, since only whether a response
                // arrived matters.
                using (var response = await _httpClient.GetAsync(url))
                {
                    // Even if the request fails due to invalid GUID, if we get a response 
                    // it means the API is reachable
                    Debug.WriteLine($"[SDICoopApiClient] API connectivity test successful. Status: {response.StatusCode}");
                    // Any HTTP response counts as reachable, including 404 or 400 for the non-GUID
                    // id; only a thrown exception (DNS, refused connection, timeout) yields false.
                    return true;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[SDICoopApiClient] API connectivity test failed: {ex.Message}");
                return false;
            }
        }
    }
}
