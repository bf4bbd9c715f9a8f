using Torverex.Base.UserAccess;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using System;
using System.Threading;

namespace UserJobs
{
    /// <summary>
    /// A job whose work is a delegate handed in by a script; the delegate's return value becomes
    /// <see cref="Result"/>. Start queues it on the user jobs.
    /// </summary>
    internal sealed class UserDefinedJob : IUserJob, IUserDefinedJob
    {
        private readonly Func<CancellationToken, object> _job;
        private readonly IUserJobs _userJobs;
        private CancellationTokenSource _cts;
        private Action<IUserDefinedJob> _completedAction;
        private Action<IUserDefinedJob> _canceledAction;
        private Action<IUserDefinedJob, string> _failedAction;

        public UserDefinedJob(Func<CancellationToken, object> job, UserJobCreatorInternal creator, IUserJobs userJobs)
        {
            this._job = job ?? throw new ArgumentNullException(nameof(job));
            this._userJobs = userJobs ?? throw new ArgumentNullException(nameof(userJobs));
            this.Key = userJobs.GetNextId();
            this.Creator = creator;
            this.Status = UserJobStatusInternal.Pending;
            this.JobResult = new JobResult();
        }

        public int Key { get; }

        public int JobId => this.Key;

        public UserJobCreatorInternal Creator { get; }

        public UserJobTypeInternal Type => UserJobTypeInternal.UserDefined;

        public double Progress { get; set; }

        public UserJobStatusInternal Status { get; set; }

        UserJobStatus IUserDefinedJob.Status => this.Status.ToUserJobStatus();

        public IJobResult JobResult { get; set; }

        public string StatusMessage => this.JobResult.Message;

        public object Result { get; private set; }

        public void OnCompleted(Action<IUserDefinedJob> completedAction)
        {
            this._completedAction = completedAction;
        }

        public void OnCancelled(Action<IUserDefinedJob> canceledAction)
        {
            this._canceledAction = canceledAction;
        }

        public void OnFailed(Action<IUserDefinedJob, string> failedAction)
        {
            this._failedAction = failedAction;
        }

        public void Start()
        {
            this._userJobs.AddJob(this);
        }

        public void Cancel()
        {
            this._userJobs.CancelJob(this.Key);
        }

        public void Execute(CancellationTokenSource cts)
        {
            this._cts = cts;
            this.Result = this._job(cts.Token);
        }

        public void InvokeJobCompleted()
        {
            this._completedAction?.Invoke(this);
        }

        public void InvokeJobCanceled()
        {
            this.JobResult.Message = "The job was cancelled.";
            this._canceledAction?.Invoke(this);
        }

        public void InvokeJobFailed(string jobFailedMessage)
        {
            this.JobResult.Message = jobFailedMessage;
            this._failedAction?.Invoke(this, jobFailedMessage);
        }

        public void Dispose()
        {
            this._cts?.Cancel();
        }
    }
}
