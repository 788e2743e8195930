namespace TalbeNo.SDIMassiveClient.Models
{
    /// <summary>
    /// Response model for esitoRichiesta web service call
    /// </summary>
    public class EsitoRichiestaResponse
    {
        /// <summary>
        /// Indicates if the call was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Request status code (ST01, ST02, ST03)
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Error message if the call failed
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Creates a successful response
        /// </summary>
        public static EsitoRichiestaResponse Success(string status)
        {
            // Status is one of the ST0x codes; ErrorMessage stays null on success.
            return new EsitoRichiestaResponse
            {
                IsSuccess = true,
                Status = status
            };
        }

        /// <summary>
        /// Creates a failure response with error message
        /// </summary>
        public static EsitoRichiestaResponse Failure(string errorMessage)
        {
            // Status stays null on failure, so callers must check IsSuccess before reading it.
            return new EsitoRichiestaResponse
            {
                IsSuccess = false,
                ErrorMessage = errorMessage
            };
        }
    }
}
