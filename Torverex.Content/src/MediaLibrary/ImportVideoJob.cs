/*
 * Runs one video import as a user job that the job list can track and cancel. The constructor
 * checks its arguments, draws a job id from the job list and builds, but does not run, the import
 * action. Start only registers the job, and Execute runs the action on the calling thread until
 * the importer reports completion. The completion handler writes Status and JobResult on error or
 * cancellation, or gathers the imported video items, which InvokeJobCompleted later passes to the
 * completed callback one at a time. Each On method stores a single callback, replacing any earlier
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Torverex.Base.UserAccess;
using Torverex.Content.MediaLibrary.Importer;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using log4net;

namespace Torverex.Content.MediaLibrary
{
  internal class ImportVideoJob : IUserJob, IKeyedItem, IDisposable, IImportVideoJob
  {
    private readonly MediaImporterFactory _mediaImporterFactory;
    private readonly ILog _logger;
    private readonly IUserJobs _userJobs;

    /// <summary>
    /// Built once in the constructor and run by Execute; it captures the manager, name, paths and
    /// encoding parameters, so all inputs are fixed when the job is created.
    /// </summary>
    private readonly Action<CancellationToken> _job;
    /// <summary>
    /// Null until Execute runs; Cancel and Dispose use it to reach the running import.
    /// </summary>
    private CancellationTokenSource _ctSource;

    private System.Action<IImportVideoJob, double> _progressChangedAction;
    private System.Action<IImportVideoJob, IMediaLibraryVideoItem> _completedAction;
    private System.Action<IImportVideoJob> _canceledAction;
    private System.Action<IImportVideoJob, string> _failedAction;
    /// <summary>
    /// Filled by the completion handler, cleared at the start of each run and read by
    /// InvokeJobCompleted.
    /// </summary>
    private readonly List<IMediaLibraryVideoItem> _importedMediaLibraryItems = new List<IMediaLibraryVideoItem>();

    public UserJobTypeInternal Type => UserJobTypeInternal.FileTransfer;

    /// <summary>
    /// Holds the latest progress as a fraction from 0 to 1, e.g. a reported 45 percent becomes
    /// 0.45.
    /// </summary>
    public double Progress { get; set; }

    public void Start()
    {
      _userJobs.AddJob(this);
    }

    public UserJobStatusInternal Status { get; set; }

    public IJobResult JobResult { get; set; }
    public UserJobCreatorInternal Creator { get; }
    public int Key { get; }

    /// <summary>
    /// Reads the message the completion handler writes on failure or cancellation.
    /// </summary>
    public string StatusMessage => JobResult.Message;

    UserJobStatus IImportVideoJob.Status => Status.ToUserJobStatus();

    public int JobId => Key;

    /// <summary>
    /// All argument checks run before GetNextId, so a rejected call draws no id. A missing name
    /// falls back to the file name without extension, e.g. a source of clip.mp4 gives clip, and a
    /// missing folder becomes empty.
    /// </summary>
    public ImportVideoJob(MediaImporterFactory mediaImporterFactory, MediaManager mediaManager, ILog logger, string name, string sourcePathToMediaFile, string mediaLibraryFolder, IEncodingParameters encodingParameters, UserJobCreatorInternal creator, IUserJobs userJobs)
    {
      if (mediaManager == null)
      {
        throw new ArgumentNullException(nameof(mediaManager));
      }
      if (string.IsNullOrEmpty(sourcePathToMediaFile))
      {
        throw new ArgumentException("The absolute media file source path cannot be null or empty.", nameof(sourcePathToMediaFile));
      }
      if (encodingParameters == null)
      {
        throw new ArgumentNullException(nameof(encodingParameters));
      }
      if (userJobs == null)
      {
        throw new ArgumentNullException(nameof(userJobs));
      }

      _mediaImporterFactory = mediaImporterFactory ?? throw new ArgumentNullException(nameof(mediaImporterFactory));
      name = string.IsNullOrEmpty(name) ? Path.GetFileNameWithoutExtension(sourcePathToMediaFile) : name;
      mediaLibraryFolder = string.IsNullOrEmpty(mediaLibraryFolder) ? string.Empty : mediaLibraryFolder;

      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      Key = userJobs.GetNextId();
      Creator = creator;
      JobResult = new JobResult();
      _userJobs = userJobs;
      // Only builds the import delegate; nothing is created or encoded until Execute.
      _job = ImportVideo(mediaManager, name, sourcePathToMediaFile, mediaLibraryFolder, encodingParameters);
    }

    public void Cancel()
    {
      // _ctSource is set only by Execute, so a job that has not run yet is cancelled through the
      // job list instead.
      if (_ctSource == null)
      {
        _userJobs.CancelJob(Key);
        return;
      }
      _ctSource.Cancel();
    }

    public void Execute(CancellationTokenSource cts)
    {
      _ctSource = cts;
      // Blocks until the import completes or its cancellation finishes; an
      // OperationCanceledException thrown by the action reaches the caller.
      _job.Invoke(_ctSource.Token);
    }

    public void Dispose()
    {
      // Cancels and disposes the source handed to Execute, so the caller must not use it
      // afterwards; before Execute both calls are skipped.
      _ctSource?.Cancel();
      _ctSource?.Dispose();
    }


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


    public void InvokeJobCompleted()
    {
      // Calls the completed callback once per collected video item; with no items or no callback
      // nothing happens.
      foreach (IMediaLibraryVideoItem mediaItem in _importedMediaLibraryItems)
      {
        _completedAction?.Invoke(this, mediaItem);
      }
    }

    public void InvokeJobCanceled()
    {
      // Only forwards to the callback; Status is set by the completion handler, not here.
      _canceledAction?.Invoke(this);
    }

    public void InvokeJobFailed(string jobFailedMessage)
    {
      _failedAction?.Invoke(this, jobFailedMessage);
    }

    private Action<CancellationToken> ImportVideo(MediaManager mediaManager, string name, string sourcePathToMediaFile, string mediaLibraryFolder, IEncodingParameters encodingParameters)
    {

      Action<CancellationToken> create = ct =>
      {
        ManualResetEventSlim completedEvent = new ManualResetEventSlim(false);

        try
        {
          // Resolves the library folder to an id that becomes the parent of the imported item.
          Guid parentId = mediaManager.CreatePath(mediaLibraryFolder, MediaFileType.Video);
          IMediaImporter videoImporter = _mediaImporterFactory.CreateMediaImporter(name, parentId, sourcePathToMediaFile, encodingParameters);

          videoImporter.ProgressChanged += HandleOnProgressChangedEvent;
          videoImporter.ImportCompleted += HandleOnImportCompletedEvent;

          // When the job's token fires, the importer is told to stop and this fallback token
          // cancels 500 ms later, so the wait below ends even if the importer never raises its
          // completion event.
          CancellationTokenSource ctFallbackSource = new CancellationTokenSource();
          CancellationToken cancellationToken = ctFallbackSource.Token;

          CancellationTokenRegistration cancellationTokenRegistration = ct.Register(() =>
          {
            videoImporter.StopImport();
            ctFallbackSource.CancelAfter(500);
          });

          try
          {
            if (_progressChangedAction != null) _progressChangedAction(this, 0);
            // Cleared so that items from an earlier run are not reported again.
            _importedMediaLibraryItems.Clear();
            videoImporter.StartImport();
            mediaManager.FireLibraryChanged(null);
            // Returns when the completion handler sets the event; if the fallback token fires
            // first, Wait throws OperationCanceledException instead.
            completedEvent.Wait(cancellationToken);
            // After a normal completion these still throw if cancellation was requested in the
            // meantime, so a cancelled job does not end as a plain return.
            cancellationToken.ThrowIfCancellationRequested();
            ct.ThrowIfCancellationRequested();
          }
          finally
          {
            // Handlers are removed before StopImport and Dispose, so events raised while the
            // importer shuts down no longer reach this job; StopImport runs on success as well.
            videoImporter.ProgressChanged -= HandleOnProgressChangedEvent;
            videoImporter.ImportCompleted -= HandleOnImportCompletedEvent;
            videoImporter.StopImport();
            videoImporter.Dispose();
            cancellationTokenRegistration.Dispose();
          }
        }
        finally
        {
          completedEvent?.Dispose();
        }

        // Local functions
        void HandleOnImportCompletedEvent(object sender, System.ComponentModel.AsyncCompletedEventArgs args)
        {
          // An error takes precedence over the cancelled flag. The inner exception's message is
          // appended with no separator, e.g. Encode failed. and Disk full. give Encode failed.Disk
          // full.
          if (args.Cancelled || args.Error != null)
          {
            if (args.Error != null)
            {
              Status = UserJobStatusInternal.Failed;
              JobResult.Message = args.Error.Message;
              if (args.Error.InnerException != null)
              {
                JobResult.Message += args.Error.InnerException.Message;
              }
            }
            else if (args.Cancelled)
            {
              Status = UserJobStatusInternal.Cancelled;
              JobResult.Message = "The file download was cancelled.";
            }
          }
          else
          {
            // Only the callback receives 1.0; the Progress property keeps the last value set by
            // the progress handler.
            _progressChangedAction?.Invoke(this, 1.0);

            mediaManager.FireLibraryChanged(null);
            // The user state has two accepted shapes: a dictionary whose MediaID string is parsed
            // as a Guid and looked up, or a collection of library items. In both cases only items
            // of the Video category are kept.
            var userState = args.UserState as Dictionary<string, object>;
            if (userState != null)
            {
              if (userState.TryGetValue("MediaID", out object mediaId))
              {
                if (mediaId is string mediaIdStr && !string.IsNullOrEmpty(mediaIdStr))
                {
                  var id = Guid.Parse(mediaIdStr);
                  var mediaItem = mediaManager.FindById(id);
                  if (mediaItem.Category == MediaFileType.Video)
                  {
                    _importedMediaLibraryItems.Add(mediaItem as IMediaLibraryVideoItem);
                  }
                }
              }
            }
            else
            {
              if (args.UserState is ICollection<IMediaLibraryItemInternal> mediaItems)
              {
                foreach (IMediaLibraryItemInternal mediaItem in mediaItems)
                {
                  if (mediaItem.Category == MediaFileType.Video)
                  {
                    _importedMediaLibraryItems.Add(mediaItem as IMediaLibraryVideoItem);
                  }
                }
              }
            }
          }
          // Set on every outcome, which releases the Wait above.
          completedEvent.Set();
        }

        void HandleOnProgressChangedEvent(object sender, System.ComponentModel.ProgressChangedEventArgs args)
        {
          // ProgressPercentage runs from 0 to 100 and is stored and reported as a fraction.
          Progress = args.ProgressPercentage / 100.0;
          _progressChangedAction?.Invoke(this, args.ProgressPercentage / 100.0);
        }
      };

      return create;
    }
  }
}
