/*
 * Creates, loads, reloads and saves shows, and imports patches. Loading works from a file path or
 * from a stream, and saving writes to a stream. Other components plug in by registering editable
 * models, model readers, writers and updaters, show-file updaters and model observers. They follow
 * progress through the events, and ShowCreating and ShowOpening use CancelEventHandler, so
 * handlers get a settable Cancel flag. Load and patch-import outcomes come back as LoadShowResult,
 * while saving and reloading return bool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.ShowManagement.Persistence.FixtureLibrary;
using Torverex.Scripting.Compatibility;

namespace Torverex.Contracts.Internal.ShowManagement.Persistence
{

    public interface IShowFileManager
    {
        event EventHandler FixtureLibraryImported;
        event EventHandler PrepareLoad;
        event EventHandler FinishLoad;
        event EventHandler MediaImported;
        event EventHandler PatchImported;
        event CancelEventHandler ShowCreating;
        event EventHandler ShowLoaded;
        event CancelEventHandler ShowOpening;
        event EventHandler ShowSaved;

        string AutoSaveDirectory { get; }
        bool IsMigratedShow { get; }
        IFixtureLibraryManager LibraryManager { get; }
        Guid ShowId { get; }
        string ShowName { get; }
        Guid ShowSavedId { get; }
        DateTime ShowSaveTimestamp { get; }

        /// <summary>
        /// deleteAutoLoadShow defaults to true, so a bare CreateNewShow() call behaves as if true
        /// were passed.
        /// </summary>
        void CreateNewShow(bool deleteAutoLoadShow = true);
        void FinishImport();
        uint GetShowSessionId();
        IList<IMediaLibraryImageItemInternal> GetUsedMediaItems();
        LoadShowResult LoadFromFile(string filePath);
        /// <summary>
        /// The stream overload also takes flags for media and patch-only content, plus the file
        /// path.
        /// </summary>
        LoadShowResult LoadFromStream(Stream stream, bool isShowWithMedia, bool isPatchOnly, string filePath);
        void PrepareForImport();
        void RegisterModel(IEditableModel model);
        void RegisterModelObserver(IModelObserver modelObserver);
        void RegisterModelReader(IPersistentModelReader modelReader);
        void RegisterModelUpdater(IPersistentModelUpdater modelUpdater);
        void RegisterModelWriter(IPersistentModelWriter modelWriter);
        void RegisterShowUpdater(IShowFileUpdater showUpdater);
        bool ReloadShow();
        /// <summary>
        /// Only stream, includeMedia and resetShowMigration are required; the three trailing
        /// parameters are null when omitted.
        /// </summary>
        bool SaveToStream(Stream stream, bool includeMedia, bool resetShowMigration, IList<object> additionalObjects = null, IList<IEditableModel> modelsToInclude = null, string showFileName = null);
        void UnregisterModelObserver(IModelObserver modelObserver);
        LoadShowResult ImportPatch(IPersistentShowFile persistentShowFileContent);
        /// <summary>
        /// persistentModel is passed by ref, so the caller's variable may come back holding a
        /// different model instance.
        /// </summary>
        bool UpdatePersistentTemplateModelVersion(int expectedPersistentModelVersion, Type expectedPersistentModelType, ref IPersistentModel persistentModel);
    }
}
