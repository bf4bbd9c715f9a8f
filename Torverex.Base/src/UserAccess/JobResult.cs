using Torverex.Contracts.Internal.UserAccess;

namespace Torverex.Base.UserAccess
{
    /// <summary>
    /// Result of a user job: the message a job leaves for the user, empty until set.
    /// </summary>
    public sealed class JobResult : IJobResult
    {
        /// <summary>
        /// Gets or sets the message of the job result.
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }
}
