using System;
using Torverex.Contracts.UserAccess;

namespace Torverex.Contracts.Internal.UserAccess
{
    /// <summary>
    /// Converts the internal job status to the one the public API shows.
    /// </summary>
    public static class UserJobStatusExtensions
    {
        /// <summary>
        /// Gets the public status that stands for the given internal status.
        /// </summary>
        /// <param name="status">The internal status.</param>
        /// <returns>The public status.</returns>
        public static UserJobStatus ToUserJobStatus(this UserJobStatusInternal status)
        {
            switch (status)
            {
                case UserJobStatusInternal.Success:
                    return UserJobStatus.Success;
                case UserJobStatusInternal.Error:
                    return UserJobStatus.Error;
                case UserJobStatusInternal.Warning:
                    return UserJobStatus.Warning;
                case UserJobStatusInternal.Cancelled:
                    return UserJobStatus.Cancelled;
                case UserJobStatusInternal.Waiting:
                    return UserJobStatus.Waiting;
                case UserJobStatusInternal.InProgress:
                    return UserJobStatus.InProgress;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }
}
