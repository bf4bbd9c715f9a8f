/*
 * Presents an IUserJobStatus as a download job. Each value is read from the wrapped status on
 * every access, and the status is mapped through ToUserJobStatus.
 */
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using System;

namespace SympholightWebApi.Entities
{
    public class FileDownloadJob
    {
        private readonly IUserJobStatus _userJobStatus;

        public FileDownloadJob(IUserJobStatus userJobStatus)
        {
            if (userJobStatus == null)
            {
                throw new ArgumentNullException(nameof(userJobStatus));
            }

            _userJobStatus = userJobStatus;
        }

        public int Id => _userJobStatus.JobId;

        public UserJobStatus Status => _userJobStatus.Status.ToUserJobStatus();

        public double Progress => _userJobStatus.Progress;

        /// <summary>
        /// JobResult is dereferenced directly, so reading this throws when JobResult is null.
        /// </summary>
        public string ErrorMessage => _userJobStatus.JobResult.Message;

    }
}
