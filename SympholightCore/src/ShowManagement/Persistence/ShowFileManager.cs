using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Ionic.Zip;
using log4net;
using Torverex.Base.Utils;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.ShowManagement;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.ShowManagement.Persistence.FixtureLibrary;
using Torverex.Scripting.Compatibility;
using SympholightCore.AppConfiguration;
using SympholightCore.ShowManagement.Persistence.FixtureLibrary;
using SympholightCore.Workflow;
using SympholightCore.Workflow.Engine;
using IPathHelper = Torverex.Contracts.Internal.IPathHelper;

namespace SympholightCore.ShowManagement.Persistence
{
    /// <summary>
    /// Creates, loads and saves shows (XML root "SympholightShow"). Each part of a show is an
    /// editable model with a writer that turns it into a persistent model and a reader that fills
    /// it from one; persistent models of an older version are brought up to the reader's version
    /// by the registered model updaters, one step at a time. Model observers are told before and
    /// after every change of the whole show. A show with media (.hfp) is a zip archive holding the
    /// show and the media package of the <see cref="PackageManager"/>; a show without (.lprj) is
    /// the XML alone. The show last loaded from a file is kept in <see cref="AutoSaveDirectory"/>,
    /// from where the next start restores it. A show with media also carries the custom fixture
    /// library (<see cref="FixtureLibraryManager"/>).
    /// </summary>
    public sealed class ShowFileManager : IShowFileManager
    {
        #region Constants
        /// <summary>
        /// Version of the show file layout written by this class.
        /// </summary>
        public const int CurrentShowFileVersion = 1;

        /// <summary>
        /// Name of the show inside a show archive with media.
        /// </summary>
        public const string ShowEntryName = "show.lprj";
        #endregion

        #region Fields
        internal static readonly ILog Log = LogManager.GetLogger("Log", "ShowFileManager");
        internal static readonly ILog NotifyLog = LogManager.GetLogger("Notify", "ShowFileManager");

        private readonly ModelLifetimeManager _modelLifetimeManager;
        private readonly IPathHelper _pathHelper;
        private readonly DesignTimeContent _designTimeContent;
        private readonly PackageManager _packageManager;
        private readonly MediaManager _mediaManager;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly IPlatformFeatures _platformFeatures;
        private readonly WorkflowScheduler _workflowScheduler;
        private readonly RuntimeWorkflowModel _runtimeWorkflowModel;
        private readonly IFixtureDeviceTypeRegistration _fixtureDeviceTypeRegistration;

        private readonly List<IEditableModel> _models = new List<IEditableModel>();
        private readonly List<IModelObserver> _modelObservers = new List<IModelObserver>();
        private readonly List<IPersistentModelReader> _modelReaders = new List<IPersistentModelReader>();
        private readonly List<IPersistentModelWriter> _modelWriters = new List<IPersistentModelWriter>();
        private readonly List<IPersistentModelUpdater> _modelUpdaters = new List<IPersistentModelUpdater>();
        private readonly List<IShowFileUpdater> _showUpdaters = new List<IShowFileUpdater>();
        private uint _showSessionId;
        #endregion

        #region Constructor
        public ShowFileManager(
            ModelLifetimeManager modelLifetimeManager,
            IPathHelper pathHelper,
            DesignTimeContent designTimeContent,
            PackageManager packageManager,
            MediaManager mediaManager,
            IDateTimeProvider dateTimeProvider,
            IPlatformFeatures platformFeatures,
            WorkflowScheduler workflowScheduler,
            RuntimeWorkflowModel runtimeWorkflowModel,
            IFixtureDeviceTypeRegistration fixtureDeviceTypeRegistration)
        {
            _modelLifetimeManager = modelLifetimeManager ?? throw new ArgumentNullException(nameof(modelLifetimeManager));
            _pathHelper = pathHelper ?? throw new ArgumentNullException(nameof(pathHelper));
            _designTimeContent = designTimeContent ?? throw new ArgumentNullException(nameof(designTimeContent));
            _packageManager = packageManager ?? throw new ArgumentNullException(nameof(packageManager));
            _mediaManager = mediaManager ?? throw new ArgumentNullException(nameof(mediaManager));
            _dateTimeProvider = dateTimeProvider ?? throw new ArgumentNullException(nameof(dateTimeProvider));
            _platformFeatures = platformFeatures;
            _workflowScheduler = workflowScheduler;
            _runtimeWorkflowModel = runtimeWorkflowModel;
            _fixtureDeviceTypeRegistration = fixtureDeviceTypeRegistration;
            ShowId = Guid.NewGuid();

            // The fixture library travels with shows that carry media.
            LibraryManager = new FixtureLibraryManager(pathHelper, modelLifetimeManager.SystemModel, fixtureDeviceTypeRegistration);
            LibraryManager.LibraryImported += (sender, e) => FixtureLibraryImported?.Invoke(this, e);
        }
        #endregion

        #region Events
        public event EventHandler FixtureLibraryImported;
        public event EventHandler PrepareLoad;
        public event EventHandler FinishLoad;
        public event EventHandler MediaImported;
        public event EventHandler PatchImported;
        public event CancelEventHandler ShowCreating;
        public event EventHandler ShowLoaded;
        public event CancelEventHandler ShowOpening;
        public event EventHandler ShowSaved;
        #endregion

        #region Properties
        /// <summary>
        /// The folder of the current show, restored at the next start.
        /// </summary>
        public string AutoSaveDirectory => _pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, "CurrentShow");

        /// <summary>
        /// True while the loaded show was brought up from an older version and not saved since.
        /// </summary>
        public bool IsMigratedShow { get; private set; }

        public IFixtureLibraryManager LibraryManager { get; }

        public Guid ShowId { get; private set; }

        /// <summary>
        /// Path of the show file, or null for a new show.
        /// </summary>
        public string ShowName { get; private set; }

        public Guid ShowSavedId { get; private set; }

        public DateTime ShowSaveTimestamp { get; private set; }

        /// <summary>
        /// <see cref="ShowSaveTimestamp"/> of a show that was never saved or whose stored time does not parse.
        /// </summary>
        public static readonly DateTime InvalidSaveDate = DateTime.MinValue;
        #endregion

        #region Registration
        public void RegisterModel(IEditableModel model)
        {
            if (model != null && !_models.Contains(model))
            {
                _models.Add(model);
            }
        }

        public void RegisterModelObserver(IModelObserver modelObserver)
        {
            if (modelObserver != null && !_modelObservers.Contains(modelObserver))
            {
                _modelObservers.Add(modelObserver);
            }
        }

        public void UnregisterModelObserver(IModelObserver modelObserver)
        {
            _modelObservers.Remove(modelObserver);
        }

        public void RegisterModelReader(IPersistentModelReader modelReader)
        {
            if (modelReader != null)
            {
                _modelReaders.Add(modelReader);
            }
        }

        public void RegisterModelUpdater(IPersistentModelUpdater modelUpdater)
        {
            if (modelUpdater != null)
            {
                _modelUpdaters.Add(modelUpdater);
            }
        }

        public void RegisterModelWriter(IPersistentModelWriter modelWriter)
        {
            if (modelWriter != null)
            {
                _modelWriters.Add(modelWriter);
            }
        }

        public void RegisterShowUpdater(IShowFileUpdater showUpdater)
        {
            if (showUpdater != null)
            {
                _showUpdaters.Add(showUpdater);
            }
        }
        #endregion

        #region Create, load and save
        /// <summary>
        /// Replaces the show by an empty one; with <paramref name="deleteAutoLoadShow"/> the show
        /// kept for the next start is deleted too.
        /// </summary>
        public void CreateNewShow(bool deleteAutoLoadShow = true)
        {
            var cancelArgs = new CancelEventArgs();
            ShowCreating?.Invoke(this, cancelArgs);
            if (cancelArgs.Cancel)
            {
                return;
            }

            PrepareModelChange();
            ResetModels();

            ShowId = Guid.NewGuid();
            ShowSavedId = Guid.Empty;
            ShowSaveTimestamp = DateTime.MinValue;
            ShowName = null;
            IsMigratedShow = false;
            _showSessionId++;

            if (deleteAutoLoadShow)
            {
                DeleteAutoLoadShow();
            }

            CompleteModelChange();
            SetModelsClean();
            Log.Info("New show created.");
            ShowLoaded?.Invoke(this, EventArgs.Empty);
        }

        public LoadShowResult LoadFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Log.Warn($"Show file '{filePath}' not found.");
                return LoadShowResult.NotFound;
            }

            bool isShowWithMedia = IsZipFile(filePath);
            LoadShowResult result;
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                result = LoadFromStream(stream, isShowWithMedia, false, filePath);
            }

            if (result == LoadShowResult.Success)
            {
                KeepAsAutoLoadShow(filePath);
            }
            return result;
        }

        public LoadShowResult LoadFromStream(Stream stream, bool isShowWithMedia, bool isPatchOnly, string filePath)
        {
            var cancelArgs = new CancelEventArgs();
            ShowOpening?.Invoke(this, cancelArgs);
            if (cancelArgs.Cancel)
            {
                return LoadShowResult.UserCancel;
            }

            PersistentShowFile showFile;
            try
            {
                if (isShowWithMedia)
                {
                    LoadShowResult mediaResult = ReadShowWithMedia(stream, out showFile);
                    if (mediaResult != LoadShowResult.Success)
                    {
                        return mediaResult;
                    }
                }
                else
                {
                    showFile = PersistentShowFile.FromXml(stream);
                }
            }
            catch (Exception ex)
            {
                Log.Error("The show could not be read: " + ex.Message, ex);
                return LoadShowResult.InvalidContent;
            }

            LoadShowResult updateResult = UpdateShowFile(ref showFile);
            if (updateResult != LoadShowResult.Success)
            {
                return updateResult;
            }

            if (isPatchOnly)
            {
                return ImportPatch(showFile);
            }

            return LoadShowFile(showFile, filePath);
        }

        public bool ReloadShow()
        {
            return !string.IsNullOrEmpty(ShowName) && LoadFromFile(ShowName) == LoadShowResult.Success;
        }

        /// <summary>
        /// Writes the show to the stream: the XML alone, or with <paramref name="includeMedia"/> a
        /// zip archive of the XML and the media it uses. <paramref name="modelsToInclude"/> limits
        /// the models written; persistent models in <paramref name="additionalObjects"/> are
        /// written as well.
        /// </summary>
        public bool SaveToStream(Stream stream, bool includeMedia, bool resetShowMigration, IList<object> additionalObjects = null, IList<IEditableModel> modelsToInclude = null, string showFileName = null)
        {
            var preparedObservers = new List<IModelObserver>();
            try
            {
                foreach (IModelObserver observer in _modelObservers.ToList())
                {
                    preparedObservers.Add(observer);
                    if (!observer.PrepareSaveToStream())
                    {
                        Log.Warn("The show cannot be saved at the moment.");
                        return false;
                    }
                }

                DateTime now = _dateTimeProvider.Now;
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                var showFile = new PersistentShowFile
                               {
                                   Version = CurrentShowFileVersion,
                                   ShowId = ShowId,
                                   SaveId = Guid.NewGuid(),
                                   Timestamp = now.ToString("o", CultureInfo.InvariantCulture),
                                   Versions = new List<PersistentShowFileVersion>
                                              {
                                                  new PersistentShowFileVersion
                                                  {
                                                      Value = $"{version.Major}.{version.Minor}",
                                                      Build = version.Build,
                                                      Timestamp = now.ToString("o", CultureInfo.InvariantCulture)
                                                  }
                                              },
                                   Models = new List<PersistentModel>()
                               };

                foreach (IPersistentModelWriter writer in _modelWriters)
                {
                    if (modelsToInclude != null && !modelsToInclude.Any(m => writer.GetEditableModelType().IsInstanceOfType(m)))
                    {
                        continue;
                    }
                    var persistentModel = writer.SaveToPersistentModel() as PersistentModel;
                    if (persistentModel != null)
                    {
                        showFile.Models.Add(persistentModel);
                    }
                }
                if (additionalObjects != null)
                {
                    showFile.Models.AddRange(additionalObjects.OfType<PersistentModel>());
                }

                if (includeMedia)
                {
                    SaveShowWithMedia(stream, showFile);
                }
                else
                {
                    showFile.SaveToXml(stream);
                }

                ShowSavedId = showFile.SaveId;
                ShowSaveTimestamp = now;
                if (resetShowMigration)
                {
                    IsMigratedShow = false;
                }
                if (!string.IsNullOrEmpty(showFileName))
                {
                    ShowName = showFileName;
                }
                ShowSaved?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("The show could not be saved: " + ex.Message, ex);
                return false;
            }
            finally
            {
                foreach (IModelObserver observer in preparedObservers)
                {
                    observer.NotifySaveToStreamCompleted();
                }
            }
        }
        #endregion

        #region Import
        public void PrepareForImport()
        {
            PrepareLoad?.Invoke(this, EventArgs.Empty);
            PrepareModelChange();
        }

        public void FinishImport()
        {
            CompleteModelChange();
            FinishLoad?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Updates the models of the show from the models of the given show (a patch), without
        /// resetting the rest of the show.
        /// </summary>
        public LoadShowResult ImportPatch(IPersistentShowFile persistentShowFileContent)
        {
            var showFile = persistentShowFileContent as PersistentShowFile;
            if (showFile?.Models == null)
            {
                return LoadShowResult.InvalidPatchContent;
            }

            PrepareForImport();
            try
            {
                foreach (PersistentModel model in showFile.Models)
                {
                    IPersistentModel updated = model;
                    IPersistentModelReader reader = UpdateToReaderVersion(ref updated, showFile.Models.Cast<IPersistentModel>().ToList());
                    if (reader == null || !reader.UpdateFromPersistentModel(updated))
                    {
                        Log.Warn($"The patch model '{model.ModelDescription}' could not be imported.");
                        return LoadShowResult.InvalidPatchContent;
                    }
                }
            }
            finally
            {
                FinishImport();
            }

            PatchImported?.Invoke(this, EventArgs.Empty);
            return LoadShowResult.Success;
        }

        /// <summary>
        /// Brings a persistent model (for example of a template) up to the given version and type
        /// with the registered model updaters.
        /// </summary>
        public bool UpdatePersistentTemplateModelVersion(int expectedPersistentModelVersion, Type expectedPersistentModelType, ref IPersistentModel persistentModel)
        {
            var allModels = new List<IPersistentModel> { persistentModel };
            while (persistentModel != null && (persistentModel.Version != expectedPersistentModelVersion || persistentModel.GetType() != expectedPersistentModelType))
            {
                IPersistentModelUpdater updater = FindUpdater(persistentModel);
                if (updater == null)
                {
                    return false;
                }
                persistentModel = updater.UpdateModel(persistentModel, allModels);
                allModels[0] = persistentModel;
            }
            return persistentModel != null;
        }
        #endregion

        #region Other members
        public uint GetShowSessionId()
        {
            return _showSessionId;
        }

        /// <summary>
        /// The image items of the media library, which a show with media carries.
        /// </summary>
        public IList<IMediaLibraryImageItemInternal> GetUsedMediaItems()
        {
            return _mediaManager.GetMediaItems();
        }
        #endregion

        #region Private methods
        private LoadShowResult LoadShowFile(PersistentShowFile showFile, string filePath)
        {
            PrepareLoad?.Invoke(this, EventArgs.Empty);
            PrepareModelChange();
            // One bracket around the reset and the system model's load: the topology observers (DALI
            // lines, channel specs) rebuild on a LoadShowTopology load, when it ends, before the models
            // read after it (the workflow's runtime blocks look their DALI lines up when built).
            _modelLifetimeManager.SystemModel.BeginUpdate(Torverex.Devices.Contracts.Internal.Configuration.Enums.UpdateCallerType.LoadShowTopology);
            bool isTopologyLoading = true;
            LoadShowResult result = LoadShowResult.Success;
            bool isMigrated = false;
            try
            {
                ResetModels();
                List<IPersistentModel> allModels = (showFile.Models ?? new List<PersistentModel>()).Cast<IPersistentModel>().ToList();
                for (int i = 0; i < allModels.Count; i++)
                {
                    IPersistentModel model = allModels[i];
                    int loadedVersion = model.Version;
                    Type loadedType = model.GetType();
                    IPersistentModelReader reader = UpdateToReaderVersion(ref model, allModels);
                    if (reader == null)
                    {
                        if (_modelReaders.Any(r => r.GetPersistentModelType() == loadedType))
                        {
                            Log.Error($"The model '{model.ModelDescription}' of version {loadedVersion} cannot be updated.");
                            result = LoadShowResult.ModelVersionMismatch;
                            break;
                        }
                        Log.Warn($"The show model '{model.ModelDescription}' is not known and is left out.");
                        continue;
                    }
                    isMigrated |= model.Version != loadedVersion || model.GetType() != loadedType;
                    allModels[i] = model;
                    if (!reader.LoadFromPersistentModel(model))
                    {
                        Log.Error($"The show model '{model.ModelDescription}' could not be loaded.");
                        result = LoadShowResult.InvalidContent;
                        break;
                    }
                    if (isTopologyLoading && model is SystemModel.PersistentSystemModel)
                    {
                        isTopologyLoading = false;
                        _modelLifetimeManager.SystemModel.EndUpdate(Torverex.Devices.Contracts.Internal.Configuration.Enums.UpdateCallerType.LoadShowTopology);
                    }
                }
            }
            finally
            {
                if (result == LoadShowResult.Success)
                {
                    ShowId = showFile.ShowId;
                    ShowSavedId = showFile.SaveId;
                    DateTime timestamp;
                    ShowSaveTimestamp = DateTime.TryParse(showFile.Timestamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out timestamp) ? timestamp : DateTime.MinValue;
                    ShowName = filePath;
                    IsMigratedShow = isMigrated;
                }
                else
                {
                    ResetModels();
                    ShowId = Guid.NewGuid();
                    ShowName = null;
                    IsMigratedShow = false;
                }
                if (isTopologyLoading)
                {
                    _modelLifetimeManager.SystemModel.EndUpdate(Torverex.Devices.Contracts.Internal.Configuration.Enums.UpdateCallerType.LoadShowTopology);
                }
                _showSessionId++;
                CompleteModelChange();
                SetModelsClean();
                FinishLoad?.Invoke(this, EventArgs.Empty);
            }

            if (result == LoadShowResult.Success)
            {
                Log.Info(isMigrated ? $"Show '{filePath}' loaded and updated from an older version." : $"Show '{filePath}' loaded.");
                ShowLoaded?.Invoke(this, EventArgs.Empty);
            }
            return result;
        }

        /// <summary>
        /// Brings the file up to <see cref="CurrentShowFileVersion"/> with the show updaters.
        /// </summary>
        private LoadShowResult UpdateShowFile(ref PersistentShowFile showFile)
        {
            if (showFile.Version > CurrentShowFileVersion)
            {
                Log.Error($"The show was saved by a newer version (file version {showFile.Version}).");
                return LoadShowResult.ShowVersionNewer;
            }
            while (showFile.Version < CurrentShowFileVersion)
            {
                int version = showFile.Version;
                IShowFileUpdater updater = _showUpdaters.FirstOrDefault(u => u.GetSupportedPreviousVersions().Contains(version));
                var updated = updater?.UpdateShowFile(showFile) as PersistentShowFile;
                if (updated == null || updated.Version <= version)
                {
                    Log.Error($"The show file version {version} cannot be updated.");
                    return LoadShowResult.ShowVersionMismatch;
                }
                showFile = updated;
            }
            return LoadShowResult.Success;
        }

        /// <summary>
        /// Updates the model step by step until a reader takes its type and version; null when
        /// no reader and no updater fit.
        /// </summary>
        private IPersistentModelReader UpdateToReaderVersion(ref IPersistentModel model, IList<IPersistentModel> allModels)
        {
            while (model != null)
            {
                Type modelType = model.GetType();
                int modelVersion = model.Version;
                IPersistentModelReader reader = _modelReaders.FirstOrDefault(r => r.GetPersistentModelType() == modelType && r.GetPersistentModelVersion() == modelVersion);
                if (reader != null)
                {
                    return reader;
                }
                IPersistentModelUpdater updater = FindUpdater(model);
                if (updater == null)
                {
                    return null;
                }
                model = updater.UpdateModel(model, allModels);
            }
            return null;
        }

        private IPersistentModelUpdater FindUpdater(IPersistentModel model)
        {
            Type modelType = model.GetType();
            int modelVersion = model.Version;
            return _modelUpdaters.FirstOrDefault(u => u.GetPersistentModelType() == modelType && u.GetSupportedPreviousVersions().Contains(modelVersion));
        }

        private LoadShowResult ReadShowWithMedia(Stream stream, out PersistentShowFile showFile)
        {
            showFile = null;
            using (ZipFile zipFile = ZipFile.Read(stream))
            {
                ZipEntry showEntry = zipFile.Entries.FirstOrDefault(e => string.Equals(e.FileName, ShowEntryName, StringComparison.OrdinalIgnoreCase))
                                     ?? zipFile.Entries.FirstOrDefault(e => e.FileName.EndsWith(".lprj", StringComparison.OrdinalIgnoreCase));
                if (showEntry == null)
                {
                    return LoadShowResult.InvalidContent;
                }

                bool isIncompatible;
                if (!_packageManager.ImportFromFile(zipFile, out isIncompatible))
                {
                    if (isIncompatible)
                    {
                        return LoadShowResult.IncompatibleContent;
                    }
                    Log.Warn("The show carries no media package or its media could not be imported.");
                }
                else
                {
                    MediaImported?.Invoke(this, EventArgs.Empty);
                }

                // Without a library in the archive the default library is used.
                LibraryManager.ImportFromFile(zipFile);

                using (var showStream = new MemoryStream())
                {
                    showEntry.Extract(showStream);
                    showStream.Position = 0;
                    showFile = PersistentShowFile.FromXml(showStream);
                }
            }
            return LoadShowResult.Success;
        }

        private void SaveShowWithMedia(Stream stream, PersistentShowFile showFile)
        {
            Dictionary<string, Stream> mediaStreams = _packageManager.ExportToFile(GetUsedMediaItems()) ?? new Dictionary<string, Stream>();
            if (LibraryManager.UsesCustomLibrary)
            {
                LibraryManager.ExportToFile(ref mediaStreams);
            }
            try
            {
                using (var showStream = new MemoryStream())
                using (var zipFile = new ZipFile())
                {
                    showFile.SaveToXml(showStream);
                    showStream.Position = 0;
                    zipFile.AddEntry(ShowEntryName, showStream);
                    foreach (KeyValuePair<string, Stream> media in mediaStreams)
                    {
                        zipFile.AddEntry(media.Key, media.Value);
                    }
                    zipFile.Save(stream);
                }
            }
            finally
            {
                foreach (Stream mediaStream in mediaStreams.Values)
                {
                    mediaStream.Dispose();
                }
            }
        }

        private static bool IsZipFile(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A zip archive starts with the local file header signature "PK\x03\x04".
                return stream.ReadByte() == 'P' && stream.ReadByte() == 'K' && stream.ReadByte() == 3 && stream.ReadByte() == 4;
            }
        }

        /// <summary>
        /// Keeps a copy of a loaded show file as the only show in <see cref="AutoSaveDirectory"/>.
        /// </summary>
        private void KeepAsAutoLoadShow(string filePath)
        {
            try
            {
                string directory = AutoSaveDirectory;
                string fullPath = Path.GetFullPath(filePath);
                if (string.Equals(Path.GetDirectoryName(fullPath), Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal))
                {
                    return;
                }
                DeleteAutoLoadShow();
                Directory.CreateDirectory(directory);
                File.Copy(fullPath, Path.Combine(directory, Path.GetFileName(fullPath)), true);
            }
            catch (Exception ex)
            {
                Log.Warn("The show could not be kept for the next start: " + ex.Message);
            }
        }

        private void DeleteAutoLoadShow()
        {
            try
            {
                var directory = new DirectoryInfo(AutoSaveDirectory);
                if (!directory.Exists)
                {
                    return;
                }
                foreach (FileInfo file in directory.GetFiles("*.lprj").Concat(directory.GetFiles("*.hfp")))
                {
                    file.Delete();
                }
            }
            catch (Exception ex)
            {
                Log.Warn("The show kept for the next start could not be deleted: " + ex.Message);
            }
        }

        private void PrepareModelChange()
        {
            foreach (IModelObserver observer in _modelObservers.ToList())
            {
                observer.BeforePrepareModelChange();
            }
            foreach (IModelObserver observer in _modelObservers.ToList())
            {
                observer.PrepareModelChange();
            }
        }

        private void CompleteModelChange()
        {
            foreach (IModelObserver observer in _modelObservers.ToList())
            {
                if (!observer.Resynchronize())
                {
                    Log.Warn($"{observer.GetType().Name} could not resynchronize with the show.");
                }
            }
            foreach (IModelObserver observer in _modelObservers.ToList())
            {
                observer.NotifyResynchronizeCompleted();
            }
        }

        private void ResetModels()
        {
            foreach (IEditableModel model in _models)
            {
                model.Clear();
            }
        }

        private void SetModelsClean()
        {
            foreach (IEditableModel model in _models)
            {
                model.IsDirty = false;
                model.ModifiedDuringLoad = false;
            }
        }
        #endregion
    }
}
