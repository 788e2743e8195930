/*
 * Implements ISDIMassiveServiceClient without any network call. Submitting creates a short id and
 * records it in a dictionary, status queries move a per-id poll counter through ST01, ST02 and
 * ST03, and downloads return a fixed four-byte array. The async and sync methods share that
 * dictionary, so an id from either submit method can be polled by either status method. Each call
 * writes a line to the console.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TalbeNo.SDIMassiveClient.Models;
using SDIMassiveDownloadClient = SMART.Alerts.Service.SDIMassiveDownloadClient;

namespace TalbeNo.SDIMassiveClient.Services
{
    public class TestSDIMassiveServiceClient : ISDIMassiveServiceClient
    {
        /// <summary>
        /// The key is the request id. pollCount drives the status, while the stored status string
        /// is written but never read back by these methods.
        /// </summary>
        private readonly Dictionary<string, (int pollCount, string status)> _requestStates = new Dictionary<string, (int pollCount, string status)>();

        public Task<InoltroRichiestaResponse> SubmitRequestAsync(string requestXml)
        {
            // Simulate successful submission
            var requestId = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Registering the id is what lets GetStatusAsync and esitoRichiesta find it, and ids
            // are never removed.
            _requestStates[requestId] = (0, "ST01");

            Console.WriteLine($"[TEST] Submitted request: {requestId}");

            // The timestamp is UTC, one hour ahead of now, while the sync path reports
            // DateTime.Now.
            var result = InoltroRichiestaResponse.Success(requestId, DateTime.UtcNow.AddHours(1));
            return Task.FromResult(result);
        }

        public Task<EsitoRichiestaResponse> GetStatusAsync(string requestId)
        {
            // An unknown id fails without touching the dictionary.
            if (!_requestStates.ContainsKey(requestId))
            {
                return Task.FromResult(EsitoRichiestaResponse.Failure("Request not found"));
            }

            var (pollCount, _) = _requestStates[requestId];
            // The counter goes up before the status is chosen: polls 1 and 2 give ST01, 3 and 4
            // give ST02, and 5 onward give ST03.
            pollCount++;

            // Simulate progression: ST01 -> ST02 -> ST03
            string currentStatus = pollCount < 3 ? "ST01" : (pollCount < 5 ? "ST02" : "ST03");
            _requestStates[requestId] = (pollCount, currentStatus);

            Console.WriteLine($"[TEST] Checking status for {requestId}: {currentStatus} (poll #{pollCount})");

            var result = EsitoRichiestaResponse.Success(currentStatus);
            return Task.FromResult(result);
        }

        /// <summary>
        /// This does not consult _requestStates, so any id, even one never submitted or still at
        /// ST01, gets the same bytes.
        /// </summary>
        public Task<byte[]> DownloadFileAsync(string requestId)
        {
            // Return dummy ZIP file content
            var dummyContent = new byte[] { 0x50, 0x4B, 0x03, 0x04 };

            Console.WriteLine($"[TEST] Downloaded file for {requestId}: {dummyContent.Length} bytes");
            return Task.FromResult(dummyContent);
        }

        // Synchronous methods required by ISDIMassiveServiceClient
        public SDIMassiveDownloadClient.InoltroRichiestaResponseType inoltroRichiesta(SDIMassiveDownloadClient.InoltroRichiestaRequestType request)
        {
            // The id is eight hex characters of a new GUID, and a repeated id would overwrite the
            // existing entry and reset its counter.
            var requestId = Guid.NewGuid().ToString("N").Substring(0, 8);
            _requestStates[requestId] = (0, "ST01");
            Console.WriteLine($"[TEST] Submitted request (sync): {requestId}");
            
            return new SDIMassiveDownloadClient.InoltroRichiestaResponseType
            {
                IdRichiesta = requestId,
                DataOraRicezione = DateTime.Now,
                DataOraRicezioneSpecified = true
            };
        }

        public SDIMassiveDownloadClient.EsitoRichiestaResponseType esitoRichiesta(SDIMassiveDownloadClient.EsitoRichiestaRequestType request)
        {
            // This matches the async not-found case in the service's types: state ST00 with error
            // code ER01.
            if (!_requestStates.ContainsKey(request.IdRichiesta))
            {
                return new SDIMassiveDownloadClient.EsitoRichiestaResponseType
                {
                    Stato = SDIMassiveDownloadClient.StatoType.ST00,
                    Errore = new SDIMassiveDownloadClient.ErroreType
                    {
                        Codice = SDIMassiveDownloadClient.CodiceErroreRichiestaType.ER01,
                        Descrizione = "Request not found"
                    }
                };
            }
            
            var (pollCount, _) = _requestStates[request.IdRichiesta];
            pollCount++;
            
            // Simulate progression
            var status = pollCount < 3 ? SDIMassiveDownloadClient.StatoType.ST01 : 
                         (pollCount < 5 ? SDIMassiveDownloadClient.StatoType.ST02 : SDIMassiveDownloadClient.StatoType.ST03);
            // This stores the enum name, matching the strings the async path stores, and the
            // counter carries over between the two paths.
            _requestStates[request.IdRichiesta] = (pollCount, status.ToString());
            
            Console.WriteLine($"[TEST] Checking status (sync) for {request.IdRichiesta}: {status}");
            
            return new SDIMassiveDownloadClient.EsitoRichiestaResponseType
            {
                Stato = status
            };
        }

        /// <summary>
        /// The file name is built from the request id, and the content is the same fixed bytes as
        /// DownloadFileAsync returns.
        /// </summary>
        public SDIMassiveDownloadClient.ScaricoFileResponseType scaricoFile(SDIMassiveDownloadClient.ScaricoFileRequestType request)
        {
            var dummyContent = new byte[] { 0x50, 0x4B, 0x03, 0x04 };
            Console.WriteLine($"[TEST] Downloaded file (sync) for {request.IdRichiesta}: {dummyContent.Length} bytes");
            
            return new SDIMassiveDownloadClient.ScaricoFileResponseType
            {
                ArchivioFile = new SDIMassiveDownloadClient.FileType
                {
                    NomeFile = $"scarico_{request.IdRichiesta}.zip",
                    File = dummyContent
                }
            };
        }
    }
}
