using Torverex.Contracts.Internal.UserAccess;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace UserJobs
{
    /// <summary>
    /// Runs the background jobs (file downloads, video imports, script jobs) on a fixed number of
    /// worker tasks, in the order they were added, and keeps the last finished jobs for status
    /// queries.
    /// </summary>
    internal sealed class UserJobs : IUserJobs
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UserJobs));

        private readonly object _syncRoot = new object();
        private readonly LinkedList<IUserJob> _waitingJobs = new LinkedList<IUserJob>();
        private readonly Dictionary<int, KeyValuePair<IUserJob, CancellationTokenSource>> _runningJobs = new Dictionary<int, KeyValuePair<IUserJob, CancellationTokenSource>>();
        /// <summary>
        /// Finished jobs as status snapshots, oldest first; at most _jobHistoryCount of them.
        /// </summary>
        private readonly LinkedList<UserJob> _finishedJobs = new LinkedList<UserJob>();
        private readonly SemaphoreSlim _jobAvailable = new SemaphoreSlim(0);
        private readonly List<Task> _workers = new List<Task>();
        private CancellationTokenSource _shutdown;
        private int _jobHistoryCount;
        private int _lastId;

        public void Initialize(int maximumParallelJobs, int jobHistoryCount)
        {
            if (maximumParallelJobs < 1) throw new ArgumentOutOfRangeException(nameof(maximumParallelJobs));
            if (jobHistoryCount < 0) throw new ArgumentOutOfRangeException(nameof(jobHistoryCount));

            lock (this._syncRoot)
            {
                if (this._shutdown != null)
                {
                    throw new InvalidOperationException("The user jobs are already initialized.");
                }
                this._jobHistoryCount = jobHistoryCount;
                this._shutdown = new CancellationTokenSource();
                for (int i = 0; i < maximumParallelJobs; i++)
                {
                    CancellationToken token = this._shutdown.Token;
                    this._workers.Add(Task.Factory.StartNew(() => this.RunJobs(token), TaskCreationOptions.LongRunning));
                }
            }
        }

        /// <summary>
        /// Stops the workers after they have canceled the running jobs; waiting jobs stay queued.
        /// </summary>
        public void Deinitialize()
        {
            Task[] workers;
            lock (this._syncRoot)
            {
                if (this._shutdown == null)
                {
                    return;
                }
                this._shutdown.Cancel();
                foreach (var running in this._runningJobs.Values)
                {
                    running.Value.Cancel();
                }
                workers = this._workers.ToArray();
                this._workers.Clear();
            }
            Task.WaitAll(workers, TimeSpan.FromSeconds(5));
            lock (this._syncRoot)
            {
                this._shutdown.Dispose();
                this._shutdown = null;
            }
        }

        public void AddJob(IUserJob userJob)
        {
            if (userJob == null) throw new ArgumentNullException(nameof(userJob));

            lock (this._syncRoot)
            {
                if (this._waitingJobs.Any(j => j.Key == userJob.Key) || this._runningJobs.ContainsKey(userJob.Key))
                {
                    throw new InvalidOperationException($"The job {userJob.Key} has already been added.");
                }
                userJob.Status = UserJobStatusInternal.Waiting;
                this._waitingJobs.AddLast(userJob);
            }
            this._jobAvailable.Release();
        }

        /// <summary>
        /// A waiting job is taken from the queue and reported canceled at once; a running job gets
        /// its token canceled and is reported when it returns.
        /// </summary>
        public void CancelJob(int jobId)
        {
            IUserJob canceled = null;
            lock (this._syncRoot)
            {
                if (this._runningJobs.TryGetValue(jobId, out var running))
                {
                    running.Value.Cancel();
                    return;
                }
                var waiting = this._waitingJobs.FirstOrDefault(j => j.Key == jobId);
                if (waiting != null)
                {
                    this._waitingJobs.Remove(waiting);
                    waiting.Status = UserJobStatusInternal.Cancelled;
                    this.AddToHistory(waiting);
                    canceled = waiting;
                }
            }
            canceled?.InvokeJobCanceled();
        }

        public bool GetJobStatus(int jobId, out IUserJobStatus userJobStatus)
        {
            userJobStatus = this.GetJobStatus().FirstOrDefault(s => s.JobId == jobId);
            return userJobStatus != null;
        }

        /// <summary>
        /// Finished jobs first (oldest first), then the running and the waiting ones.
        /// </summary>
        public IList<IUserJobStatus> GetJobStatus()
        {
            lock (this._syncRoot)
            {
                var result = new List<IUserJobStatus>(this._finishedJobs);
                result.AddRange(this._runningJobs.Values.Select(r => Snapshot(r.Key)));
                result.AddRange(this._waitingJobs.Select(Snapshot));
                return result;
            }
        }

        public int GetNextId()
        {
            return Interlocked.Increment(ref this._lastId);
        }

        public void Dispose()
        {
            this.Deinitialize();
        }

        private void RunJobs(CancellationToken shutdown)
        {
            while (!shutdown.IsCancellationRequested)
            {
                try
                {
                    this._jobAvailable.Wait(shutdown);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                IUserJob job;
                var cts = new CancellationTokenSource();
                lock (this._syncRoot)
                {
                    if (this._waitingJobs.Count == 0)
                    {
                        // The job was canceled while it waited.
                        continue;
                    }
                    job = this._waitingJobs.First.Value;
                    this._waitingJobs.RemoveFirst();
                    job.Status = UserJobStatusInternal.InProgress;
                    this._runningJobs.Add(job.Key, new KeyValuePair<IUserJob, CancellationTokenSource>(job, cts));
                }
                this.Run(job, cts);
            }
        }

        /// <summary>
        /// A job that returns without setting another status has succeeded; a job that set Failed
        /// or Cancelled itself is reported as such.
        /// </summary>
        private void Run(IUserJob job, CancellationTokenSource cts)
        {
            string failure = null;
            try
            {
                job.Execute(cts);
                if (cts.IsCancellationRequested && job.Status == UserJobStatusInternal.InProgress)
                {
                    job.Status = UserJobStatusInternal.Cancelled;
                }
            }
            catch (OperationCanceledException)
            {
                job.Status = UserJobStatusInternal.Cancelled;
            }
            catch (Exception e)
            {
                Logger.Error($"User job {job.Key} failed.", e);
                failure = e.Message;
                job.Status = UserJobStatusInternal.Failed;
                if (job.JobResult != null)
                {
                    job.JobResult.Message = e.Message;
                }
            }

            if (job.Status == UserJobStatusInternal.InProgress)
            {
                job.Status = UserJobStatusInternal.Success;
                job.Progress = 1.0;
            }

            lock (this._syncRoot)
            {
                this._runningJobs.Remove(job.Key);
                this.AddToHistory(job);
            }

            try
            {
                switch (job.Status)
                {
                    case UserJobStatusInternal.Cancelled:
                        job.InvokeJobCanceled();
                        break;
                    case UserJobStatusInternal.Failed:
                        job.InvokeJobFailed(failure ?? job.JobResult?.Message);
                        break;
                    default:
                        job.InvokeJobCompleted();
                        break;
                }
            }
            catch (Exception e)
            {
                Logger.Error($"A callback of user job {job.Key} failed.", e);
            }
        }

        private void AddToHistory(IUserJob job)
        {
            this._finishedJobs.AddLast(Snapshot(job));
            while (this._finishedJobs.Count > this._jobHistoryCount)
            {
                this._finishedJobs.RemoveFirst();
            }
        }

        private static UserJob Snapshot(IUserJob job)
        {
            return new UserJob(job.Key, job.Type)
            {
                Progress = job.Progress,
                Status = job.Status,
                JobResult = job.JobResult
            };
        }
    }
}
