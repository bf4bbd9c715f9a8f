/*
 * A keyed, disposable job that runs through Execute with a CancellationTokenSource. It tracks
 * progress, status and result, and has invoke methods for completion, cancellation and failure.
 */
using System;
using System.Threading;

namespace Torverex.Contracts.Internal.UserAccess
{
    public interface IUserJob : IKeyedItem, IDisposable
    {
        void InvokeJobCompleted();

        void InvokeJobCanceled();

        void InvokeJobFailed(string jobFailedMessage);

        void Execute(CancellationTokenSource cts);

        double Progress { get; set; }

        UserJobTypeInternal Type { get; }

        UserJobStatusInternal Status { get; set; }

        IJobResult JobResult { get; set; }

        UserJobCreatorInternal Creator { get; }
    }
}
