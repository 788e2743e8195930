using System;
using SMART.Alerts.Service;
using SDIMassiveDownloadClient = SMART.Alerts.Service.SDIMassiveDownloadClient;

namespace TalbeNo.SDIMassiveClient.Models
{
    /// <summary>
    /// Outcome of a bulk download call, built through the factory methods below. IsSuccess and
    /// IsPending are set independently; Pending leaves IsSuccess false, so callers must check
    /// IsPending before treating a result as failed.
    /// </summary>
    public class SDIMassiveDownloadResult
    {
        public bool IsSuccess { get; set; }

        public bool IsPending { get; set; }

        public string RequestId { get; set; }

        public byte[] FileContent { get; set; }

        public DateTime? Timestamp { get; set; }

        public string ErrorMessage { get; set; }

        public SDIMassiveDownloadClient.StatoType RequestStatus { get; set; }

        public static SDIMassiveDownloadResult Success(string requestId, byte[] fileContent, DateTime timestamp)
        {
            return new SDIMassiveDownloadResult
            {
                IsSuccess = true,
                RequestId = requestId,
                FileContent = fileContent,
                Timestamp = timestamp
            };
        }


        /// <summary>
        /// Carries no file content and no error message.
        /// </summary>
        public static SDIMassiveDownloadResult Pending( string requestId, DateTime timestamp)
        {
            return new SDIMassiveDownloadResult
            {
                IsPending = true,
                RequestId = requestId,
                Timestamp = timestamp
            };
        }

        /// <summary>
        /// Leaves RequestStatus at its default value of the enum.
        /// </summary>
        public static SDIMassiveDownloadResult Failure(string errorMessage)
        {
            return new SDIMassiveDownloadResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage
            };
        }

        public static SDIMassiveDownloadResult Failure(string errorMessage,SDIMassiveDownloadClient.StatoType requestStatus)
        {
            return new SDIMassiveDownloadResult
            {
                IsSuccess = false,
                ErrorMessage = errorMessage,
                RequestStatus=requestStatus
            };
        }

      

    }
}
