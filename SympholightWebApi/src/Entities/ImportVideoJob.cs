/*
 * Presents an IUserJobStatus as a video import job. Each value is read from the wrapped status on
 * every access, and the status is mapped through ToUserJobStatus.
 */
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using System;

namespace SympholightWebApi.Entities
{
    public class ImportVideoJob
    {
        private readonly IUserJobStatus _importVideoJob;

        public ImportVideoJob(IUserJobStatus importVideoJob)
        {
            if (importVideoJob == null)
            {
                throw new ArgumentNullException(nameof(importVideoJob));
            }

            _importVideoJob = importVideoJob;
        }

        /// <summary>
        /// JobResult is dereferenced directly, so reading this throws when JobResult is null.
        /// </summary>
        public string ErrorMessage => _importVideoJob.JobResult.Message;

        public int JobId => _importVideoJob.JobId;

        public double Progress => _importVideoJob.Progress;

        public UserJobStatus Status => _importVideoJob.Status.ToUserJobStatus();
    }
}
