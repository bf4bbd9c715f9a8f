/*
 * Exposes the media library held by a MediaManager through IMediaLibraryProvider: it lists items,
 * checks membership, creates video import jobs and removes items. Import requests are validated
 * and filled with defaults, and the source path is resolved through user storage and checked on
 * disk. Only after those checks is an ImportVideoJob built with the injected importer factory,
 * manager, log and job service. Removal runs through the synchronization target, so the manager is
 * changed inside its ExecuteSynchronized call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torverex.Content.MediaLibrary;
using Torverex.Content.MediaLibrary.Importer;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using log4net;

namespace Torverex.Content.ActionPad.Services
{
    internal sealed class MediaLibraryProvider : IMediaLibraryProvider
    {
        private readonly MediaImporterFactory _importerFactory;
        private readonly MediaManager _mediaManager;
        private readonly ILog _log;

        private readonly IUserStorage _userStorage;
        private readonly IUserJobs _userJobs;

        private readonly ISynchronizationTarget _synchronizationTarget;
        
        /// <summary>
        /// Every dependency except the synchronization target is checked for null here.
        /// </summary>
        public MediaLibraryProvider(MediaImporterFactory importerFactory, MediaManager mediaManager, ILog log, ISynchronizationTarget synchronizationTarget,
            IUserStorage userStorage, IUserJobs userJobs)
        {
            _importerFactory = importerFactory ?? throw new ArgumentNullException("importerFactory");
            _mediaManager = mediaManager ?? throw new ArgumentNullException("mediaManager");
            _log = log ?? throw new ArgumentNullException("log");
            _synchronizationTarget = synchronizationTarget;

            _userStorage = userStorage ?? throw new ArgumentNullException("userStorage");
            _userJobs = userJobs ?? throw new ArgumentNullException("userJobs");
        }

        /// <summary>
        /// Copies the flat item list into a new array on each read. The typed range variable in the
        /// query casts each element, which throws if an element is not an
        /// IMediaLibraryItemInternal.
        /// </summary>
        public IMediaLibraryItemInternal[] Items => (from IMediaLibraryItemInternal item in _mediaManager.GetMediaItems() select item).ToArray();

        /// <summary>
        /// Returns the library's element collection as it is, without copying it here.
        /// </summary>
        public IEnumerable<IMediaLibraryItemInternal> ItemTree => _mediaManager.Library.Elements;

        public bool Contains(Guid id)
        {
            return _mediaManager.FindById(id) != null;
        }

        public IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, UserJobCreatorInternal creator)
        {
            // Passes null encoding parameters, which the full overload replaces with a new
            // VideoEncodeParams.
            return GetImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryFolder, null, creator);
        }

        public IImportVideoJob GetImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryFolder, IEncodingParameters encodingParameters, UserJobCreatorInternal creator)
        {
            if (string.IsNullOrEmpty(sourceFilename))
                throw new ArgumentException("sourceFilename was null or empty", "sourceFilename");

            // An empty name falls back to the file name: a null name with sourceFilename clip.mp4
            // gives a job named clip.mp4. A null folder becomes an empty string.
            name = string.IsNullOrEmpty(name) ? sourceFilename : name;
            mediaLibraryFolder = mediaLibraryFolder ?? string.Empty;

            if (encodingParameters == null)
                encodingParameters = new VideoEncodeParams();

            // The file name is joined to the storage path for the location, and a missing file
            // fails here before any job is created.
            var sourcePath = Path.Combine(_userStorage.GetPath(sourceLocation), sourceFilename);
            if (!File.Exists(sourcePath))
                throw new ArgumentException("The source file \"" + sourceFilename + "\" could not be found on the path " + sourcePath + ".");

            return new ImportVideoJob(_importerFactory, _mediaManager, _log, name, sourcePath, mediaLibraryFolder, encodingParameters, creator, _userJobs);
        }

        public void Remove(Guid id)
        {
            _synchronizationTarget.ExecuteSynchronized(() => {
                _mediaManager.Remove(_mediaManager, id);
            });
        }
    }
}
