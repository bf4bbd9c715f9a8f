/*
 * Publishes a live snapshot of system status onto the output ports of a workflow block. It
 * combines two update paths: event handlers react to configuration, license, mute, interface,
 * live-device and network-address changes, and a timer callback polls frame rate, uptime, CPU,
 * memory, show and sequence data about once per second. The constructor subscribes each handler
 * and then calls most of them once, so their ports hold values before any event arrives. OnDestroy
 * removes the same subscriptions. RunInternal does no work, because every output is pushed by the
 * owner through SetValueFromOwner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Utils;
using Torverex.Base.Utils.CustomAttributes;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Network;
using Torverex.OldRenderEngine.Engine.Core;
using SympholightCore.ShowManagement.Persistence;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Runtime side of the system status block; it owns only output ports and the services it reads
    /// from, all injected by its factory except the protection service.
    /// </summary>
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2101:MethodMustNotContainMoreLinesThan", Justification = "Cannot validate number of state transitions.")]
    internal sealed class SystemStatusRuntimeBlock : RuntimeBlock
    {
        #region local variables

        private readonly RuntimeDataPort<string> _deviceNamePort;
        private readonly RuntimeDataPort<string> _licenseLevelPort;
        private readonly RuntimeDataPort<bool> _isMutedPort;
        private readonly RuntimeDataPort<double> _engineFpsPort;
        private readonly RuntimeDataPort<long> _upTimePort;
        private readonly RuntimeDataPort<double> _cpuLoadPort;
        private readonly RuntimeDataPort<double> _memoryUsagePort;
        private readonly RuntimeDataPort<string> _activeNetworksPort;
        private readonly RuntimeDataPort<string> _showNamePort;
        private readonly RuntimeDataPort<string> _showSaveDatePort;
        private readonly RuntimeDataPort<long> _totalControllersPort;
        private readonly RuntimeDataPort<long> _onlineControllersPort;
        private readonly RuntimeDataPort<long> _offlineControllersPort;
        private readonly RuntimeDataPort<long> _sequencesTotalPort;
        private readonly RuntimeDataPort<long> _sequencesRunningPort;
        private readonly RuntimeDataPort<string> _lastOfflineControllerPort;
        private readonly RuntimeDataPort<string> _lastOnlineControllerPort;
        private readonly RuntimeDataPort<bool> _isBackupMasterPort;
        private readonly RuntimeDataPort<bool> _isBackupSlavePort;
        /// <summary>
        /// Resolved from the IoC container during field initialization, so it is available before
        /// the constructor body subscribes to it.
        /// </summary>
        private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly IDevicesManager _devicesManager;
        private readonly EngineCore _engineCore;
        /// <summary>
        /// Microsecond counter value taken when the factory was created; uptime is measured from
        /// this point.
        /// </summary>
        private readonly long _startupTimestamp;
        private readonly IPlatformFeatures _platformFeatures;
        private readonly IShowFileManager _showFileManager;
        private readonly RuntimeContent _runtimeContent;
        /// <summary>
        /// Microsecond time of the last timer pass that refreshed the polled ports; it starts at 0,
        /// so the first tick later than one second of counter time triggers a refresh.
        /// </summary>
        private long _lastTimerEvent;

        #endregion

        #region ctor

        public SystemStatusRuntimeBlock(
            RuntimeWorkflowModel owner,
            INotifyInitialized notifyInitialized,
            Guid blockId,
            object designTimeBlockIdentifier,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance,
            ISympholightConfigurationInternal configuration,
            SympholightHardwareBase hardwareBase,
            IDevicesManager devicesManager,
            EngineCore engineCore,
            long startupTimestamp,
            IPlatformFeatures platformFeatures,
            IShowFileManager showFileManager,
            RuntimeContent runtimeContent)
            : base(owner, notifyInitialized, SystemStatusBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _configuration = configuration;
            _devicesManager = devicesManager;
            _engineCore = engineCore;
            _startupTimestamp = startupTimestamp;
            _platformFeatures = platformFeatures;
            _showFileManager = showFileManager;
            _runtimeContent = runtimeContent;

            // get ports on our block
            _deviceNamePort = GetPort(SystemStatusBlock.DeviceName);
            // Model name and software version are written once below and never change, so their
            // ports are kept as locals instead of fields.
            var modelNamePort = GetPort(SystemStatusBlock.ModelName);
            var softwareVersionPort = GetPort(SystemStatusBlock.SoftwareVersion);
            _licenseLevelPort = GetPort(SystemStatusBlock.LicenseLevel);
            _isMutedPort = GetPort(SystemStatusBlock.IsMuted);
            _engineFpsPort = GetPort(SystemStatusBlock.EngineFps);
            _upTimePort = GetPort(SystemStatusBlock.UpTime);
            _cpuLoadPort = GetPort(SystemStatusBlock.CpuLoad);
            _memoryUsagePort = GetPort(SystemStatusBlock.MemoryUsage);
            _activeNetworksPort = GetPort(SystemStatusBlock.ActiveNetworks);
            _showNamePort = GetPort(SystemStatusBlock.ShowName);
            _showSaveDatePort = GetPort(SystemStatusBlock.ShowSaveDate);
            _totalControllersPort = GetPort(SystemStatusBlock.TotalControllers);
            _onlineControllersPort = GetPort(SystemStatusBlock.OnlineControllers);
            _offlineControllersPort = GetPort(SystemStatusBlock.OfflineControllers);
            _sequencesTotalPort = GetPort(SystemStatusBlock.SequencesTotal);
            _sequencesRunningPort = GetPort(SystemStatusBlock.SequencesRunning);
            _lastOfflineControllerPort = GetPort(SystemStatusBlock.LastOfflineController);
            _lastOnlineControllerPort = GetPort(SystemStatusBlock.LastOnlineController);
            _isBackupMasterPort = GetPort(SystemStatusBlock.IsBackupMaster);
            _isBackupSlavePort = GetPort(SystemStatusBlock.IsBackupSlave);

            // connect to configuration changes
            _configuration.PropertyChanged += HandleConfigurationPropertyChanged;
            // Priming call with an empty property name: the handler ignores the name and refreshes
            // all three configuration-driven ports, so they have values from the start.
            HandleConfigurationPropertyChanged(_configuration, new PropertyChangedEventArgs(string.Empty));

            // connect to license changes
            _protectionService.CurrentLicenseLevelChanged += HandleProtectionServiceCurrentLicenseLevelChanged;
            // The current level is passed as both old and new value; the handler reads only
            // NewValue.
            HandleProtectionServiceCurrentLicenseLevelChanged(
                _protectionService,
                new ValueChangedEventArgs<LicenseLevel>(_protectionService.LicenseLevel, _protectionService.LicenseLevel));

            // connect to mute changes
            _devicesManager.IsMutedChanged += HandleDevicesManagerIsMutedChanged;
            HandleDevicesManagerIsMutedChanged(_devicesManager, _devicesManager.IsMuted);

            // connect to interface changes
            _devicesManager.InterfacesChanged += HandleDevicesManagerInterfacesChanged;
            HandleDevicesManagerInterfacesChanged(_devicesManager, EventArgs.Empty);

            // hook up to live device changes
            _devicesManager.LiveDeviceAdded += HandleDevicesManagerLiveDeviceAdded;
            _devicesManager.LiveDeviceRemoved += HandleDevicesManagerLiveDeviceRemoved;

            // connect to network address changes
            NetworkInfo.Changed += HandleNetworkAddressChanged;
            // The block itself is passed as the sender, which the handler does not use; it reads
            // the adapter list directly.
            HandleNetworkAddressChanged(this, EventArgs.Empty);

            // set fixed ports
            switch (hardwareBase)
            {
                case SympholightHardwareBase.Desktop:
                    modelNamePort.SetValueFromOwner(this, "e:cue Sympholight Application");
                    break;
                case SympholightHardwareBase.Lce2:
                    modelNamePort.SetValueFromOwner(this, "e:cue LCE");
                    break;
                case SympholightHardwareBase.TestAdapterUi:
                    modelNamePort.SetValueFromOwner(this, "e:cue Sympholight Test Adapter UI");
                    break;
                case SympholightHardwareBase.Server:
                    modelNamePort.SetValueFromOwner(this, "e:cue Sympholight Server");
                    break;
                case SympholightHardwareBase.SymplCoreS:
                    modelNamePort.SetValueFromOwner(this, "e:cue SYMPL Core S");
                    break;
                case SympholightHardwareBase.SymplCoreM:
                    modelNamePort.SetValueFromOwner(this, "e:cue SYMPL Core M");
                    break;
            }

            // Indexing [0] requires the executing assembly to carry this attribute; without it the
            // constructor throws and the block cannot be created.
            var serviceReleaseVersionNumberAttribute = (ApplicationServiceReleaseVersionNumberAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(ApplicationServiceReleaseVersionNumberAttribute), false)[0];
            softwareVersionPort.SetValueFromOwner(this, Assembly.GetExecutingAssembly().GetName().Version.ToVersionString(serviceReleaseVersionNumberAttribute.ServiceReleaseNumber));
        }
        #endregion

        #region overrides

        /// <summary>
        /// Unsubscribes every handler added in the constructor; NetworkInfo.Changed is a static
        /// event, so without this the static event would keep the destroyed block reachable and
        /// still writing to its ports.
        /// </summary>
        protected override void OnDestroy()
        {
            _configuration.PropertyChanged -= HandleConfigurationPropertyChanged;
            _protectionService.CurrentLicenseLevelChanged -= HandleProtectionServiceCurrentLicenseLevelChanged;
            _devicesManager.IsMutedChanged -= HandleDevicesManagerIsMutedChanged;
            _devicesManager.InterfacesChanged -= HandleDevicesManagerInterfacesChanged;
            _devicesManager.LiveDeviceAdded -= HandleDevicesManagerLiveDeviceAdded;
            _devicesManager.LiveDeviceRemoved -= HandleDevicesManagerLiveDeviceRemoved;
            NetworkInfo.Changed -= HandleNetworkAddressChanged;
            base.OnDestroy();
        }

        /// <summary>
        /// No work on a run: the block has no inputs to react to, so it reports completion at once
        /// with nothing to wait for.
        /// </summary>
        protected override bool RunInternal(
           object initiator,
           object initiatorDescriptor,
           RuntimePort remoteInitiator,
           out List<RuntimeBlock> waitingForBlocks,
           ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;
            return true;
        }

        protected override void OnTimerElapsed(long eventTimeInMicros)
        {
            base.OnTimerElapsed(eventTimeInMicros);

            // Throttles the polling to spacing strictly greater than one second, e.g. with the
            // last pass at 5,000,000 µs a tick at 6,000,000 is skipped and one at 6,000,001 runs.
            if (_lastTimerEvent < eventTimeInMicros - 1000000)
            {
                _lastTimerEvent = eventTimeInMicros;

                _engineFpsPort.SetValueFromOwner(this, Math.Round(_engineCore.Fps, 2));
                // Integer division gives whole seconds, truncating, e.g. 90,500,000 µs since
                // startup yields 90.
                _upTimePort.SetValueFromOwner(this, (HighResolutionCounter.Microseconds - _startupTimestamp) / 1000000);
                // The load is divided by 100 to turn a percentage into a fraction rounded to four
                // places, e.g. 37.5 becomes 0.375.
                _cpuLoadPort.SetValueFromOwner(this, Math.Round(_platformFeatures.GetProcessorLoad() / 100d, 4));

                var totalMemory = _platformFeatures.GetTotalMemory();
                // Guards against division by zero; when no total is reported the memory port keeps
                // its previous value.
                if (totalMemory > 0)
                {
                    // Used fraction of memory, e.g. total 8000 and free 2000 gives (8000 - 2000) /
                    // 8000 = 0.75.
                    _memoryUsagePort.SetValueFromOwner(this, Math.Round((double)(totalMemory - _platformFeatures.GetFreeMemory()) / totalMemory, 4));
                }
                
                // Written only on change, so linked blocks are not notified every second with the
                // same value.
                if (_showFileManager.ShowName != _showNamePort.CurrentValue)
                {
                    _showNamePort.SetValueFromOwner(this, _showFileManager.ShowName);
                }

                // The invalid save date marker maps to an empty string; valid dates use a fixed
                // invariant-culture format so the text does not depend on system locale.
                var currentShowSaveDate = _showFileManager.ShowSaveTimestamp != ShowFileManager.InvalidSaveDate
                    ? _showFileManager.ShowSaveTimestamp.ToString("yyyy/MM/dd, HH:mm:ss", CultureInfo.InvariantCulture)
                    : string.Empty;

                if (currentShowSaveDate != _showSaveDatePort.CurrentValue)
                {
                    _showSaveDatePort.SetValueFromOwner(this, _showFileManager.ShowSaveTimestamp != ShowFileManager.InvalidSaveDate
                    ? _showFileManager.ShowSaveTimestamp.ToString("yyyy/MM/dd, HH:mm:ss", CultureInfo.InvariantCulture)
                    : string.Empty);
                }

                // Every sequence instance is counted as total; any playback state other than
                // Stopped counts as running, so not only playing sequences are included.
                var sequenceList = _runtimeContent.GetAllInstances(Sequence.Class);
                var runningSequenceCount = 0;
                for (var i = 0; i < sequenceList.Count; i ++)
                {
                    var sequence = sequenceList[i];
                    if (sequence.GetPropertyValue(Sequence.PropertyPlaybackState) != PlaybackState.Stopped)
                    {
                        runningSequenceCount ++;
                    }
                }

                // Like the show ports, the sequence counts are set only when they differ from the
                // current port value.
                if (sequenceList.Count != _sequencesTotalPort.CurrentValue)
                {
                    _sequencesTotalPort.SetValueFromOwner(this, sequenceList.Count);
                }
                if (runningSequenceCount != _sequencesRunningPort.CurrentValue)
                {
                    _sequencesRunningPort.SetValueFromOwner(this, runningSequenceCount);
                }
            }
        }

        #endregion

        #region event handling

        private void HandleConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Replaces %u with the user name and %h with the machine name, e.g. "Show-%h" on
            // machine PC1 gives "Show-PC1"; a null name skips the whole chain and writes null.
            _deviceNamePort.SetValueFromOwner(this, _configuration.Name?.Replace("%u", Environment.UserName).Replace("%h", Environment.MachineName));
            // Master and slave are mutually exclusive and both false when backup is disabled.
            _isBackupMasterPort.SetValueFromOwner(this, _configuration.IsBackupEnabled && _configuration.IsBackupMaster);
            _isBackupSlavePort.SetValueFromOwner(this, _configuration.IsBackupEnabled && !_configuration.IsBackupMaster);
        }

        private void HandleProtectionServiceCurrentLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e)
        {
            // License levels without a case leave the port at its previous text.
            switch (e.NewValue)
            {
                case LicenseLevel.NotLicensed:
                    _licenseLevelPort.SetValueFromOwner(this, "Not Licensed");
                    break;

                case LicenseLevel.DemoLicense:
                    _licenseLevelPort.SetValueFromOwner(this, "Restricted Version");
                    break;

                case LicenseLevel.FullLicense:
                    _licenseLevelPort.SetValueFromOwner(this, "Full Version");
                    break;

                case LicenseLevel.FullLicenseContentManagementSystem:
                    _licenseLevelPort.SetValueFromOwner(this, "Full Version with Content Management System");
                    break;

                case LicenseLevel.DeveloperLicense:
                    _licenseLevelPort.SetValueFromOwner(this, "Developer Version");
                    break;
            }
        }

        private void HandleDevicesManagerIsMutedChanged(object sender, bool e)
        {
            _isMutedPort.SetValueFromOwner(this, e);
        }

        private void HandleDevicesManagerInterfacesChanged(object sender, EventArgs e)
        {
            // Re-counts from the full interface list on each change instead of tracking deltas.
            var interfaces = _devicesManager.GetInterfaces();

            var totalDevices = 0;
            var onlineDevices = 0;
            for (var i = 0; i < interfaces.Length; i++)
            {
                // Only interfaces with a configured system device are counted; online additionally
                // needs a live device, so a live device without a system device is ignored.
                if (interfaces[i].SystemDevice != null)
                {
                    totalDevices += 1;
                    if (interfaces[i].LiveDevice != null)
                    {
                        onlineDevices += 1;
                    }
                }
            }

            _totalControllersPort.SetValueFromOwner(this, totalDevices);
            _onlineControllersPort.SetValueFromOwner(this, onlineDevices);
            // Offline is derived as the difference, e.g. 5 configured with 3 live gives 2 offline.
            _offlineControllersPort.SetValueFromOwner(this, totalDevices - onlineDevices);
        }

        private void HandleDevicesManagerLiveDeviceAdded(object sender, ValueEventArgs<ILiveDevice> e)
        {
            // Only the name of the most recent device is kept; earlier ones are overwritten.
            _lastOnlineControllerPort.SetValueFromOwner(this, e.Value.Name);
        }

        private void HandleDevicesManagerLiveDeviceRemoved(object sender, ValueEventArgs<ILiveDevice> e)
        {
            _lastOfflineControllerPort.SetValueFromOwner(this, e.Value.Name);
        }

        private void HandleNetworkAddressChanged(object sender, EventArgs e)
        {
            var ipList = new List<string>();
            foreach (var adapter in NetworkInfo.Adapters)
            {
                foreach (var address in adapter.Ipv4Addresses)
                {
                    // Item1 of each IPv4 address entry is what gets listed.
                    ipList.Add(address.Item1.ToString());
                }
            }

            _activeNetworksPort.SetValueFromOwner(this, ipList.Count > 0 ? ipList.Aggregate((str, ip) => str + ", " + ip) : string.Empty);
        }
        #endregion
    }
}
