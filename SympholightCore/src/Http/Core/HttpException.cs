using System;

namespace SympholightCore.Http.Core
{
    /// <summary>
    /// Raised when the <see cref="HttpServer"/> cannot be started or stopped.
    /// </summary>
    public class HttpException : Exception
    {
        /// <summary>
        /// Create a new exception.
        /// </summary>
        /// <param name="message">Description of the error.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public HttpException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
