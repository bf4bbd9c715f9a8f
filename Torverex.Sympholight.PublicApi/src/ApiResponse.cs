using Microsoft.AspNetCore.Mvc;

namespace Torverex.Sympholight.PublicApi
{
    /// <summary>
    /// Represents a standard response returned by the API endpoints.
    /// </summary>
    public sealed class ApiResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApiResponse"/> class.
        /// </summary>
        /// <param name="message">The human-readable message.</param>
        public ApiResponse(string message)
        {
            // The message is stored as given; a null resource string will be serialised as a null
            // message rather than rejected.
            Message = message;
        }

        /// <summary>
        /// Gets the human-readable message.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Crée un JsonResult contenant une ApiResponse avec le message fourni.
        /// </summary>
        public static IActionResult ResultFromMessage(int statusCode, string message)
        {
            // Wrapping in JsonResult lets every error and success path share one body shape, with
            // only the status code differing.
            return new JsonResult(new ApiResponse(message))
            {
                StatusCode = statusCode,
            };
        }
    }
}
