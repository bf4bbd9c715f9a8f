/*
 * Tracks one user job as a mutable record: the id and type are fixed at construction, while
 * progress, status and result are written by other code through public setters and read through
 * the IUserJobStatus contract.
 */
using Torverex.Contracts.Internal.UserAccess;
using System;

namespace UserJobs
{
    internal class UserJob : IUserJobStatus
    {
        private readonly int _jobId;
        private readonly UserJobTypeInternal _type;
        private double _progress;
        private UserJobStatusInternal _status;
        private IJobResult _jobResult;

        public UserJob(int id, UserJobTypeInternal type)
        {
            this._jobId = id;
            this.Status = UserJobStatusInternal.Pending;
            // Creating a result here means a new job already carries a result object before any
            // caller assigns one.
            this.JobResult = new Torverex.Base.UserAccess.JobResult();
            this._type = type;
        }

        public int JobId
        {
            get
            {
                return this._jobId;
            }
        }

        public UserJobTypeInternal Type
        {
            get
            {
                return this._type;
            }
        }

        /// <summary>
        /// Stored exactly as given, with no range check; it stays at 0 until first set.
        /// </summary>
        public double Progress
        {
            get
            {
                return this._progress;
            }
            set
            {
                this._progress = value;
            }
        }

        public UserJobStatusInternal Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
            }
        }

        public IJobResult JobResult
        {
            get
            {
                return this._jobResult;
            }
            set
            {
                this._jobResult = value;
            }
        }
    }
}
