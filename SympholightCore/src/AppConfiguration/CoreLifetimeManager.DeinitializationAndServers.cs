/*
 * Tears down the running core and sets up its web servers, administration pages, backup manager,
 * blend-mode defaults and color converters. Deinitialize stops the engine first, then disposes or
 * clears each subsystem held in this class's properties, stops the hosted modules and platform
 * services, and resets _initialized. The setup methods build objects in an order that matters:
 * InitializeAdministrativeWebUi reads Engine, OutputPipeline and BackupManager, so those must
 * already be assigned. HandleConfigurationChanged later starts or stops _staticFileWebServer and
 * _webApi, which InitializeStaticFileWebserver and InitializeHttpServer create. Engine and show
 * events are handed to SynchronizationTarget so show changes run through ExecuteSynchronized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using Autofac;
using Torverex.Base;
using Torverex.Content;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.BlendMethods;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Content.Model.RgbwEffects.BlendMethods;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices;
using Torverex.Devices.Arrangement;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.DataCollection;
using Torverex.Dali;
using Torverex.DistributedData;
using Torverex.DistributedData.NetFramework;
using Torverex.License.Contracts.Internal;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Sympholight.Devices;
using Torverex.Sympholight.EDmx;
using log4net;
using Newtonsoft.Json;
using SympholightCore.Backup;
using SympholightCore.Http.ActionPadHandler;
using SympholightCore.Http.Core;
using SympholightCore.Http.FileSystemHandler;
using SympholightCore.Http.MainHandler;
using SympholightCore.Http.ShowUploadHandler;
using SympholightCore.Http.UPnP;
using SympholightCore.Http.WebUi;
using SympholightCore.Http.WebUi.Modules;
using SympholightCore.Scripting;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.Utils;
using SympholightCore.Workflow.Model.DataTypes;
using ContentObjectDataTypeProvider = SympholightCore.Workflow.Model.DataTypes.ContentObjectDataTypeProvider;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Sympholight.Rdm;
using Torverex.VideoInput;
using Torverex.VideoInput.Contracts;
using SympholightWebApi;
using Torverex.Sympholight.Engine.Management;
using RuntimeWorkflowModel = SympholightCore.Workflow.Engine.RuntimeWorkflowModel;
using System.IO;
using Torverex.Contracts;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Scripting.Compatibility;
using Newtonsoft.Json.Linq;
using RdmModelManager = Torverex.Devices.Rdm.Model.RdmModelManager;
using Uri = System.Uri;
using System.Net.Http;
using CommandLine;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using log4net.Appender;

namespace SympholightCore.AppConfiguration
{
    public sealed partial class CoreLifetimeManager : IDisposable
    {
        /// <summary>
        /// Releases everything the lifetime manager built, in dependency order. Most members follow
        /// a dispose-then-null pattern, so a repeated call finds nulls and skips those steps;
        /// references that are only nulled are dropped without disposal.
        /// </summary>
        internal void Deinitialize()
        {
            if (Engine != null)
            {
                // Stop the engine first, that is, stop all threads which depend on the model so they won't crash
                // when the models are being destroyed.
                ((EngineCore)Engine).Stop();

                // Free game resources as well as any other resources held by the runtime content.
                ((EngineCore)Engine).RuntimeContent.Reset();
                Engine = null;
            }

            // Unsubscribing here stops HandleConfigurationChanged from starting
            // _staticFileWebServer or _webApi again while or after they are stopped below.
            _configuration.ConfigurationChanged -= HandleConfigurationChanged;

            // TiUsbManager and ENetManager are only disabled and disposed here; their references
            // are cleared further down together with the other plain references.
            TiUsbManager?.Disable();
            TiUsbManager?.Dispose();

            ENetManager?.Disable();
            (ENetManager as IDisposable)?.Dispose();

            // The workflow model, its updater and the scheduler are released before the static
            // data type provider is uninitialized at the next step.
            if (RuntimeWorkflowModel != null)
            {
                RuntimeWorkflowModel.Dispose();
                RuntimeWorkflowModel = null;
            }

            if (WorkflowRuntimeUpdater != null)
            {
                WorkflowRuntimeUpdater.Dispose();
                WorkflowRuntimeUpdater = null;
            }

            if (WorkflowScheduler != null)
            {
                WorkflowScheduler.Deinitialize();
                WorkflowScheduler = null;
            }

            ContentObjectDataTypeProvider.Uninitialize();

            if (UdpClientManager != null)
            {
                UdpClientManager.Dispose();
                UdpClientManager = null;
            }

            ScriptManager = null;

            // Clearing the channel manager factories touches static state of
            // ContentRenderPipeline, so it is cleared here and not left to the dropped
            // OutputPipeline reference.
            ContentRenderPipeline.ClearChannelManagerFactories();
            OutputPipeline = null;

            DmxRenderer = null;
            DmxDispatcher = null;
            TestingToolDmxRenderer = null;
            DmxInterfaceMap = null;
            OutputSequencer = null;
            ChannelGroupsManager = null;

            if (ControllerTemperatureProvider != null)
            {
                ControllerTemperatureProvider.Dispose();
                ControllerTemperatureProvider = null;
            }

            if (WebServer != null)
            {
                WebServer.Dispose();
                WebServer = null;
            }

            // The static file server and the REST API host are stopped only when running, and
            // their references are kept, so HandleConfigurationChanged or a new initialization can
            // start the same instances again.
            if (_staticFileWebServer != null)
            {
                if (_staticFileWebServer.IsRunning)
                {
                    _staticFileWebServer.Stop();
                }
            }

            if (_webApi != null)
            {
                if (_webApi.IsRunning)
                {
                    _webApi.Stop();
                }
            }

            LayoutManager = null;
            PackageManager = null;

            // Each interface repository is disposed and nulled on its own; a null repository, for
            // example one never created on this hardware, is skipped.
            if (DmxInterfaceRepository != null)
            {
                DmxInterfaceRepository.Dispose();
                DmxInterfaceRepository = null;
            }
            if (AnalogIoInterfaceRepository != null)
            {
                AnalogIoInterfaceRepository.Dispose();
                AnalogIoInterfaceRepository = null;
            }
            if (RelayInterfaceRepository != null)
            {
                RelayInterfaceRepository.Dispose();
                RelayInterfaceRepository = null;
            }
            if (EBusInterfaceRepository != null)
            {
                EBusInterfaceRepository.Dispose();
                EBusInterfaceRepository = null;
            }
            if (SerialInterfaceRepository != null)
            {
                SerialInterfaceRepository.Dispose();
                SerialInterfaceRepository = null;
            }
            if (DigitalInputInterfaceRepository != null)
            {
                DigitalInputInterfaceRepository.Dispose();
                DigitalInputInterfaceRepository = null;
            }

            if (DaliInterfaceRepository != null)
            {
                DaliInterfaceRepository.Dispose();
                DaliInterfaceRepository = null;
            }
            DaliEngineModule = null;

            if (SympholightDaliManager != null)
            {
                SympholightDaliManager.Dispose();
                SympholightDaliManager = null;
            }

            if (SympholightModbusManager != null)
            {
                SympholightModbusManager.Dispose();
                SympholightModbusManager = null;
            }

            if (_rdmDeviceObserver != null)
            {
                _rdmDeviceObserver.Dispose();
                _rdmDeviceObserver = null;
            }

            if (RdmObserverBlockUpdaterManager != null)
            {
                RdmObserverBlockUpdaterManager.Dispose();
                RdmObserverBlockUpdaterManager = null;
            }

            if (SympholightRdmManager != null)
            {
                SympholightRdmManager.Dispose();
                SympholightRdmManager = null;
            }

            if (RdmModelManager != null)
            {
                RdmModelManager.Dispose();
                RdmModelManager = null;
            }

            // SymplTraceRepository is only switched off, not disposed or nulled, while the
            // SymplTrace interface repository below is disposed.
            if (SymplTraceRepository != null)
            {
                SymplTraceRepository.IsEnabled = false;
            }
            if (SymplTraceInterfaceRepository != null)
            {
                SymplTraceInterfaceRepository.Dispose();
                SymplTraceInterfaceRepository = null;
            }

            if (ModbusTcpInterfaceRepository != null)
            {
                ModbusTcpInterfaceRepository.Dispose();
                ModbusTcpInterfaceRepository = null;
            }

            if (ModbusSerialInterfaceRepository != null)
            {
                ModbusSerialInterfaceRepository.Dispose();
                ModbusSerialInterfaceRepository = null;
            }

            if (CacheManager != null)
            {
                CacheManager.Dispose();
                CacheManager = null;
            }

            // These references are dropped without disposal; any cleanup they need is up to their
            // owners.
            DevicesManager = null;
            ShowFileManager = null;

            ContentModelObserver = null;
            TiUsbManager = null;
            ENetManager = null;
            RemoteInstanceManager = null;
            DataCollector = null;
            SympholightRdmManager = null;
            DirectXCapsUi = null;

            _fadeTimeValidator?.Cleanup();
            _modelLifetimeManager.Reset();

            // After this, HandleSingleInstanceControlNewCommandArgsReady ignores new command
            // arguments because it checks _initialized.
            _initialized = false;

            DeactivateModelObservers();

            _controllerObserver?.Deactivate();
            _layoutFixtureObserver?.Deactivate();
            _layoutObserver?.Deactivate();
            _fixtureObserver?.Deactivate();
            _contentObserver?.Deactivate();

            // Modules are stopped in one pass and disposed in a second, so no module is disposed
            // while another is still running. A failed Stop is only logged, and the module is
            // still disposed in the next loop.
            foreach (var module in _modules)
            {
                if (!module.Stop())
                {
                    _log.Error($"Failed to stop module {module.Name}");
                }
                else
                {
                    _log.Info($"Successfully stopped module {module.Name}");
                }
            }

            foreach (var module in _modules)
            {
                module.Dispose();
                _log.Info($"Disposed module {module.Name}");
            }

            // On Windows the service runner from the container is disposed; on other platforms the
            // instance repository pool is switched off instead.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                IoC.Get<ServiceRunner>().Dispose();
            }
            else
            {
                IoC.Get<InstanceRepositoryPool>().IsEnabled = false;
            }

            // The distributed database is stopped before its render engine; both calls are skipped
            // when no distributed system was created.
            _distributedLightingSystem?.StopDatabase();
            _distributedLightingSystem?.StopRenderEngine();
        }

        /// <summary>
        /// Only the configured-device system model observer is switched on here; the
        /// null-conditional call makes a missing observer a no-op.
        /// </summary>
        private void ActivateModelObservers()
        {
            SystemModelObservers.ConfiguredDeviceSystemModelObserver?.Activate();
        }

        private void DeactivateModelObservers()
        {
            SystemModelObservers.ConfiguredDeviceSystemModelObserver?.Deactivate();
        }

        /// <summary>
        /// Reports true when two of the web servers would bind the same port. Example: with
        /// EnableRestHttps true and StaticFileWebserverPort 5001, the second check returns true
        /// even if WebserverPort is 8081.
        /// </summary>
        private bool IsPortConflictExisting()
        {
            // the admin web ui port must not be the same as the static file hosting port
            if (_configuration.WebserverPort == _configuration.StaticFileWebserverPort)
            {
                return true;
            }

            // if the static file webserver or the admin webui run on the same port as the rest api they will fail
            if (_configuration.EnableRestHttp)
            {
                // With REST over HTTP enabled, port 5000 is taken, so neither the admin web UI nor
                // the static file server may use it.
                if (_configuration.WebserverPort == 5000 || _configuration.StaticFileWebserverPort == 5000)
                {
                    return true;
                }
            }
            if (_configuration.EnableRestHttps)
            {
                // The same rule for HTTPS, which occupies port 5001.
                if (_configuration.WebserverPort == 5001 || _configuration.StaticFileWebserverPort == 5001)
                {
                    return true;
                }
            }

            // No overlap found; with both REST options off, only the equality of the two server
            // ports counts.
            return false;
        }

        /// <summary>
        /// Logs the new capability level at a severity matching it: None is fatal, SoftwareRenderer
        /// is a warning, the rest are info. A value not listed in the switch is not logged.
        /// </summary>
        private void HandleProtectionServiceOnCurrentLicenseLevelChanged(object o, ValueChangedEventArgs<DirectXCapabilities> args)
        {
            switch (args.NewValue)
            {
                case DirectXCapabilities.None:
                    _log.Fatal("Sympholight was not properly installed. Please reinstall.");
                    break;
                case DirectXCapabilities.SoftwareRenderer:
                    _log.Warn("Sympholight is now running in Trial Mode.");
                    break;
                case DirectXCapabilities.HardwareRenderer:
                    _log.Info("Sympholight is now running as Full Version.");
                    break;
                case DirectXCapabilities.HardwareRendererExtended:
                    _log.Info("Sympholight is now running as Full Version with Content Management System.");
                    break;
                case DirectXCapabilities.DebuggingFeaturesAvailable:
                    _log.Info("Sympholight is now running as Full Version in developer mode. You should know what you are doing.");
                    break;
            }
        }

        /// <summary>
        /// Handles command arguments from another launch of the application and loads the first
        /// argument as a show file when it names an existing file. Nothing happens before
        /// initialization, after Deinitialize, or for blank input.
        /// </summary>
        void HandleSingleInstanceControlNewCommandArgsReady(object sender, ValueEventArgs<string> e)
        {
            // get the parameter from e
            // the command line argument should be a file path
            // parse it, if it is some file path, load it from that storage (which has to be the local one, let's hope that the UI did not mess it up
            // if it is something else, return
            string param = e.Value;

            if (_initialized && !string.IsNullOrWhiteSpace(param))
            {
                // Parsing and loading run through SynchronizationTarget, so the show is replaced
                // from that synchronized context and not from the event's thread.
                SynchronizationTarget.ExecuteSynchronized(() =>
                {
                    string paramEx = null;

                    // Quoted input: the path is the text between the first and second quote.
                    // Example: "\"D:\\shows\\main show.sfl\" /x" gives D:\shows\main show.sfl.
                    // Without a closing quote paramEx stays null and nothing is loaded.
                    if (param.StartsWith("\"", StringComparison.Ordinal))
                    {
                        int endSign = param.IndexOf("\"", 1, StringComparison.Ordinal);
                        if (endSign > -1)
                        {
                            paramEx = param.Substring(1, endSign - 1);
                        }
                    }
                    else
                    {
                        // Unquoted input: with no space the whole string is the path; with a space
                        // the text from that space onward, including the space, is used.
                        int spaceIndex = param.IndexOf(" ", StringComparison.Ordinal);
                        paramEx = spaceIndex > -1 ? param.Substring(spaceIndex) : param;
                    }

                    // Only an existing file is loaded, so any other argument text is ignored
                    // without an error.
                    if (paramEx != null && File.Exists(paramEx))
                    {
                        ShowFileManager.LoadFromFile(paramEx);
                    }
                });
            }
        }

        /// <summary>
        /// Applies configuration changes to the running servers and the data collector. It
        /// dereferences _staticFileWebServer and _webApi directly, so both must have been created
        /// before this handler can fire; a sender that is not ISympholightConfigurationInternal is
        /// ignored.
        /// </summary>
        private void HandleConfigurationChanged(object sender, EventArgs eventArgs)
        {
            ISympholightConfigurationInternal config = sender as ISympholightConfigurationInternal;
            // DataCollector is read once into a local, so the null check and the update below act
            // on the same instance.
            var dataCollector = DataCollector;

            if (config != null)
            {
                // Each server is started only on a switch from disabled to enabled and stopped
                // only on the reverse, so an unchanged setting leaves a running server alone.
                if (config.IsStaticFileHostingEnabled && (!_staticFileWebServer.IsRunning))
                {
                    _staticFileWebServer.Start(new[] { "" });
                }
                else if (!config.IsStaticFileHostingEnabled && _staticFileWebServer.IsRunning)
                {
                    _staticFileWebServer.Stop();
                }

                // IsWebserverEnabled controls the REST API host here, the same flag
                // InitializeHttpServer uses for both the REST API and the HttpServer.
                if (config.IsWebserverEnabled && (!_webApi.IsRunning))
                {
                    _webApi.Start(new[] { "" });
                }
                else if (!config.IsWebserverEnabled && _webApi.IsRunning)
                {
                    _webApi.Stop();
                }

                if(dataCollector != null)
                {
                    // The target is rebuilt only when the configuration string differs. A null
                    // Target counts as a null configuration, so a null config value then causes no
                    // rebuild.
                    if (!string.Equals(dataCollector.Target?.Configuration, config.DataCollectionConfiguration))
                    {                        
                        dataCollector.Target = DataTarget.CreateFromConfigData(config.DataCollectionConfiguration);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the current show after an engine failure; the reload runs through
        /// SynchronizationTarget.
        /// </summary>
        private void HandleEngineFailed(object sender, EventArgs e)
        {
            SynchronizationTarget.ExecuteSynchronized(() =>
            {
                ShowFileManager.ReloadShow();
            });
        }

        /// <summary>
        /// On repeated engine errors, either replaces the loaded show with a new one and shows the
        /// error, or only shows the error, depending on Engine.UnloadShowOnError. Engine must be
        /// non-null when this fires.
        /// </summary>
        private void HandleEngineRecurringErrorOccurred(object sender, EventArgs e)
        {
            if (Engine.UnloadShowOnError)
            {
                SynchronizationTarget.ExecuteSynchronized(() =>
                {
                    ShowFileManager.CreateNewShow(true);
                    PlatformFeatures.VisualizeError(true);
                });
            }
            else
            {
                SynchronizationTarget.ExecuteSynchronized(() =>
                {
                    PlatformFeatures.VisualizeError(true);
                });
            }
        }

        /// <summary>
        /// This method registers the special <see cref="IRuntimeControl"/>
        /// objects of the application with the <see cref="IRuntimeServices"/>.
        /// </summary>
        private void RegisterCustomRuntimeBehavior(IRuntimeControl runtimeControl)
        {
            // A null control throws at once, so the list never holds null; adding the same control
            // twice is not checked and gives two entries.
            if (runtimeControl == null)
            {
                throw new ArgumentNullException("runtimeControl");
            }

            _customRuntimeControls.Add(runtimeControl);
        }

        /// <summary>
        /// Initializes the administration web user interface.
        /// </summary>
        private void InitializeAdministrativeWebUi(FileSystemHandler logDirectoryHandler)
        {
            // Builds a new AdministrativeWebUi with nine menus filled with modules. Engine is cast
            // to EngineCore and OutputPipeline.Sequencer is read, so both must be set before this
            // runs; logDirectoryHandler may be null when no log folder exists.
            AdministrativeWebUi = new AdministrativeWebUi(PlatformFeatures);

            // create a fresh dashboard menu
            var dashboardMenu = new MenuEntry("Dashboard", string.Empty, false);
            dashboardMenu.RegisterModule(new SystemStatusModule(_hardwareBase, ENetSympholightDataProvider, this.DevicesManager, Engine, ControllerTemperatureProvider, PlatformFeatures, BackupManager, DataCollector));
            dashboardMenu.RegisterModule(new ShowInformationModule(ShowFileManager, _modelLifetimeManager.SystemModel, _modelLifetimeManager.LayoutModel, DevicesManager, ((EngineCore)Engine).RuntimeContent));
            // A separate NetworkInfoModule instance is created again for the network menu below,
            // so the page appears in both menus.
            dashboardMenu.RegisterModule(new NetworkInfoModule());

            // create a fresh show file menu
            var showFileMenu = new MenuEntry("Project File", "showfile", true);
            showFileMenu.RegisterModule(new ShowUploadModule(ShowFileManager, SynchronizationTarget, PathHelper, _modelLifetimeManager, BackupManager));
            showFileMenu.RegisterModule(new ShowDownloadModule(ShowFileManager, SynchronizationTarget, _modelLifetimeManager));
            showFileMenu.RegisterModule(new StorageModule(ShowFileManager, SynchronizationTarget, MediaManager));

            // create a fresh remote control menu
            var remoteControlMenu = new MenuEntry("Remote Control", "remoteControl", true);
            remoteControlMenu.RegisterModule(new RemoteControlModule(((EngineCore)Engine).RuntimeContent));

            // create a fresh output menu
            var verificationMenu = new MenuEntry("Project Output", "output", true);
            // The output module gets the sequencer of the current OutputPipeline, so it must be
            // built after the output pipeline.
            verificationMenu.RegisterModule(new OutputModule(((EngineCore)Engine).RuntimeContent, OutputPipeline.Sequencer));

            // create a fresh devices menu menu
            var devicesMenu = new MenuEntry("Devices", "devices", true);
            devicesMenu.RegisterModule(new SympholightInstancesModule(DevicesManager));
            devicesMenu.RegisterModule(new DevicesListModule(DevicesManager));

            // create a fresh settings menu
            var settingsMenu = new MenuEntry("Settings", "settings", false);
            settingsMenu.RegisterModule(new MainSettingsModule(_configuration, PathHelper, Engine, DataCollector, _modelLifetimeManager.LayoutModel));
            settingsMenu.RegisterModule(new TimeSettingsModule(_configuration, PathHelper, PlatformFeatures, DateTimeProvider));
            settingsMenu.RegisterModule(new ServerSettingsModule(_configuration, PathHelper, _userAuthorization));
            settingsMenu.RegisterModule(new RestApiSettingsModule(_hardwareBase, _configuration, PathHelper));
            settingsMenu.RegisterModule(new BackupSettingsModule(_configuration, SynchronizationTarget, PathHelper, BackupManager));

            // create a fresh network menu
            var networkMenu = new MenuEntry("Network", "network", true);
            networkMenu.RegisterModule(new NetworkSettingsModule(PlatformFeatures));
            networkMenu.RegisterModule(new ArtNetSettingsModule(_configuration, PathHelper));
            networkMenu.RegisterModule(new SACNSettingsModule(_configuration, PathHelper));
            networkMenu.RegisterModule(new NetworkAdvancedSettingsModule(_configuration, PathHelper, ENetManager));
            networkMenu.RegisterModule(new NetworkInfoModule());

            // create a fresh license menu
            var licenseMenu = new MenuEntry("License", "license", true);
            licenseMenu.RegisterModule(new LicenseInfoModule(DirectXCapsUi));
            licenseMenu.RegisterModule(new LicensePrepareOrderModule());
            licenseMenu.RegisterModule(new LicenseUploadCreditsModule());

            // create a fresh maintenance menu
            var maintenanceMenu = new MenuEntry("Maintenance", "maintenance", true);
            maintenanceMenu.RegisterModule(new MaintenanceModule(PlatformFeatures, logDirectoryHandler));

            // create the final menu
            AdministrativeWebUi.RegisterMenu(dashboardMenu);
            AdministrativeWebUi.RegisterMenu(showFileMenu);
            AdministrativeWebUi.RegisterMenu(remoteControlMenu);
            AdministrativeWebUi.RegisterMenu(verificationMenu);
            AdministrativeWebUi.RegisterMenu(devicesMenu);
            AdministrativeWebUi.RegisterMenu(settingsMenu);
            AdministrativeWebUi.RegisterMenu(networkMenu);
            AdministrativeWebUi.RegisterMenu(licenseMenu);
            AdministrativeWebUi.RegisterMenu(maintenanceMenu);
        }

        /// <summary>
        /// Builds a small Autofac container so BackupManager is constructed with the existing
        /// configuration, show file manager, paths and synchronization target. The resulting
        /// lifetime scope is kept in _backupScope, which owns the resolved manager.
        /// </summary>
        private void InitializeBackupSystem()
        {
            var showTransferUtil =
                new ShowFileTransferUtil(SynchronizationTarget, ShowFileManager, MediaManager);

            var builder = new ContainerBuilder();
            // The attribute accessors are registered as types, so Autofac's default gives each
            // dependency its own new accessor.
            builder.RegisterType<AttributeAccessor<bool>>().As<IAttributeAccessor<bool>>();
            builder.RegisterType<AttributeAccessor<int>>().As<IAttributeAccessor<int>>();
            builder.RegisterType<AttributeAccessor<string>>().As<IAttributeAccessor<string>>();
            builder.RegisterType<AttributeAccessor<IPAddress>>().As<IAttributeAccessor<IPAddress>>();
            builder.RegisterType<AttributeAccessor<BackupStatus>>().As<IAttributeAccessor<BackupStatus>>();
            // Existing objects are registered as instances so the backup manager shares them with
            // the rest of the core rather than getting new copies.
            builder.RegisterInstance(ENetSympholightDataProvider).As<IENetSympholightDataProvider>();
            builder.RegisterInstance(showTransferUtil).As<IShowFileTransferUtil>();
            builder.RegisterInstance(_configuration).As<ISympholightConfigurationInternal>();
            builder.RegisterInstance(ShowFileManager).As<ShowFileManager>();
            builder.RegisterInstance(PathHelper).As<PathHelper>();
            builder.RegisterInstance(SynchronizationTarget).As<ISynchronizationTarget>();
            builder.RegisterType<BackupManager>().As<IBackupManager>();

            var container = builder.Build();
            _backupScope = container.BeginLifetimeScope();
            // BackupManager must exist before InitializeAdministrativeWebUi and
            // InitializeHttpServer, which pass it to their modules and the show upload handler.
            BackupManager = _backupScope.Resolve<IBackupManager>();

            // configure backup manager from configuration
            BackupManager.IsMaster = _configuration.IsBackupMaster;
            BackupManager.ShowFile = _configuration.BackupProjectFilePath;
            BackupManager.PartnerAddress = _configuration.GetBackupPartnerAddress();
            BackupManager.Enabled = _configuration.IsBackupEnabled;
        }

        /// <summary>
        /// Resolves the static file server by its key and starts it only when hosting is enabled
        /// and PortConflict is false. Hosting that is disabled is skipped silently; an enabled one
        /// with a conflict gives a user notification and stays stopped.
        /// </summary>
        private void InitializeStaticFileWebserver()
        {
            _staticFileWebServer = IoC.Get<string, IWebHostBuilderIntegration>("StaticFileWebserver");
            if (_configuration.IsStaticFileHostingEnabled && !PortConflict)
            {
                // The host is started with an argument array holding one empty string;
                // HandleConfigurationChanged starts it the same way.
                _staticFileWebServer.Start(new[] { "" });
            }
            else
            {
                if (_configuration.IsStaticFileHostingEnabled && PortConflict)
                {
                    _notify.Error("The static file webserver can not use the same port as any other webserver. Please avoid port 5001 and 5000 since they may be used by the REST API.");
                }
            }
        }

        /// <summary>
        /// Sets up the REST API host and the HttpServer with its handlers, then starts the
        /// HttpServer when the web server is enabled. Engine, ShowFileManager, MediaManager,
        /// BackupManager and PathHelper must already be set, because the handlers take them here.
        /// </summary>
        private void InitializeHttpServer()
        {
            _webApi = IoC.Get<string, IWebHostBuilderIntegration>("RestApi");
            if (_configuration.IsWebserverEnabled && !PortConflict)
            {
                _webApi.Start(new[] { "" });
            }
            else
            {
                if (_configuration.IsWebserverEnabled && PortConflict)
                {
                    // A port conflict is both logged and sent to the user as a notification; the
                    // HttpServer below is still built.
                    _log.Error("REST API port (5001) is already in use by the Sympholight web server. REST API disabled.");
                    _notify.Error("REST API port (5001) is already in use by the Sympholight web server. REST API disabled.");
                }
            }
            
            IPAddress address;
            // An address that does not parse falls back to 0.0.0.0. A port of zero or below falls
            // back to 8081, so 0 and -1 give 8081 and 8080 stays 8080.
            WebServer = new HttpServer(_userAuthorization)
            {
                NetworkInterface = IPAddress.TryParse(_configuration.WebserverIpAddress, out address) ? _configuration.WebserverIpAddress : "0.0.0.0",
                Port = _configuration.WebserverPort <= 0 ? 8081 : _configuration.WebserverPort,
                Realm = "e:cue Sympholight Web Server"
            };
            // A user is added only when a password is set, and an empty username becomes "admin".
            if (!string.IsNullOrEmpty(_configuration.Password))
            {
                WebServer.AddUser(!string.IsNullOrEmpty(_configuration.Username) ? _configuration.Username : "admin", _configuration.Password);
            }

            // add handlers to webserver
            var actionPadHandler2 = new ActionPad2Handler(((EngineCore)this.Engine).RuntimeContent, MediaManager, ShowFileManager, PathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.CommonData, Torverex.Contracts.Internal.VersionedPath.None, "GuiEditor"));
            WebServer.AddHandler(new ActionPadHandler());
            WebServer.AddHandler(actionPadHandler2);
            WebServer.AddHandler(new UpnPServiceHandler(((EngineCore)this.Engine).RuntimeContent));
            WebServer.AddHandler(new ShowUploadHandler(ShowFileManager, MediaManager, SynchronizationTarget, PathHelper, BackupManager));

            FileSystemHandler logfileHandler = null;
            string folder = _logDirectory;

            // Minipad and Scorpion hardware keep logs under a fixed folder instead of
            // _logDirectory.
            if (_hardwareBase == SympholightHardwareBase.Minipad || _hardwareBase == SympholightHardwareBase.Scorpion)
            {
                folder = "/mnt/data/logs";
            }

            // The log handler is created only if the folder exists; otherwise logfileHandler stays
            // null and is passed as null to the admin UI and the main handler.
            if (Directory.Exists(folder))
            {
                logfileHandler = new FileSystemHandler(folder, "/logs/", true, true, "application/octet-stream");
                WebServer.AddHandler(logfileHandler);
            }

            InitializeAdministrativeWebUi(logfileHandler);
            WebServer.AddHandler(AdministrativeWebUi);

            // The third-party licenses folder is served only when the path is set and exists.
            if (!string.IsNullOrEmpty(PlatformFeatures.ThirdPartyLicensesDocumentPath) && Directory.Exists(PlatformFeatures.ThirdPartyLicensesDocumentPath))
            {
                WebServer.AddHandler(new FileSystemHandler(PlatformFeatures.ThirdPartyLicensesDocumentPath, "/ThirdPartyLicenses/", false, true, "text/plain"));
            }

            // The main handler is added after the specific handlers and receives the ActionPad2
            // handler, the admin UI and the log handler.
            WebServer.AddHandler(new HttpMainHandler(actionPadHandler2, AdministrativeWebUi, logfileHandler, ENetSympholightDataProvider, PlatformFeatures));

            // The URL ACL is checked before the start. An HttpException at start is logged and not
            // rethrown, so initialization goes on without the web server.
            if (_configuration.IsWebserverEnabled)
            {
                HttpServerConfigHelper.EnsureValidUrlAcl(_configuration);
                try
                {
                    WebServer.Start();
                }
                catch (HttpException ex)
                {
                    _log.Error("Unable to start the web server.", ex);
                }
            }
        }

        /// <summary>
        /// Registers three initializers with the design-time content, one each for blended color,
        /// intensity and RGBW effects. Each sets the blend mode property of its effect class to the
        /// matching normal blend method type.
        /// </summary>
        private void InitializeBlendMethods()
        {
            var colorEffectsInitializer = new ClassBasedDesignTimeContentObjectInitializer(BlendedColorEffect.Class);
            colorEffectsInitializer.AddPropertyInitializer(
                BlendedEffect.PropertyNameBlendmode,
                new DesignTimeContentObjectPropertyInitializer(NormalColorBlendMethod.Type));
            _modelLifetimeManager.DesignTimeContent.RegisterInitializer(colorEffectsInitializer);

            var intensityEffectsInitializer =
                new ClassBasedDesignTimeContentObjectInitializer(BlendedIntensityEffect.Class);
            intensityEffectsInitializer.AddPropertyInitializer(
                BlendedEffect.PropertyNameBlendmode,
                new DesignTimeContentObjectPropertyInitializer(NormalIntensityBlendMethod.Type));
            _modelLifetimeManager.DesignTimeContent.RegisterInitializer(intensityEffectsInitializer);

            var rgbwEffectsInitializer = new ClassBasedDesignTimeContentObjectInitializer(BlendedRgbwEffect.Class);
            rgbwEffectsInitializer.AddPropertyInitializer(
                BlendedEffect.PropertyNameBlendmode,
                new DesignTimeContentObjectPropertyInitializer(NormalRgbwBlendMethod.Type));
            _modelLifetimeManager.DesignTimeContent.RegisterInitializer(rgbwEffectsInitializer);
        }

        /// <summary>
        /// Returns a new list with the DMX RGB converter at index 0, followed by one generic
        /// converter per generic color profile. A profile equal to ProPhotoColorProfile.Profile is
        /// skipped; for example, three generic profiles including that one give three converters in
        /// total.
        /// </summary>
        private static List<IConverter<ProPhotoColor>> InitColorConverter()
        {
            var colorConverters = new List<IConverter<ProPhotoColor>>() { DmxRgbColorConverter.Instance };

            foreach (var colorProfile in ColorDefaults.GenericColorProfiles)
            {
                if (colorProfile != ProPhotoColorProfile.Profile)
                {
                    colorConverters.Add(new GenericColorConverter(colorProfile));
                }
            }

            return colorConverters;
        }

        /// <summary>
        /// Returns a new list holding a single DMX RGBW converter built on the generic RGBW
        /// profile.
        /// </summary>
        private static List<IConverter<RgbwColor>> InitRgbwConverter()
        {
            var rgbwConverters = new List<IConverter<RgbwColor>>();
            rgbwConverters.Add(
                new DmxRgbwColorConverter(ColorDefaults.GenericRgbwProfile));
            return rgbwConverters;
        }
    }
}
