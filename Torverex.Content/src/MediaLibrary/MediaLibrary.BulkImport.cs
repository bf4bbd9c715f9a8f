/*
 * Runs one video import as a user job. The constructor checks its inputs, takes a key from the job
 * list and builds a delegate that holds the import inputs. Start only adds the job to that list.
 * Execute runs the delegate on the calling thread and blocks until the importer reports completion
 * or cancellation ends the wait. The importer's event handlers set Progress, Status, JobResult and
 * the list of imported videos, and the Invoke methods pass those results to the callbacks
 * registered through the On methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.ComponentModel;
using System.IO;
using log4net;

using Torverex.Content.MediaLibrary.Importer;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;

namespace Torverex.Content.MediaLibrary
{
    internal sealed class ImportVideoJob : IUserJob, IImportVideoJob
    {
        /// <summary>
        /// The creator is stored as given and is not checked for null. All other inputs except the
        /// name and library path must be present.
        /// </summary>
        public ImportVideoJob(MediaImporterFactory mediaImporterFactory, MediaManager mediaManager, ILog log, [AllowNull] string displayName, string sourceFilePath, [AllowNull] string libraryPath, IEncodingParameters encodingParameters, UserJobCreatorInternal creator, IUserJobs userJobs)
        {
            if (mediaManager == null)
            {
                throw new ArgumentNullException("");
            }
            if (string.IsNullOrEmpty(sourceFilePath))
            {
                throw new ArgumentException("", "");
            }
            if (encodingParameters == null)
            {
                throw new ArgumentNullException("");
            }
            if (userJobs == null)
            {
                throw new ArgumentNullException("");
            }
            _mediaImporterFactory = mediaImporterFactory ?? throw new ArgumentNullException("");
            // A missing display name falls back to the source file name without its extension, so
            // "C:\in\clip.mp4" gives "clip".
            displayName = (string.IsNullOrEmpty(displayName) ? Path.GetFileNameWithoutExtension(sourceFilePath) : displayName);
            libraryPath = (string.IsNullOrEmpty(libraryPath) ? string.Empty : libraryPath);
            _log = log ?? throw new ArgumentNullException("");
            // The key is drawn once, during construction, so a job that is built but never started
            // still uses up an id.
            _key = userJobs.GetNextId();
            _creator = creator;
            JobResult = new Torverex.Base.UserAccess.JobResult();
            _userJobs = userJobs;
            // Building the delegate starts nothing; the import begins only when Execute invokes
            // it.
            _importAction = CreateImportAction(mediaManager, displayName, sourceFilePath, libraryPath, encodingParameters);
        }
        public UserJobTypeInternal Type => UserJobTypeInternal.Import;
        public double Progress {
            get {
                return _progress;
            }
            set {
                _progress = value;
            }
        }
        /// <summary>
        /// The import does not run here; it runs when Execute is called.
        /// </summary>
        public void Start()
        {
            _userJobs.AddJob(this);
        }
        public UserJobStatusInternal Status {
            get {
                return _status;
            }
            set {
                _status = value;
            }
        }
        public IJobResult JobResult {
            get {
                return _jobResult;
            }
            set {
                _jobResult = value;
            }
        }
        public UserJobCreatorInternal Creator => _creator;
        public int Key => _key;
        public string StatusMessage => JobResult.Message;
        /// <summary>
        /// The public interface sees the internal status converted by ToUserJobStatus.
        /// </summary>
        UserJobStatus IImportVideoJob.Status => Status.ToUserJobStatus();
        public int JobId => Key;
        public void Cancel()
        {
            // Execute stores the token source; a job that has not run yet is cancelled through the
            // job list instead.
            if (_cancellationTokenSource == null)
            {
                _userJobs.CancelJob(Key);
                return;
            }
            _cancellationTokenSource.Cancel();
        }
        /// <summary>
        /// The source is stored before the import starts so that Cancel and Dispose can reach it
        /// while Execute blocks. The source must not be null, and a cancelled import leaves this
        /// method with an OperationCanceledException.
        /// </summary>
        public void Execute(CancellationTokenSource cts)
        {
            _cancellationTokenSource = cts;
            _importAction(_cancellationTokenSource.Token);
        }
        public void Dispose()
        {
            // Dispose cancels and disposes the source handed to Execute, so the caller must not
            // use that source afterwards. Before Execute there is no source to release.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }
        /// <summary>
        /// Each On method holds a single callback, so registering again replaces the earlier one.
        /// </summary>
        public void OnProgressChanged(Action<IImportVideoJob, double> progressChangedAction)
        {
            _progressChangedAction = progressChangedAction;
        }
        public void OnCompleted(Action<IImportVideoJob, IMediaLibraryVideoItem> completedAction)
        {
            _completedAction = completedAction;
        }
        public void OnCanceled(Action<IImportVideoJob> canceledAction)
        {
            _canceledAction = canceledAction;
        }
        public void OnFailed(Action<IImportVideoJob, string> failedAction)
        {
            _failedAction = failedAction;
        }
        /// <summary>
        /// The completed callback runs once per imported video, so an import that produced no video
        /// items never calls it.
        /// </summary>
        public void InvokeJobCompleted()
        {
            foreach (IMediaLibraryVideoItem item in _importedVideos)
            {
                _completedAction?.Invoke(this, item);
            }
        }
        public void InvokeJobCanceled()
        {
            _canceledAction?.Invoke(this);
        }
        public void InvokeJobFailed(string jobFailedMessage)
        {
            _failedAction?.Invoke(this, jobFailedMessage);
        }
        private Action<CancellationToken> CreateImportAction(MediaManager mediaManager, string displayName, string sourceFilePath, string libraryPath, IEncodingParameters encodingParameters)
        {
            return delegate (CancellationToken cancellationToken)
            {
                // The completion handler sets this event to release the wait below.
                ManualResetEventSlim importFinished = new ManualResetEventSlim(initialState: false);
                try
                {
                    IMediaImporter importer = _mediaImporterFactory.CreateMediaImporter(displayName, mediaManager.CreatePath(libraryPath, MediaFileType.Video), sourceFilePath, encodingParameters);
                    importer.ProgressChanged += HandleProgressChanged;
                    importer.ImportCompleted += HandleImportCompleted;
                    // This separate stop token lets the wait end even if the importer never raises
                    // ImportCompleted after being told to stop.
                    CancellationTokenSource stopTokenSource = new CancellationTokenSource();
                    CancellationToken stopToken = stopTokenSource.Token;
                    // Cancelling the job's token calls StopImporter. The handlers are already
                    // subscribed at this point, so a completion caused by the stop is still seen.
                    CancellationTokenRegistration registration = cancellationToken.Register(new Action(StopImporter));
                    try
                    {
                        _progressChangedAction?.Invoke(this, 0.0);
                        // Clearing the list keeps results from an earlier run from being reported
                        // again.
                        _importedVideos.Clear();
                        importer.StartImport();
                        mediaManager.FireLibraryChanged(null);
                        // The wait ends normally when the completion handler sets the event, or
                        // throws OperationCanceledException once stopToken is cancelled.
                        importFinished.Wait(stopToken);
                        stopToken.ThrowIfCancellationRequested();
                        // If the import finished inside the stop grace period, the wait returns
                        // normally, and this line still reports the job as cancelled.
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                    finally
                    {
                        // The handlers are removed first so that events raised while stopping or
                        // disposing no longer change the job. StopImport runs even after a
                        // successful import.
                        importer.ProgressChanged -= HandleProgressChanged;
                        importer.ImportCompleted -= HandleImportCompleted;
                        importer.StopImport();
                        importer.Dispose();
                        registration.Dispose();
                    }
                    // StopImporter asks the importer to stop, then allows 500 ms for
                    // ImportCompleted. If the event arrives after 200 ms, the wait returns and the
                    // job-token check throws. If it has not arrived, the wait throws at 500 ms.
                    void StopImporter()
                    {
                        importer.StopImport();
                        stopTokenSource.CancelAfter(500);
                    }
                    void HandleImportCompleted(object sender, AsyncCompletedEventArgs args)
                    {
                        // When an error and a cancellation are reported together, the error wins
                        // and the job is marked Error.
                        if (args.Cancelled || args.Error != null)
                        {
                            if (args.Error != null)
                            {
                                Status = UserJobStatusInternal.Error;
                                JobResult.Message = args.Error.Message;
                                if (args.Error.InnerException != null)
                                {
                                    string message = JobResult.Message;
                                    // The inner message is appended with no separator, so
                                    // "Failed." and "Disk full." become "Failed.Disk full.".
                                    JobResult.Message = message + args.Error.InnerException.Message;
                                }
                            }
                            else if (args.Cancelled)
                            {
                                Status = UserJobStatusInternal.Canceled;
                                JobResult.Message = "Import was canceled by user.";
                            }
                        }
                        else
                        {
                            // On success, progress is forced to 1.0 and listeners are told again
                            // that the library changed.
                            _progressChangedAction?.Invoke(this, 1.0);
                            mediaManager.FireLibraryChanged(null);
                            // UserState is either a dictionary whose "ID" entry holds a Guid
                            // string or a collection of items. Any other shape adds no videos.
                            Dictionary<string, object> values = args.UserState as Dictionary<string, object>;
                            if (values != null)
                            {
                                if (values.TryGetValue("ID", out object idValue))
                                {
                                    string idText = idValue as string;
                                    if (!string.IsNullOrEmpty(idText))
                                    {
                                        // Guid.Parse throws FormatException if the text is not a
                                        // Guid.
                                        Guid itemId = Guid.Parse(idText);
                                        IMediaLibraryItemInternal item = mediaManager.FindById(itemId);
                                        if (item.Category == MediaFileType.Video)
                                        {
                                            // Only items whose category is Video are collected,
                                            // here and in the collection branch.
                                            _importedVideos.Add(item as IMediaLibraryVideoItem);
                                        }
                                    }
                                }
                            }
                            else if (args.UserState is ICollection<IMediaLibraryItemInternal> items)
                            {
                                foreach (IMediaLibraryItemInternal collectionItem in items)
                                {
                                    if (collectionItem.Category == MediaFileType.Video)
                                    {
                                        _importedVideos.Add(collectionItem as IMediaLibraryVideoItem);
                                    }
                                }
                            }
                        }
                        // The event is set on every outcome, which releases the wait in the import
                        // delegate.
                        importFinished.Set();
                    }
                    void HandleProgressChanged(object sender, ProgressChangedEventArgs args)
                    {
                        // The importer reports percent from 0 to 100, and the job keeps a
                        // fraction, so 45 becomes 0.45.
                        Progress = args.ProgressPercentage / 100.0;
                        _progressChangedAction?.Invoke(this, args.ProgressPercentage / 100.0);
                    }
                }
                finally
                {
                    if (importFinished != null)
                    {
                        importFinished.Dispose();
                    }
                }
            };
        }
        private readonly MediaImporterFactory _mediaImporterFactory;

        private readonly ILog _log;

        private readonly IUserJobs _userJobs;

        private readonly Action<CancellationToken> _importAction;

        /// <summary>
        /// This field is set only by Execute. It stays null until then, which is what Cancel and
        /// Dispose test.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private Action<IImportVideoJob, double> _progressChangedAction;

        private Action<IImportVideoJob, IMediaLibraryVideoItem> _completedAction;

        private Action<IImportVideoJob> _canceledAction;

        private Action<IImportVideoJob, string> _failedAction;

        private double _progress;

        private UserJobStatusInternal _status;

        private IJobResult _jobResult;

        private readonly UserJobCreatorInternal _creator;
        private readonly int _key;
        /// <summary>
        /// The completion handler fills this list during Execute, and InvokeJobCompleted reads it
        /// afterwards.
        /// </summary>
        private readonly List<IMediaLibraryVideoItem> _importedVideos = new List<IMediaLibraryVideoItem>();
    }
}
