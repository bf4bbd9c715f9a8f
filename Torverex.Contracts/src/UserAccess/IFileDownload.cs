/*
 * Declares a factory that makes download jobs from a string or Uri source into a UserLocation. The
 * returned job reports progress, completion, cancellation or failure through callbacks that the
 * caller registers.
 */
using System;

namespace Torverex.Contracts.UserAccess;

public interface IFileDownload
{
    IFileDownloadJob Create(string source, UserLocation destination, string fileName);
    IFileDownloadJob Create(Uri source, UserLocation destination, string fileName);
    /// <summary>
    /// These overloads take no fileName, so the implementation chooses the name of the target file.
    /// </summary>
    IFileDownloadJob Create(string source, UserLocation destination);
    IFileDownloadJob Create(Uri source, UserLocation destination);
}

public interface IFileDownloadJob
{
    string StatusMessage { get; }
    UserJobStatus Status { get; }
    int JobId { get; }
    Uri Source { get; }
    string Destination { get; }
    void OnProgressChanged(Action<IFileDownloadJob, double> progressChangedAction);
    void OnCompleted(Action<IFileDownloadJob> completedAction);
    void OnCancelled(Action<IFileDownloadJob> canceledAction);
    void OnFailed(Action<IFileDownloadJob, string> failedAction);
    void Start();
    void Cancel();
}
