using System;

namespace TalbeNo.SDIMassiveClient.Models
{
    /// <summary>
    /// Response model for inoltroRichiesta web service call
    /// </summary>
    public class InoltroRichiestaResponse
    {
        /// <summary>
        /// Indicates if the call was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Request ID returned by the service
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Request timestamp returned by the service
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Error message if the call failed
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Creates a successful response
        /// </summary>
        public static InoltroRichiestaResponse Success(string requestId, DateTime timestamp)
        {
            // ErrorMessage stays null on success.
            return new InoltroRichiestaResponse
            {
                IsSuccess = true,
                RequestId = requestId,
                Timestamp = timestamp
            };
        }

        /// <summary>
        /// Creates a failure response with error message
        /// </summary>
        public static InoltroRichiestaResponse Failure(string errorMessage)
        {
            // RequestId stays null and Timestamp stays DateTime.MinValue on failure, so check
            // IsSuccess first.
            return new InoltroRichiestaResponse
            {
                IsSuccess = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
