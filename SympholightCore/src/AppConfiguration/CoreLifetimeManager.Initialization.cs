/*
 * Brings the core up in one ordered pass, guarded by an initialized flag so that later calls
 * return at once. It first initializes every module, then configures data collection, and then
 * registers each show model with ShowFileManager together with its reader, its writer and its
 * version updaters. After that it wires the engine, device, DALI, Modbus and trace services, and
 * starts the database and render services when the new engine is configured. Only once the backup
 * system and the HTTP and static file servers are set up are the modules started and the model
 * observers activated.
 */
using System;
using System.Net.Http;
using Autofac;
using CommandLine;
using Torverex.Base;
using Torverex.Base.Data;
using Torverex.Base.SingleInstance;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.RdmCommand;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Providers;
using Torverex.Content.MediaLibrary;
using Torverex.DistributedData;
using Torverex.DistributedData.NetFramework;
using Torverex.Devices;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.DataCollection;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Repository;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.License.Contracts.Internal;
using Torverex.OldRenderEngine;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Repository;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Sympholight.Devices;
using Torverex.Sympholight.Rdm;
using Torverex.Sympholight.Scripting;
using Torverex.VideoInput.Contracts;
using Torverex.VideoInput.Contracts.Providers;
using log4net;
using SympholightCore.Scripting.Model;
using SympholightCore.ShowManagement.Persistence.ScriptModel;
using SympholightCore.Arrangement;
using SympholightCore.Cache;
using SympholightCore.ContentModel;
using SympholightCore.Controllers.Platform;
using SympholightCore.DaliSL;
using SympholightCore.Modbus;
using SympholightCore.ShowManagement.Persistence.ContentModel;
using SympholightCore.ShowManagement.Persistence.DistributedData;
using SympholightCore.ShowManagement.Persistence.EDmx;
using SympholightCore.ShowManagement.Persistence.LayoutModel;
using SympholightCore.ShowManagement.Persistence.SystemModel;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Utils;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.AppConfiguration {
    public sealed partial class CoreLifetimeManager : IDisposable {
        internal bool Initialize() {
            // The flag is set only on the last lines. If an exception escapes partway through, a
            // second call runs every step again, including the event subscriptions and
            // registrations that had already been made.
            if (_initialized)
                return true;

            // On Windows NT the ServiceRunner is started. On any other platform the
            // InstanceRepositoryPool is enabled instead.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                IoC.Get<ServiceRunner>().Start();
            else
                IoC.Get<InstanceRepositoryPool>().IsEnabled = true;

            // Module initialization failures are logged and the loop goes on, so one failing
            // module does not stop the rest. This loop runs before any of the wiring below, while
            // each module's Start waits until the end of the method.
            foreach (var currentMod in _modules)
                if (!currentMod.Initialize())
                    _log.Error("Failed to initialize module " + currentMod.Name);
                else
                    _log.Info("Successfully initialized module " + currentMod.Name);

            // The collector is given its clock, its target and its storage folder before any of
            // the managers below receive DataCollector.
            DataCollector.DateTimeProvider = DateTimeProvider;

            // The target is built from the configuration's data collection section as it is at
            // this moment. Later edits arrive through the ConfigurationChanged subscription below.
            DataCollector.Target = DataTarget.CreateFromConfigData(_configuration.DataCollectionConfiguration);

            // Collected data goes to a "CollectedData" folder under the versioned local data root.
            DataCollector.SetStorageDirectory(PathHelper.GetPath(
                Torverex.Contracts.Internal.RootPathKind.LocalData,
                Torverex.Contracts.Internal.VersionedPath.Included,
                "CollectedData"));

            _configuration.ConfigurationChanged += HandleConfigurationChanged;

            // The handler is called once by hand with a change from None to the currently
            // available capabilities, so the current state is applied before any
            // DirectXSurfaceLost event is raised.
            HandleProtectionServiceOnCurrentLicenseLevelChanged(DirectXCapsUi, new ValueChangedEventArgs<DirectXCapabilities>(DirectXCapabilities.None, DirectXCapsUi.AvailableCaps));
            DirectXCapsUi.DirectXSurfaceLost += HandleProtectionServiceOnCurrentLicenseLevelChanged;

            _systemDeviceTypeRegistration.RegisterSystemModelTypes();

            // The second argument is true only when PlatformFeatures is a SymplCoreSPlatform.
            PackageManager = new PackageManager(MediaManager, PlatformFeatures is SymplCoreSPlatform);
            // The cache lives in a "Cache" folder under the same versioned local data root as the
            // collected data.
            CacheManager = new CacheManager(PathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.Included, "Cache"));
            _rdmCommandTemplateLibraryManager.LoadPersistentLibraries();

            Engine.Failed += HandleEngineFailed;
            Engine.RecurringErrorOccurred += HandleEngineRecurringErrorOccurred;

            // This observer is registered before any model, reader or writer.
            ShowFileManager.RegisterModelObserver(new EngineShowLoadSynchronizer(Engine));

            // This single DataHubClient instance is registered below as a model and is also passed
            // to both the distributed data reader and the distributed data writer.
            DataHubClient dataHubClient = IoC.Get<DataHubClient>();

            // Show Setting Models
            ShowFileManager.RegisterModel(_showSettingsModel);
            // Each model registered here gets its own reader, writer and, for several of them,
            // updaters further down. The same _modelLifetimeManager instances are shared between
            // these steps.
            ShowFileManager.RegisterModel(_modelLifetimeManager.SystemModel);
            ShowFileManager.RegisterModel(_modelLifetimeManager.LayoutModel);
            ShowFileManager.RegisterModel(_modelLifetimeManager.DesignTimeContent);
            ShowFileManager.RegisterModel(_modelLifetimeManager.SceneModel);
            ShowFileManager.RegisterModel(_modelLifetimeManager.RdmDesignTimeModel);
            ShowFileManager.RegisterModel(_modelLifetimeManager.ScriptModel);
            ShowFileManager.RegisterModel(_modelLifetimeManager.DesignTimeWorkflowModel);
            ShowFileManager.RegisterModel(_modelLifetimeManager.ArtNetUniverseRepository);
            ShowFileManager.RegisterModel(_modelLifetimeManager.StreamingAcnUniverseRepository);
            ShowFileManager.RegisterModel(dataHubClient);

            //Show Setting Readers
            ShowFileManager.RegisterModelReader(new SympholightCore.ShowManagement.Persistence.ShowSettings.PersistentModelReader(ShowSettingsContainer));
            ShowFileManager.RegisterModelReader(new SympholightCore.ShowManagement.Persistence.SystemModel.PersistentModelReader(_modelLifetimeManager.SystemModel));
            // Besides registering the layout reader, this stores it in
            // PersistentLayoutModelReader, and it is given the system model as well as the layout
            // model.
            ShowFileManager.RegisterModelReader(PersistentLayoutModelReader = new PersistentLayoutModelReader(_modelLifetimeManager.LayoutModel, _modelLifetimeManager.SystemModel));
            
            // The content reader takes the runtime content's registered types, so the engine must
            // already be constructed at this point. The factories are registered further down and
            // RegisteredTypes returns a copy, so the reader gets a sequence that asks the runtime
            // content again each time it is read.
            ShowFileManager.RegisterModelReader(new SympholightCore.ContentModel.PersistentModelReader(_modelLifetimeManager.DesignTimeContent, Enumerable.Repeat(((EngineCore)Engine).RuntimeContent, 1).SelectMany(content => content.RegisteredTypes)));

            ShowFileManager.RegisterModelReader(new PersistentSceneModelReader(_modelLifetimeManager.SceneModel, _modelLifetimeManager.LayoutModel, _modelLifetimeManager.DesignTimeContent));
            ShowFileManager.RegisterModelReader(new SympholightCore.Rdm.Model.DesignTimeModel.PersistentRdmModelReader(_modelLifetimeManager.RdmDesignTimeModel));
            ShowFileManager.RegisterModelReader(new PersistentScriptModelReader(_modelLifetimeManager.ScriptModel));
            ShowFileManager.RegisterModelReader(new SympholightCore.Workflow.Model.PersistentModelReader(_modelLifetimeManager.DesignTimeWorkflowModel));
            ShowFileManager.RegisterModelReader(new PersistentArtNetModelReader(_modelLifetimeManager.ArtNetUniverseRepository));
            ShowFileManager.RegisterModelReader(new PersistentStreamingAcnModelReader(_modelLifetimeManager.StreamingAcnUniverseRepository));
            ShowFileManager.RegisterModelReader(new PersistentDistributedDataReader(dataHubClient));

            //Show Setting Writers
            ShowFileManager.RegisterModelWriter(new SympholightCore.ShowManagement.Persistence.ShowSettings.PersistentModelWriter(ShowSettingsContainer));
            ShowFileManager.RegisterModelWriter(new SympholightCore.ShowManagement.Persistence.SystemModel.PersistentModelWriter(_modelLifetimeManager.SystemModel));
            ShowFileManager.RegisterModelWriter(new PersistentLayoutModelWriter(_modelLifetimeManager.LayoutModel));
            // Unlike the other writers, the content writer also receives SynchronizationTarget.
            ShowFileManager.RegisterModelWriter(new SympholightCore.ContentModel.PersistentModelWriter(_modelLifetimeManager.DesignTimeContent, SynchronizationTarget));
            ShowFileManager.RegisterModelWriter(new PersistentSceneModelWriter(_modelLifetimeManager.SceneModel));
            ShowFileManager.RegisterModelWriter(new SympholightCore.Rdm.Model.DesignTimeModel.PersistentRdmModelWriter(_modelLifetimeManager.RdmDesignTimeModel));
            ShowFileManager.RegisterModelWriter(new SympholightCore.Scripting.Model.PersistentScriptModelWriter(_modelLifetimeManager.ScriptModel));
            ShowFileManager.RegisterModelWriter(new SympholightCore.Workflow.Model.PersistentModelWriter(_modelLifetimeManager.DesignTimeWorkflowModel));
            ShowFileManager.RegisterModelWriter(new PersistentArtNetModelWriter(_modelLifetimeManager.ArtNetUniverseRepository));
            ShowFileManager.RegisterModelWriter(new PersistentStreamingAcnModelWriter(_modelLifetimeManager.StreamingAcnUniverseRepository));
            ShowFileManager.RegisterModelWriter(new PersistentDistributedDataWriter(dataHubClient));

            //Show Setting Updaters
            ShowFileManager.RegisterModelUpdater(new PersistentSystemModelUpdater1To2(ShowSettingsContainer));
            // Only the first two system model updaters take ShowSettingsContainer. The later ones
            // are built with no arguments.
            ShowFileManager.RegisterModelUpdater(new PersistentSystemModelUpdater2To3(ShowSettingsContainer));
            ShowFileManager.RegisterModelUpdater(new PersistentSystemModelUpdater3To4());
            ShowFileManager.RegisterModelUpdater(new PersistentSystemModelUpdater4To5());
            ShowFileManager.RegisterModelUpdater(new PersistentSystemModelUpdater5To6());
            ShowFileManager.RegisterModelUpdater(new PersistentSystemModelUpdater6To7());

            ShowFileManager.RegisterModelUpdater(new PersistentScriptModelUpdater1To2());

            ShowFileManager.RegisterModelUpdater(new PersistentLayoutModelUpdater3To4());
            ShowFileManager.RegisterModelUpdater(new PersistentLayoutModelUpdater4To5());
            // This updater needs the system model, so it depends on the system model already being
            // in place.
            ShowFileManager.RegisterModelUpdater(new PersistentLayoutModelUpdater5To6(_modelLifetimeManager.SystemModel));

            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater1To2());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater2To3());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater3To4());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater4To5());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater5To6());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater6To7());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater7To8());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater8To10());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater9To10());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater10To11());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater11To12());
            ShowFileManager.RegisterModelUpdater(new PersistentWorkflowModelUpdater12To13());

            // Here RegisteredTypes is read once, when the updater is built, which is before
            // RegisterContentObjectFactories runs further down. This differs from the deferred
            // sequence passed to the content reader above.
            ShowFileManager.RegisterModelUpdater(new PersistentContentModelUpdater2To3(_modelLifetimeManager.LayoutModel, ((EngineCore)Engine).RuntimeContent.RegisteredTypes));
            ShowFileManager.RegisterModelUpdater(new PersistentContentModelUpdater3To4());
            // The media updater is given MediaManager, the same instance used by the package
            // manager and the media property types.
            ShowFileManager.RegisterModelUpdater(new PersistentContentModelUpdater4To5(MediaManager));
            ShowFileManager.RegisterModelUpdater(new PersistentContentModelUpdater5To6());
            ShowFileManager.RegisterModelUpdater(new PersistentContentModelUpdater6To7());
           
            // Autofac builds the repository from the main lifetime scope, and the TypedParameter
            // makes its IDevicesManager dependency the DevicesManager held here rather than
            // whatever the container would resolve.
            SymplTraceRepository = Torverex.Base.IoC.MainLifetimeScope.Resolve<SymplTraceRepository>(new TypedParameter(typeof(IDevicesManager),DevicesManager));
            SymplTraceRepository.IsEnabled = true;

            ShowFileManager.RegisterModelObserver(RdmModelManager);

            TiUsbManager = Torverex.Base.IoC.MainLifetimeScope.Resolve<TiUsbManager>();
            // Enable is called only when the service reports itself available. Otherwise the
            // manager is resolved but left as it is.
            if (TiUsbManager.IsServiceAvailable())
            {
                _log.Info("Found LCE service.");
                TiUsbManager.Enable(false);
            }

            InitializeBlendMethods();

            RegisterRenderComponents();

            DmxInterfaceRepository.Initialize();

            // These are static setters on the property types, so every media property shares the
            // managers assigned here. They have to be set before content that uses those
            // properties is read or rendered.
            MediaImageProperty.Type.MediaManager = MediaManager;
            MediaVideoProperty.Type.MediaManager = MediaManager;
            MediaVideoSourceProperty.Type.VideoSourceInterfaceTypes = VideoSourceInterfaceTypes;
            MediaVideoSourceProperty.Type.DescriptorProvider = Torverex.Base.IoC.MainLifetimeScope.Resolve<IVideoSourceDescriptorProvider>();
            MediaVideoSourceProperty.Type.SystemModel = _modelLifetimeManager.SystemModel;

            //Object Observers
            ContentModelObserver = new ContentModelObserver(_modelLifetimeManager.DesignTimeContent, (EngineCore)Engine, DateTimeProvider, !_hardwareBase.HasFlag(SympholightHardwareBase.LightingControlEngine));
            ShowFileManager.RegisterModelObserver(ContentModelObserver);

            // The DALI manager takes the system and layout models, the device and channel group
            // managers, the engine module, ShowFileManager and the data collector. Because of that
            // it has to be built after all of these exist.
            SympholightDaliManager = new ExternalDaliManager(_modelLifetimeManager.SystemModel, _modelLifetimeManager.LayoutModel, DaliInterfaceRepository, DevicesManager, ChannelGroupsManager,
                DaliEngineModule, ShowFileManager, DataCollector, DateTimeProvider);

            ShowFileManager.RegisterModelObserver(LayoutManager);

            // The engine module and the DALI access provider are both pointed at this same manager
            // instance.
            DaliEngineModule.ExternalDaliManager = SympholightDaliManager;
            var daliAccessProvider = IoC.Get<IDaliAccessProvider>();
            daliAccessProvider.DaliManager = SympholightDaliManager;

            // The Modbus manager is built from ShowFileManager, DevicesManager, the system model
            // and the serial interface repository.
            SympholightModbusManager = new ExternalModbusManager(ShowFileManager, DevicesManager, _modelLifetimeManager.SystemModel,
                SerialInterfaceRepository);

            _rdmDeviceObserver = IoC.Get<RdmDeviceRepositoryModelObserver>();

            RegisterSystemModelComponents();

            RegisterContentObjectFactories();
            
            InitializeActionPad();

            // Automation is given the engine's runtime content, and it is initialized after the
            // content factories are registered on the line above.
            InitializeAutomation(((EngineCore)Engine).RuntimeContent);

            if (_configuration.UsesNewEngine)
            {
                _distributedLightingSystem = IoC.Get<IDistributedLightingSystem>();
                var dbStarted = false;
                // dbStarted becomes true only when the service resolves and StartDatabase reports
                // success. A null service is logged the same way as a failed start.
                if (_distributedLightingSystem == null || !_distributedLightingSystem.StartDatabase())
                {
                    _log.Error(
                        "Unable to start database engine. Check that the service was installed on the system and that the Sympholight user is allowed to start and stop it.");
                }
                else
                {
                    dbStarted = true;
                }

                // A failed render engine start is only logged, and it does not affect the muting
                // or the observers below.
                if (_distributedLightingSystem == null || !_distributedLightingSystem.StartRenderEngine())
                {
                    _log.Error(
                        "Unable to start render engine. Check that the service was installed on the system and that the Sympholight user is allowed to start and stop it.");
                }

                // Only if we started the service do we want to mute. Otherwise for timecode and offline we will mute with no way to return.
                if (dbStarted)
                {
                    // These five observers each follow one design-time model, and they are created
                    // and activated only when the database started. With no database, none of them
                    // exist.
                    DevicesManager.SetMuted(true);

                    _controllerObserver = new ControllerRepositorySystemModelObserver(_modelLifetimeManager.SystemModel);
                    _fixtureObserver = new FixtureRepositorySystemModelObserver(_modelLifetimeManager.SystemModel);
                    _layoutObserver = new LayoutRepositoryLayoutModelObserver(_modelLifetimeManager.LayoutModel);
                    _layoutFixtureObserver = new FixtureRepositoryLayoutModelObserver(_modelLifetimeManager.LayoutModel);
                    _contentObserver = new EffectRepositoryContentObserver(_modelLifetimeManager.DesignTimeContent);

                    _controllerObserver.Activate();
                    _fixtureObserver.Activate();
                    _layoutObserver.Activate();
                    _layoutFixtureObserver.Activate();
                    _contentObserver.Activate();
                }
            }

            // The handler is subscribed only when the hardware base lacks the SingleInstance flag.
            if (!_hardwareBase.HasFlag(SympholightHardwareBase.SingleInstance))
            {
                var singleInstanceControl = IoC.Get<SingleInstanceControl>();
                singleInstanceControl.NewCommandArgsReady += HandleSingleInstanceControlNewCommandArgsReady;
            }

            // The backup system and both web servers are set up after all of the models, managers
            // and observers above are in place.
            InitializeBackupSystem();

            InitializeHttpServer();

            InitializeStaticFileWebserver();

            // Modules are started only after every service above is wired. As with initialization,
            // a failed start is logged and the loop continues.
            foreach (var currentMod in _modules)
                if (!currentMod.Start())
                    _log.Error("Failed to start module " + currentMod.Name);
                else
                    _log.Info("Successfully started module " + currentMod.Name);

            // Model observers are activated last, after the modules have started.
            ActivateModelObservers();

            // The method returns true on every path that completes, even when modules fail to
            // initialize or start or when the engine services do not start. Those failures show up
            // only in the log.
            _initialized = true;
            _log.Info($"Sympholight Core initialized successfully.");
            return true;
        }
    }
}
