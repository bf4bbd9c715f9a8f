/*
 * Declares a factory that wraps a caller's function, which takes a CancellationToken, into a job
 * that can be started and cancelled and whose returned object is exposed as Result.
 */
using System;
using System.Threading;

namespace Torverex.Contracts.UserAccess;

public interface IUserBackgroundJobs
{
    IUserDefinedJob Create(Func<CancellationToken, object> job);
}

public interface IUserDefinedJob
{
    string StatusMessage { get; }
    UserJobStatus Status { get; }
    int JobId { get; }
    object Result { get; }
    void OnCompleted(Action<IUserDefinedJob> completedAction);
    void OnCancelled(Action<IUserDefinedJob> canceledAction);
    void OnFailed(Action<IUserDefinedJob, string> failedAction);
    void Start();
    void Cancel();
}
