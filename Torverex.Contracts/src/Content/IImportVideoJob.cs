/*
 * Handle on one video import created by IMediaLibrary. Callbacks are registered through the On
 * methods, and the job runs with Start. Progress arrives as a double, completion carries the
 * imported video item, and failure carries a message string.
 */
using Torverex.Contracts.UserAccess;
using System;

namespace Torverex.Contracts.Content
{
    public interface IImportVideoJob
    {
        string StatusMessage { get; }
        UserJobStatus Status { get; }
        int JobId { get; }

        void OnProgressChanged(Action<IImportVideoJob, double> progressChangedAction);
        void OnCompleted(Action<IImportVideoJob, IMediaLibraryVideoItem> completedAction);
        void OnCanceled(Action<IImportVideoJob> canceledAction);
        void OnFailed(Action<IImportVideoJob, string> failedAction);

        void Start();
        void Cancel();
    }
}
