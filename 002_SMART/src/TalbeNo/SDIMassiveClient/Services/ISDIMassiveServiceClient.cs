/*
 * Declares the client for the three massive-service operations inoltroRichiesta, esitoRichiesta
 * and scaricoFile in two forms: task-based methods that take raw request XML or a request id, and
 * synchronous methods that take and return the typed request and response objects.
 */
using System.Threading.Tasks;
using TalbeNo.SDIMassiveClient.Models;
using SMART.Alerts.Service.SDIMassiveDownloadClient;
    namespace TalbeNo.SDIMassiveClient.Services
    {
        public interface ISDIMassiveServiceClient
        {
            Task<InoltroRichiestaResponse> SubmitRequestAsync(string requestXml);
            Task<EsitoRichiestaResponse> GetStatusAsync(string requestId);
            Task<byte[]> DownloadFileAsync(string requestId);

            InoltroRichiestaResponseType inoltroRichiesta(InoltroRichiestaRequestType request);
            EsitoRichiestaResponseType esitoRichiesta(EsitoRichiestaRequestType request);
            ScaricoFileResponseType scaricoFile(ScaricoFileRequestType request);
        }

    }
