/*
 * Disposable job holder, set up by Initialize with a parallel-job limit and a history count. Jobs
 * are then added, queried for status and cancelled by id.
 */
using System;
using System.Collections.Generic;

namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IUserJobs : IDisposable
    {
        void Initialize(int maximumParallelJobs, int jobHistoryCount);

        void Deinitialize();

        void AddJob(IUserJob userJob);

        void CancelJob(int jobId);

        bool GetJobStatus(int jobId, out IUserJobStatus userJobStatus);

        IList<IUserJobStatus> GetJobStatus();

        int GetNextId();
    }
}
