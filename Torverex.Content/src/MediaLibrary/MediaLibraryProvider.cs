/*
 * Gives read access to the media library held by MediaManager and creates video import jobs for
 * files in user storage. GetImportVideoJob fills in defaults, resolves the file against the
 * storage path of the given location and checks that it exists before returning a job that has not
 * been started. Remove runs through the synchronization target.
 */
using System;
using System.IO;
using System.Linq;
using Torverex.Content.MediaLibrary.Importer;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using log4net;

namespace Torverex.Content.MediaLibrary
{
  // ReSharper disable once ClassCanBeSealed.Global
  internal class MediaLibraryProvider : IMediaLibraryProvider
  {
    private readonly MediaImporterFactory _mediaImporterFactory;
    private readonly MediaManager _mediaManager;
    private readonly ILog _logger;
    private readonly IUserStorage _storage;
    private readonly IUserJobs _userJobs;

    /// <summary>
    /// Only Remove uses this.
    /// </summary>
    private readonly ISynchronizationTarget _synchronizationTarget;

    public MediaLibraryProvider(MediaImporterFactory mediaImporterFactory, MediaManager mediaManager, ILog logger, ISynchronizationTarget synchronizationTarget, IUserStorage storage, IUserJobs userJobs)
    {
      _mediaImporterFactory = mediaImporterFactory ?? throw new ArgumentNullException(nameof(mediaImporterFactory));
      _mediaManager = mediaManager ?? throw new ArgumentNullException($"The {nameof(MediaManager)} must not be null.");
      _logger = logger ?? throw new ArgumentNullException(nameof(logger));
      _storage = storage ?? throw new ArgumentNullException($"The {nameof(IUserStorage)} must not be null.");
      _userJobs = userJobs ?? throw new ArgumentNullException($"The {nameof(IUserJobs)} must not be null.");
      _synchronizationTarget = synchronizationTarget;
    }

    /// <summary>
    /// Builds a new array on each read, so callers get a snapshot.
    /// </summary>
    public IMediaLibraryItemInternal[] Items => _mediaManager.GetMediaItems().Cast<IMediaLibraryItemInternal>().ToArray();

    public System.Collections.Generic.IEnumerable<IMediaLibraryItemInternal> ItemTree => _mediaManager.Library.Elements;

    public bool Contains(Guid id) => _mediaManager.FindById(id) != null;

    public IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, UserJobCreatorInternal creator)
    {
      // Passes null parameters, which the full overload replaces with a new VideoEncodeParams.
      return GetImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryFolder, null, creator);
    }

    public IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, IEncodingParameters encodingParameters, UserJobCreatorInternal creator)
    {
      if (string.IsNullOrEmpty(sourceFilename))
      {
        throw new ArgumentException("File name is null or empty.", nameof(sourceFilename));
      }
      // The default name keeps the extension, e.g. clip.mp4 stays clip.mp4, so the job's own
      // fallback that strips the extension is never reached through this path.
      name = string.IsNullOrEmpty(name) ? sourceFilename : name;
      mediaLibraryFolder = mediaLibraryFolder ?? string.Empty;
      if (encodingParameters == null)
      {
        encodingParameters = new VideoEncodeParams();
      }

      // The file is looked up relative to the storage folder of sourceLocation; a missing file
      // throws ArgumentException before any job id is drawn.
      var inputFile = Path.Combine(_storage.GetPath(sourceLocation), sourceFilename);
      if (!File.Exists(inputFile))
      {
        throw new ArgumentException($"The file '{sourceFilename}' does not exist in '{inputFile}'");
      }

      // The job is returned unstarted; the caller has to call Start to register it.
      return new ImportVideoJob(_mediaImporterFactory, _mediaManager, _logger, name, inputFile, mediaLibraryFolder, encodingParameters, creator, _userJobs);
    }

    public void Remove(Guid id)
    {
      _synchronizationTarget.ExecuteSynchronized(() =>
      {
        // The manager itself is passed as Remove's first argument.
        var uiDummy = _mediaManager;
        _mediaManager.Remove(uiDummy, id);
      });
    }
  }
}
