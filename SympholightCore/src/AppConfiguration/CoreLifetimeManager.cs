/*
 * Holds the core's shared services and settings for the lifetime of one running instance. The
 * constructor stores the injected repositories, managers and providers in fields and properties.
 * It clamps the configured range of rendered functions per core and sizes six value buffer pools
 * from the clamped maximum. It also builds the date-time provider and the location library, then
 * reads the instance id from a small file in local data, or creates and writes one. Dispose runs
 * Deinitialize once and then disposes the platform features. ExecuteCustomRuntimeHandlers polls
 * the custom runtime controls and collects those that ask for the frontend, which
 * CallFrontendFromCustomRuntimeHandlers later hands the frontend to, so it must run first.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;

using Autofac;

using Torverex.Base.Data;
using Torverex.Base.Utils;

using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.KeyValueStore;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Contracts.Internal.Utils;
using IPathHelper = Torverex.Contracts.Internal.IPathHelper;

using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;

using Torverex.Scripting.Compatibility;

using Torverex.DistributedData.NetFramework;

using Torverex.OldRenderEngine;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Sequencer.LiveModel;
using Torverex.OldRenderEngine.Repository;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.TestingTool;

using Torverex.Sympholight.Rdm;

using Torverex.VideoInput;
using Torverex.VideoInput.Contracts.DeviceManagement;
using Torverex.VideoInput.Contracts;

using Torverex.Contracts.Internal.Threading;
using Torverex.Contracts.Internal.Engine;

using Torverex.Contracts.Rdm;

using Torverex.Contracts.Internal.RdmCommand;

using Torverex.Contracts.Internal.Controllers.Temperature;

using Torverex.Devices;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Contracts.Internal.Interfaces.EBus;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;

using Torverex.Devices.DataCollection;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Interfaces.SymplTrace;

using Torverex.Sympholight.Rdm;

using Torverex.Devices.Repository;
using Torverex.Devices.Rdm.Model;

using SympholightCore.AppConfiguration.Locations;
using SympholightCore.Http.WebUi;
using SympholightCore.Http.Core;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Rdm.Engine;
using SympholightCore.ShowManagement.Persistence;

using SympholightCore.ContentModel;
using SympholightCore.Arrangement;
using SympholightCore.DaliSL;
using SympholightCore.Modbus;
using SympholightCore.Scripting.Management;



using log4net;

using SympholightCore.ActionPad;
using SympholightCore.Cache;
using SympholightCore.Backup;

#endregion

namespace SympholightCore.AppConfiguration
{
    public sealed partial class CoreLifetimeManager : IDisposable
    {
        // sinnvolle untere Grenze der vom Core anzufordenden Functions
        private const int MinimumAcceptableFunctionsPerCore = 64;
        // sinnvolle obere Grenze der vom Core anzufordenden Functions
        private const int MaximumAcceptableFunctionsPerCore = 8192;


        /// <summary>
        /// The logger name is "Core" in both this and the next line; only the log4net repository
        /// differs ("Log" here, "Notify" below), so the two streams can be configured and routed
        /// separately.
        /// </summary>
        private readonly ILog _log = LogManager.GetLogger("Log", "Core");
        private readonly ILog _notify = LogManager.GetLogger("Notify", "Core");

        /// <summary>
        /// Read for the functions-per-core limits in the constructor; GetInstanceId's result is
        /// also written back into this same object.
        /// </summary>
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly ModelLifetimeManager _modelLifetimeManager;
        private readonly SympholightHardwareBase _hardwareBase;
        private readonly IRdm _rdm;
        private readonly IRdmCommandBuilder _rdmCommandBuilder;
        private readonly IRdmCommandTemplateLibraryManager _rdmCommandTemplateLibraryManager;
        /// <summary>
        /// Stored from the constructor argument and never reassigned, because the field is
        /// readonly.
        /// </summary>
        public readonly IDmxUniverseMerger _dmxUniverseMerger;
        private readonly IUserAuthorization _userAuthorization;
        private readonly IEditableModel _showSettingsModel;
        private readonly ILiveDevicesShowTopologyObserver _devicesObserver;
        private readonly string _logDirectory;
        /// <summary>
        /// Clamped copy of the configured minimum; it is never below
        /// MinimumAcceptableFunctionsPerCore.
        /// </summary>
        private readonly int _minimumRenderedFunctionsPerCore;
        /// <summary>
        /// Clamped copy of the configured maximum; it is never below the clamped minimum before the
        /// cap, and never above MaximumAcceptableFunctionsPerCore.
        /// </summary>
        private readonly int _maximumRenderedFunctionsPerCore;
        private readonly FadeTimeValidator _fadeTimeValidator;

        /// <summary>
        /// ExecuteCustomRuntimeHandlers polls these controls in list order.
        /// </summary>
        private readonly List<IRuntimeControl> _customRuntimeControls = new List<IRuntimeControl>();
        private readonly ISystemDeviceTypeRegistration _systemDeviceTypeRegistration;
        private readonly IEnumerable<IModuleManagement> _modules;

        private IDistributedLightingSystem _distributedLightingSystem;
        private bool _initialized;
        private ILifetimeScope _backupScope;
        private IWebHostBuilderIntegration _webApi;
        private IWebHostBuilderIntegration _staticFileWebServer;

        private ControllerRepositorySystemModelObserver _controllerObserver;
        private FixtureRepositorySystemModelObserver _fixtureObserver;
        private LayoutRepositoryLayoutModelObserver _layoutObserver;
        private FixtureRepositoryLayoutModelObserver _layoutFixtureObserver;
        private EffectRepositoryContentObserver _contentObserver;
        private RdmDeviceRepositoryModelObserver _rdmDeviceObserver;
        private SympholightWebApi.Startup stub;
        private Torverex.VideoInput.VideoInputModule stub2;
        private Torverex.DistributedData.NetFramework.DataHubClient stub3;

        /// <summary>
        /// Guard that makes the body of Dispose(bool) run at most once.
        /// </summary>
        private bool _isDisposed;

        public CommandLineOptions CommandLineOptions { get; } = new CommandLineOptions();

        public CoreLifetimeManager(
            ISympholightConfigurationInternal configuration,
            ModelLifetimeManager modelLifetimeManager,
            IPathHelper pathHelper,
            ISynchronizationTarget synchronizationTarget,
            IPlatformInformation platformInformation,
            IDevicesManager devicesManager,
            SympholightRdmManager sympholightRdmManager,
            RdmModelManager rdmModelManager,
            IPlatformFeatures platformFeatures,
            WorkflowScheduler workflowScheduler,
            RuntimeWorkflowModel runtimeWorkflowModel,
            IPersistentWorkflowTemplateImporter workflowTemplateImporter,
            IRdm rdm,
            IRdmCommandBuilder rdmCommandBuilder,
            IRdmCommandTemplateLibraryManager rdmCommandTemplateLibraryManager,
            IDmxUniverseMerger dmxUniverseMerger,
            DmxInterfaceMap dmxInterfaceMap,
            IUserAuthorization userAuthorization,
            MediaManager mediaManager,
            ISettingsContainer showSettingsContainer,
            ILiveDevicesShowTopologyObserver liveDevicesObserver,
            IRemoteInstanceManager remoteInstanceManager,
            IENetSympholightDataProvider eNetSympholightDataProvider,
            IDataCollector dataCollector,
            IEngineCoreInternal engine,
            ISystemDeviceTypeRegistration systemDeviceTypeRegistration,
            IDirectXCapsUi directXCapsUi,
            IDmxInterfaceRepository dmxInterfaceRepository,
            IAnalogIoInterfaceRepository analogIoInterfaceRepository,
            IRelayInterfaceRepository relayInterfaceRepository,
            IEBusInterfaceRepository eBusInterfaceRepository,
            ISerialInterfaceRepository serialInterfaceRepository,
            IDigitalInputInterfaceRepository digitalInputInterfaceRepository,
            IDaliInterfaceRepository daliInterfaceRepository,
            ISymplTraceInterfaceRepository symplTraceInterfaceRepository,
            IControllerTemperatureProvider controllerTemperatureProvider,
            IModbusTcpInterfaceRepository modbusTcpInterfaceRepository,
            IModbusSerialInterfaceRepository modbusSerialInterfaceRepository,
            IENetManager enetManager,
            ISettingsContainer showSettingsModel,
            IVideoSourceCaptureDeviceBusInterface videoSourceCaptureDeviceBusInterface,
            IVideoSourceInterfaceTypes videoSourceInterfaceTypes,
            DmxDispatcher dmxDispatcher,
            IEnumerable<IModuleManagement> modules,
            FunctionalInterfaceProvider functionalInterfaceProvider,
            SystemModelObservers systemModelObservers)
        {
            // This is the only argument that is checked up front. A null platformInformation or
            // modelLifetimeManager would fail later in the constructor, when one of its members is
            // read.
            if (userAuthorization is null) throw new ArgumentNullException(nameof(userAuthorization));

            _modules = modules;
            _configuration = configuration;
            _modelLifetimeManager = modelLifetimeManager;
            // The hardware base is copied once here; the DateTimeProvider choice below reads it
            // again from platformInformation.
            _hardwareBase = platformInformation.HardwareBase;
            _rdm = rdm;
            _rdmCommandBuilder = rdmCommandBuilder;
            _rdmCommandTemplateLibraryManager = rdmCommandTemplateLibraryManager;
            _dmxUniverseMerger = dmxUniverseMerger;
            DmxInterfaceMap = dmxInterfaceMap;
            _userAuthorization = userAuthorization;
            // The cast means the container passed as showSettingsModel must also implement
            // IEditableModel, or the constructor throws InvalidCastException. It is a separate
            // argument from showSettingsContainer, which is stored uncast in
            // ShowSettingsContainer.
            _showSettingsModel = (IEditableModel) showSettingsModel;

            PathHelper = pathHelper;
            SynchronizationTarget = synchronizationTarget;
            _logDirectory = platformInformation.LogDirectory;
            DevicesManager = devicesManager;
            SympholightRdmManager = sympholightRdmManager;
            RdmModelManager = rdmModelManager;
            WorkflowScheduler = workflowScheduler;
            RuntimeWorkflowModel = runtimeWorkflowModel;
            WorkflowTemplateImporter = workflowTemplateImporter;
            MediaManager = mediaManager;
            _devicesObserver = liveDevicesObserver;
            RemoteInstanceManager = remoteInstanceManager;
            ENetSympholightDataProvider = eNetSympholightDataProvider;
            DataCollector = dataCollector;
            Engine = engine;
            DirectXCapsUi = directXCapsUi;
            DmxInterfaceRepository = dmxInterfaceRepository;
            AnalogIoInterfaceRepository = analogIoInterfaceRepository;
            RelayInterfaceRepository = relayInterfaceRepository;
            EBusInterfaceRepository = eBusInterfaceRepository;
            SerialInterfaceRepository = serialInterfaceRepository;
            DigitalInputInterfaceRepository = digitalInputInterfaceRepository;
            DaliInterfaceRepository = daliInterfaceRepository;
            SymplTraceInterfaceRepository = symplTraceInterfaceRepository;
            ModbusTcpInterfaceRepository = modbusTcpInterfaceRepository;
            ModbusSerialInterfaceRepository = modbusSerialInterfaceRepository;
            ControllerTemperatureProvider = controllerTemperatureProvider;
            ENetManager = enetManager;
            VideoSourceCaptureDeviceBusInterface = videoSourceCaptureDeviceBusInterface;
            VideoSourceInterfaceTypes = videoSourceInterfaceTypes;
            DmxDispatcher = dmxDispatcher;
            FunctionalInterfaceProvider = functionalInterfaceProvider;
            SystemModelObservers = systemModelObservers;
            // Only a lower bound applies here. For example, a configured 16 becomes 64, while 200
            // stays 200. A configured 10000 also stays 10000, because no upper cap is put on the
            // minimum.
            _minimumRenderedFunctionsPerCore = Math.Max(_configuration.MinimumRenderedFunctionsPerCore, MinimumAcceptableFunctionsPerCore);
            // The maximum is first raised to at least the clamped minimum and then capped at 8192.
            // With a minimum of 64, a configured 32 gives 64, 1000 gives 1000 and 20000 gives
            // 8192. With a minimum of 10000, the cap still yields 8192, so the stored minimum can
            // exceed the maximum.
            _maximumRenderedFunctionsPerCore = Math.Min(Math.Max(_configuration.MaximumRenderedFunctionsPerCore, _minimumRenderedFunctionsPerCore), MaximumAcceptableFunctionsPerCore);

            // The validator is built on the model manager's design-time content, which must
            // already be available when this constructor runs.
            _fadeTimeValidator = new FadeTimeValidator(modelLifetimeManager.DesignTimeContent);

            ShowSettingsContainer = showSettingsContainer;

            // create managers for color rendering
            ColorBufferManager = new ValueBufferManager<ProPhotoColor>(_maximumRenderedFunctionsPerCore);
            // All six pools take _maximumRenderedFunctionsPerCore, so they must be created after
            // the clamping above. A change to the clamp changes the size of every pool.
            IntensityBufferManager = new ValueBufferManager<HdrIntensity>(_maximumRenderedFunctionsPerCore);
            RgbwBufferManager = new ValueBufferManager<RgbwColor>(_maximumRenderedFunctionsPerCore);

            // create managers for value rendering
            DmxChannelBufferManager = new ValueBufferManager<byte>(_maximumRenderedFunctionsPerCore);
            IntBufferManager = new ValueBufferManager<int>(_maximumRenderedFunctionsPerCore);
            DoubleBufferManager = new ValueBufferManager<double>(_maximumRenderedFunctionsPerCore);

            // The second argument is true only on the X10301 and X10302 hardware bases, and false
            // on every other platform.
            DateTimeProvider = new DateTimeProvider(configuration, platformInformation.HardwareBase == SympholightHardwareBase.X10301 ||
                                                                   platformInformation.HardwareBase == SympholightHardwareBase.X10302);
            _systemDeviceTypeRegistration = systemDeviceTypeRegistration;

            // This runs before the path is looked up and the library is loaded, so LocationLibrary
            // reads the file only after this update step.
            PathHelper.UpdateSettingsFile("LocationLibrary.xml");
            // The file is looked up under the Settings root with VersionedPath.Included, unlike
            // the instance id, which uses an unversioned path.
            string locationLibraryFilePath = PathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.Settings, Torverex.Contracts.Internal.VersionedPath.Included, "LocationLibrary.xml");
            // Loaded eagerly in the constructor; the property is get-only, so the instance cannot
            // be replaced afterwards.
            LocationLibrary = new Locations.LocationLibrary(locationLibraryFilePath);

            PlatformFeatures = platformFeatures;

            // set the InstanceId to the one read from configuration
            configuration.InstanceId = GetInstanceId(pathHelper);
        }

        public void Dispose()
        {
            // Forwards with disposing set to true; a second call does nothing because _isDisposed
            // is already set.
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Every call after the first skips the teardown.
            if (!_isDisposed)
            {
                if (disposing)
                {
                    // Deinitialize runs while PlatformFeatures is still undisposed.
                    // PlatformFeatures is disposed only if its runtime object implements
                    // IDisposable; otherwise the null-conditional call skips it.
                    Deinitialize();
                    (PlatformFeatures as IDisposable)?.Dispose();
                }
                // The flag is set whether or not disposing was true.
                _isDisposed = true;
            }
        }

        public ISettingsContainer ShowSettingsContainer { get; }

        public LocationLibrary LocationLibrary { get; }

        internal IPlatformFeatures PlatformFeatures { get; }

        public IPathHelper PathHelper { get; }
        public DateTimeProvider DateTimeProvider { get; }
        public ISynchronizationTarget SynchronizationTarget { get; }

        /// <summary>
        /// Assigned once in the constructor; the private setter lets only this class replace it.
        /// </summary>
        public IRemoteInstanceManager RemoteInstanceManager { get; private set; }

        /// <summary>
        /// Public setter, so code outside this class can swap the map after construction.
        /// </summary>
        public DmxInterfaceMap DmxInterfaceMap { get; set; }
        public IDirectXCapsUi DirectXCapsUi { get; private set; }
        public IEngineCoreInternal Engine { get; private set; }

        public IENetManager ENetManager { get; private set; }
        public IVideoSourceCaptureDeviceBusInterface VideoSourceCaptureDeviceBusInterface { get; }
        public IVideoSourceInterfaceTypes VideoSourceInterfaceTypes { get;}
        public IENetSympholightDataProvider ENetSympholightDataProvider { get; }
        /// <summary>
        /// This and the other manager properties with private setters that the constructor leaves
        /// alone hold null until some code in this class assigns them.
        /// </summary>
        public SymplTraceRepository SymplTraceRepository { get; private set; }
        public SympholightRdmManager SympholightRdmManager { get; private set; }
        public ExternalDaliManager SympholightDaliManager { get; private set; }
        public ExternalModbusManager SympholightModbusManager { get; private set; }
        public FunctionalInterfaceProvider FunctionalInterfaceProvider { get; }
        public SystemModelObservers SystemModelObservers { get; }
        public LayoutManager LayoutManager { get; private set; }
        /// <summary>
        /// Public setter; the constructor does not assign it, so it is null until a caller sets it.
        /// </summary>
        public IShowFileManager ShowFileManager { get; set; }
        public HttpServer WebServer { get; private set; }

        public IDevicesManager DevicesManager { get; private set; }

        public MediaManager MediaManager { get; }
        public TiUsbManager TiUsbManager { get; private set; }
        /// <summary>
        /// Not set by the constructor; it stays null until this class assigns it.
        /// </summary>
        public DmxRenderer DmxRenderer { get; private set; }
        public DmxDispatcher DmxDispatcher { get; private set; }
        public TestingToolDmxRenderer TestingToolDmxRenderer { get; private set; }
        public ContentRenderPipeline OutputPipeline { get; private set; }
        public ContentRenderPipeline SetupPipeline { get; private set; }
        public LiveModelSequencer OutputSequencer { get; private set; }
        public ScriptManager ScriptManager { get; private set; }
        public ActionPadLibrary ActionPadLibrary { get; private set; }

        // managed buffer pools for color rendering
        public IValueBufferManager<ProPhotoColor> ColorBufferManager { get; }
        /// <summary>
        /// Created in the constructor with the clamped maximum, like the other pools in this group.
        /// </summary>
        public IValueBufferManager<HdrIntensity> IntensityBufferManager { get; }
        public IValueBufferManager<RgbwColor> RgbwBufferManager { get; }

        // managed buffer pools for value rendering
        public IValueBufferManager<byte> DmxChannelBufferManager { get; }
        /// <summary>
        /// Created in the constructor with the same clamped maximum as the color pools.
        /// </summary>
        public IValueBufferManager<int> IntBufferManager { get; }
        public IValueBufferManager<double> DoubleBufferManager { get; }

        public ContentModelObserver ContentModelObserver { get; private set; }

        /// <summary>
        /// The constructor takes it from the controllerTemperatureProvider argument.
        /// </summary>
        internal IControllerTemperatureProvider ControllerTemperatureProvider { get; private set; }

        public DaliEngineModule DaliEngineModule { get; private set; }

        /// <summary>
        /// The constructor takes it from the rdmModelManager argument.
        /// </summary>
        internal RdmModelManager RdmModelManager { get; private set; }

        /// <summary>
        /// The constructor sets this and the following interface repositories directly from their
        /// matching arguments. CacheManager, AdministrativeWebUi, BackupManager and PackageManager
        /// are not set there.
        /// </summary>
        internal IDmxInterfaceRepository DmxInterfaceRepository { get; private set; }
        internal IAnalogIoInterfaceRepository AnalogIoInterfaceRepository { get; private set; }
        internal IRelayInterfaceRepository RelayInterfaceRepository { get; private set; }
        internal IEBusInterfaceRepository EBusInterfaceRepository { get; private set; }
        internal ISerialInterfaceRepository SerialInterfaceRepository { get; private set; }
        internal IDigitalInputInterfaceRepository DigitalInputInterfaceRepository { get; private set; }
        internal IDaliInterfaceRepository DaliInterfaceRepository { get; private set; }
        internal IModbusTcpInterfaceRepository ModbusTcpInterfaceRepository { get; private set; }
        internal IModbusSerialInterfaceRepository ModbusSerialInterfaceRepository { get; private set; }
        internal ISymplTraceInterfaceRepository SymplTraceInterfaceRepository { get; private set; }
        internal CacheManager CacheManager { get; private set; }
        internal AdministrativeWebUi AdministrativeWebUi { get; private set; }
        public IBackupManager BackupManager { get; private set; }
        internal PackageManager PackageManager { get; private set; }

        internal ChannelGroupSpecsManager ChannelGroupsManager { get; private set; }

        /// <summary>
        /// The constructor takes it from the runtimeWorkflowModel argument.
        /// </summary>
        internal RuntimeWorkflowModel RuntimeWorkflowModel { get; private set; }

        internal WorkflowScheduler WorkflowScheduler { get; private set; }

        /// <summary>
        /// Get-only; the value comes from the workflowTemplateImporter argument.
        /// </summary>
        public IPersistentWorkflowTemplateImporter WorkflowTemplateImporter { get; }

        internal WorkflowRuntimeUpdater WorkflowRuntimeUpdater { get; private set; }

        internal UdpClientManager UdpClientManager { get; private set; }

        internal RdmObserverBlockUpdaterManager RdmObserverBlockUpdaterManager { get; private set; }

        public PersistentLayoutModelReader PersistentLayoutModelReader { get; private set; }

        public IDataCollector DataCollector { get; private set; }

        /// <summary>
        /// Not set by the constructor.
        /// </summary>
        internal IRepositoryContainer RepositoryContainer { get; private set; }

        /// <summary>
        /// Returns a stable id for this machine's installation. It reads the "id" file under
        /// LocalData/config, decodes 32 hex characters into a Guid, and otherwise creates a new
        /// Guid and tries to save it. No exception escapes: every file error is swallowed, and the
        /// caller still gets a usable id.
        /// </summary>
        public static Guid GetInstanceId(IPathHelper pathHelper)
        {
            // Guid.Empty is only a starting value. Every path through the method replaces it, with
            // either the decoded id or a new one.
            var inst = Guid.Empty;
            // Stays false on a missing file, a wrong length or bad hex, and each of these leads to
            // a freshly generated id.
            bool instanceIdExists = false;

            // We have to use a version independend path so no InstanceHandled needed
            var path = pathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.LocalData, Torverex.Contracts.Internal.VersionedPath.None, "config");

            // Any failure in this block, such as FileNotFoundException on the first run or
            // FormatException on non-hex text, falls through to regeneration.
            try
            {
                // Creating the folder here means the write below can succeed on a first run; if
                // the folder already exists, the call does nothing.
                Directory.CreateDirectory(path);
                var asciiText = File.ReadAllText(Path.Combine(path, "id"), Encoding.ASCII);
                if (asciiText.Length == 32)
                {
                    // The byte order matches Guid.ToByteArray used when writing, so reading back
                    // the written text gives the same Guid.
                    inst = new Guid(StringToByteArray(asciiText));
                    instanceIdExists = true;
                }
            }
            catch (Exception)
            {
            }

            // Reached on a first run and on any unreadable or malformed file.
            if (!instanceIdExists)
            {
                // The new id is returned even if the write below fails. In that case the next
                // start, finding no valid file, generates a different id.
                inst = Guid.NewGuid();
                try
                {
                    // BitConverter.ToString yields pairs joined by dashes, such as bytes 0x0A and
                    // 0xFF giving "0A-FF". Removing the dashes gives "0AFF", so 16 bytes become 32
                    // uppercase hex characters.
                    var asciiText = BitConverter.ToString(inst.ToByteArray()).Replace("-", string.Empty);
                    File.WriteAllText(Path.Combine(path, "id"), asciiText, Encoding.ASCII);
                }
                catch (Exception)
                {
                }
            }

            return inst;
        }

        /// <summary>
        /// Turns the hex text written by GetInstanceId (two hex digits a byte) back into bytes.
        /// </summary>
        private static byte[] StringToByteArray(string hex)
        {
            // The byte count is half the text length, and an odd trailing character is dropped.
            // GetInstanceId only passes 32 characters, which gives 16 bytes.
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each pair is parsed in base 16, so "7F" becomes 127; a non-hex pair throws
                // FormatException.
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Recomputed on every read, since it is an expression-bodied property that calls
        /// IsPortConflictExisting each time.
        /// </summary>
        public bool PortConflict => IsPortConflictExisting();

        /// <summary>
        /// Polls every custom runtime control in list order and combines their answers.
        /// StopInstance ends the loop at once. CallFrontend is reported if any control asked for
        /// the frontend and none asked to stop. Otherwise the result is ContinueAsUsual.
        /// </summary>
        internal RuntimeControlResult ExecuteCustomRuntimeHandlers(out int returnCode)
        {
            // Stays 0 unless some control reports a nonzero code.
            returnCode = 0;
            for (int i = 0; i < _customRuntimeControls.Count; ++i)
            {                
                // For example, if codes 3, 0 and 5 arrive in that order, returnCode ends as 5,
                // because zero never overwrites and a later nonzero code does.
                var r = _customRuntimeControls[i].PerformRuntimeRelevantAction(out var dc);
                if (dc != 0)
                {
                    //immer letzter wert wird gewinnen
                    returnCode = dc;
                }
                // The control is recorded for CallFrontendFromCustomRuntimeHandlers, and the loop
                // goes on, so a later control can still request a stop. The list is not cleared in
                // this method, so entries added by earlier calls remain in it.
                if (r == RuntimeControlResult.CallFrontend)
                {
                    //nicht returnen, behandle frotendpflichtige später weiter, abfackeln wenns welche gab
                    _customRuntimeControlsWithFrontendNotification.Add(_customRuntimeControls[i]);
                    continue;
                }

                // Returns before the remaining controls run. returnCode then holds the last
                // nonzero code seen up to this control.
                if (r == RuntimeControlResult.StopInstance)
                {
                    //von allen stop am wichtigsten
                    return RuntimeControlResult.StopInstance;
                }              
            }
            // Also true when the list still holds controls from an earlier call, even if none
            // asked for the frontend this time.
            if(_customRuntimeControlsWithFrontendNotification.Count > 0)
                return RuntimeControlResult.CallFrontend;


            return RuntimeControlResult.ContinueAsUsual;
        }
        /// <summary>
        /// Shared between ExecuteCustomRuntimeHandlers, which fills it, and
        /// CallFrontendFromCustomRuntimeHandlers, which reads it.
        /// </summary>
        private readonly List<IRuntimeControl> _customRuntimeControlsWithFrontendNotification = new List<IRuntimeControl>();

        /// <summary>
        /// Forwarding des Frontend-Managers an die Devices die seine Funktionalität brauchen
        /// </summary>
        internal void CallFrontendFromCustomRuntimeHandlers(ISympholightFrontend frontend)
        {
            // A null frontend is rejected before any control is called.
            if (frontend == null) throw new ArgumentNullException(nameof(frontend));
           
            // Controls are called in the order they were recorded, and a control recorded twice is
            // called twice.
            for (int i = 0; i < _customRuntimeControlsWithFrontendNotification.Count; ++i)
            {              
                // An exception from one control stops the loop, and the controls after it are not
                // called.
                _customRuntimeControlsWithFrontendNotification[i].PerformFrontendAction(frontend);
            }
        }
    }
}
