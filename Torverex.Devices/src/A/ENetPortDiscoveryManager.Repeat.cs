/*
 * Represents the local engine on an ENet port. A timer cycles through three broadcasts: a legacy
 * ENet1 announcement, an ENet2 who-is-there query, and a cyclic status message with show, network
 * and temperature data. The class also decides which remote device object to build for each
 * discovered device info. Start and Stop switch the timer and the base activation together under
 * the base class's _stateAccess lock, and each tick takes the same lock. Temperatures are read at
 * construction and then at most every ten seconds from the tick. The static builder turns the
 * provider's state into the status record.
 */
using ITimer = Torverex.Base.Timing.ITimer;
namespace A
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using log4net;
    using Torverex.Base;
    using Torverex.Base.Protection;
    using Torverex.Base.Timing;
    using Torverex.Base.Utils;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Controllers.Temperature;
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.ENet.Management;
    using Torverex.Devices.ENet.Protocol;
    using Torverex.Devices.Interfaces.Protocols.ENet.Management;
    using Torverex.Devices.Contracts.Internal.Enet.Management;
    using Torverex.Devices.Contracts.Internal.Enet.Protocol;
    using ENet2MessageCreator = Torverex.Devices.ENet.Management.ENet2MessageCreator;

    internal sealed class KPY : LocalENet2Device
    {
        /// <summary>
        /// Scale from degrees to milli-degrees, matching ENetPrefix.Milli on the temperature
        /// records; 85.5 becomes 85500.
        /// </summary>
        private const double ConversionMilliTemperatureInt = 1000d;
        private readonly bool isNetworkEnabled;
        private readonly IENetSympholightDataProvider dataProvider;
        private readonly IControllerTemperatureProvider temperatureProvider;
        private readonly ENetTemperature cpuTemperatureInfo;
        private readonly ENetTemperature chassisTemperatureInfo;
        private readonly ILog log = LogManager.GetLogger(LFD.K(5051), LFD.K(55096));
        private readonly ITimer timer = new ThreadingTimer();
        private readonly EY licenseInfo = IoC.Get<EY>();
        /// <summary>
        /// OnTimerTick takes this with TryEnter, so a tick that fires while the previous one is
        /// still running returns at once instead of queuing.
        /// </summary>
        private readonly object tickLock = new object();
        /// <summary>
        /// Set once an over-range reading has been logged. Nothing in this class clears these
        /// flags, so each sensor warns at most once per instance.
        /// </summary>
        private bool cpuOverheatReported;
        private bool chassisOverheatReported;
        /// <summary>
        /// HighResolutionCounter microseconds of the last sensor read, which the tick compares
        /// against a ten-second window.
        /// </summary>
        private long lastTemperatureUpdate;
        /// <summary>
        /// Position in the three-tick broadcast cycle: 0 is the ENet1 announcement slot, 1 the
        /// who-is-there query, and any other value the cyclic status. Starting at 1 makes the first
        /// tick a who-is-there query.
        /// </summary>
        private int broadcastStep = 1;
        private readonly byte[] enet1Announcement;
        /// <summary>
        /// Flipped on every visit to step 0, so the ENet1 announcement goes out only on every
        /// second cycle.
        /// </summary>
        private bool sendENet1Announcement;
        private bool isStarted;

        public KPY(ENetPort port, bool isNetworkEnabled, VersionNo hardwareVersion, VersionNo softwareVersion, IENetSympholightDataProvider dataProvider, IControllerTemperatureProvider temperatureProvider, ENetDeviceType deviceType = ENetDeviceType.EngineSympholight)
          : base(deviceType, port, hardwareVersion, softwareVersion)
        {
            this.isNetworkEnabled = isNetworkEnabled;
            this.dataProvider = dataProvider;
            this.temperatureProvider = temperatureProvider;
            // The legacy announcement is built here and serialized once below. Every later step 0
            // resends the same bytes, so a LocalName change after construction does not reach it.
            var eNet1Message = new ENet1Message
            {
                magic = 1162040645U,
                device_type = 5U,
                mac = this.Port.PhysicalAddress.GetAddressBytes(),
                Extra = dataProvider.LocalName
            };
            // A null range leaves MinValue and MaxValue at 0, and a MaxValue of 0 disables the
            // overheat warning in UpdateTemperatures. A range of (10, 85.5) becomes 10000 and
            // 85500; the cast truncates rather than rounds.
            Tuple<double, double> temperatureRange1 = temperatureProvider.GetTemperatureRange(dataProvider.HardwareBase, TemperatureSensorLocation.Cpu);
            this.cpuTemperatureInfo = new ENetTemperature
            {
                MinValue = temperatureRange1 != null ? (int)(temperatureRange1.Item1 * ConversionMilliTemperatureInt) : 0,
                MaxValue = temperatureRange1 != null ? (int)(temperatureRange1.Item2 * ConversionMilliTemperatureInt) : 0,
                Prefix = ENetPrefix.Milli,
                Unit = ENetUnit.Centigrade
            };

            Tuple<double, double> temperatureRange2 = temperatureProvider.GetTemperatureRange(dataProvider.HardwareBase, TemperatureSensorLocation.Chassis);
            this.chassisTemperatureInfo = new ENetTemperature
            {
                MinValue = temperatureRange2 != null ? (int)(temperatureRange2.Item1 * ConversionMilliTemperatureInt) : 0,
                MaxValue = temperatureRange2 != null ? (int)(temperatureRange2.Item2 * ConversionMilliTemperatureInt) : 0,
                Prefix = ENetPrefix.Milli,
                Unit = ENetUnit.Centigrade
            };

            // Fills Value on both records so the first cyclic message carries a reading, and
            // starts the ten-second refresh window.
            this.UpdateTemperatures();
            this.enet1Announcement = eNet1Message.ToByteArray();
            // Random.Next(100) yields 0 to 99, so the period lies between 950 and 1049, and
            // instances created together do not tick in step.
            this.timer.Period = 950 + new Random().Next(100);
            this.timer.Tick += this.OnTimerTick;
        }

        public System.Guid ShowSaveId { get; set; }

        public DateTime ShowTimestamp { get; set; }

        public string ShowName { get; set; }

        public Guid ReferenceClockId { get; set; }

        public bool IsNetworkEnabled
        {
            get
            {
                return this.isNetworkEnabled;
            }
        }

        /// <summary>
        /// A second Start returns without re-arming anything. With networking disabled the timer
        /// stays off and nothing is broadcast, but the base device is still activated.
        /// </summary>
        public void Start()
        {
            lock (this._stateAccess)
            {
                if (this.isStarted)
                    return;
                this.isStarted = true;
                if (this.isNetworkEnabled)
                    this.timer.Start();
                this.Activate();
            }
        }

        /// <summary>
        /// Mirrors Start, and the timer is only stopped if it is running. A tick already waiting on
        /// _stateAccess then sees isStarted false and exits without sending.
        /// </summary>
        public void Stop()
        {
            lock (this._stateAccess)
            {
                if (!this.isStarted)
                    return;
                if (this.isNetworkEnabled && this.timer.IsRunning)
                    this.timer.Stop();
                this.isStarted = false;
                this.Deactivate();
            }
        }

        /// <summary>
        /// Reads the maximum temperature per sensor location and stores it in milli-degrees,
        /// rounded: 72.3456 becomes 72346. A NaN reading leaves the previous Value in place. The
        /// timestamp is set even then, so the next attempt still waits the full ten seconds.
        /// </summary>
        private void UpdateTemperatures()
        {
            this.lastTemperatureUpdate = HighResolutionCounter.Microseconds;
            double cpuTemperature = this.temperatureProvider.GetMaximumTemperature(TemperatureSensorLocation.Cpu);
            double chassisTemperature = this.temperatureProvider.GetMaximumTemperature(TemperatureSensorLocation.Chassis);
            if (!double.IsNaN(cpuTemperature))
            {
                this.cpuTemperatureInfo.Value = (int)Math.Round(cpuTemperature * ConversionMilliTemperatureInt);
                // A warning needs a positive configured maximum and a strictly greater reading:
                // with MaxValue 85000, a value of 85000 does not warn but 85001 does.
                if (!this.cpuOverheatReported && this.cpuTemperatureInfo.MaxValue > 0 && this.cpuTemperatureInfo.Value > this.cpuTemperatureInfo.MaxValue)
                {
                    this.cpuOverheatReported = true;
                    this.log.Warn(LFD.K(54955) + this.cpuTemperatureInfo.GetTemperatureString(this.cpuTemperatureInfo.Value));
                }
            }
            if (!double.IsNaN(chassisTemperature))
            {
                this.chassisTemperatureInfo.Value = (int)Math.Round(chassisTemperature * ConversionMilliTemperatureInt);
                // Returning here only skips the chassis warning because nothing follows it; any
                // step added after this block would be skipped too.
                if (this.chassisOverheatReported || this.chassisTemperatureInfo.MaxValue <= 0 || this.chassisTemperatureInfo.Value <= this.chassisTemperatureInfo.MaxValue)
                    return;
                this.chassisOverheatReported = true;
                this.log.Warn(LFD.K(55018) + this.chassisTemperatureInfo.GetTemperatureString(this.chassisTemperatureInfo.Value));
            }
        }

        /// <summary>
        /// Runs on the timer thread. The cycle goes step 1 (who-is-there), then the cyclic status,
        /// which resets the step to 0, then step 0, then back to 1. The announcement flag starts
        /// false, so the first pass through step 0 sends the ENet1 announcement and the next skips
        /// it. It therefore goes out on ticks 3, 9, 15 and so on.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (!Monitor.TryEnter(this.tickLock))
                return;
            try
            {
                lock (this._stateAccess)
                {
                    // Stop may have run between the timer firing and this lock being taken.
                    if (!this.isStarted)
                        return;
                    string localName = this.dataProvider.LocalName;
                    // Offline remote devices are pruned on every tick, whatever the broadcast
                    // step.
                    this.DisposeOfflineDevices();
                    switch (this.broadcastStep)
                    {
                        case 0:
                            this.sendENet1Announcement = !this.sendENet1Announcement;
                            if (this.sendENet1Announcement)
                                this.Port.SendMessage(this.enet1Announcement, this.enet1Announcement.Length, ENetPort.GlobalBroadcast, true);
                            ++this.broadcastStep;
                            return;
                        case 1:
                            // The who-is-there query goes to the global broadcast address, while
                            // the cyclic status below uses the port's device broadcast address.
                            IENet2Message enet2Message = Torverex.Devices.ENet.Management.ENet2MessageCreator.CreateENetDeviceInfoWhoIsThere((LocalENet2Device)this, localName, ENetRoutingMode.Broadcast, ENetPasswordType.None, ENetPasswordType.None, ENetDeviceGroup.All, ENetDeviceType.Unassigned, ENetNetworkArea.All, 9).Prepare(31772, 0u, 0, 1);
                            this.Port.SendMessage(enet2Message, ENetPort.GlobalBroadcast, 0u, 0, 1);
                            ++this.broadcastStep;
                            return;
                        default:
                            // Refreshes only when more than 10,000,000 microseconds (ten seconds)
                            // have passed since the last read. Sensors are thus polled at most
                            // once per window, and only on status ticks.
                            if ((long)this.lastTemperatureUpdate + 10000000L < (long)HighResolutionCounter.Microseconds)
                                this.UpdateTemperatures();
                            // Passes the session public key as the show session id, 0 as
                            // master-clock distance and the current microsecond counter as the
                            // clock value.
                            IENet2Message message = CreateENetMessageEngineSympholightCyclic((LocalENet2Device)this, this.dataProvider, localName, this.SessionPublicKey, this.ShowSaveId, this.ShowTimestamp, this.ShowName, this.ReferenceClockId, 0, HighResolutionCounter.Microseconds, this.cpuTemperatureInfo, this.chassisTemperatureInfo);
                            this.Port.SendMessage(message, this.Port.DeviceBroadcast, 0u, 0, 1);
                            this.broadcastStep = 0;
                            return;
                    }
                }
            }
            finally
            {
                // Released in finally, so an exception from a send or a provider does not leave
                // tickLock held, which would make every later tick return at once.
                Monitor.Exit(this.tickLock);
            }
        }

        /// <summary>
        /// Called with each discovered device info to build the matching remote device; returning
        /// null creates none. The checks run in order and the first match wins, so render-engine
        /// infos are caught before the general Sympholight test. With networking disabled, nothing
        /// is created.
        /// </summary>
        protected override IRemoteENet2Device GetDeviceForDeviceInfo(ENetDeviceInfo deviceInfo)
        {
            if (!this.isNetworkEnabled)
                return null;
            if (deviceInfo is ENetDeviceInfoSympholightRenderEngine)
                return (IRemoteENet2Device)new RemoteENet2DeviceRenderEngine((LocalENet2Device)this, (ENetDeviceInfoSympholightRenderEngine)deviceInfo, 20);
            if (deviceInfo is ENetDeviceInfoSympholight)
            {
                ENetDeviceInfoSympholight deviceInfo1 = (ENetDeviceInfoSympholight)deviceInfo;
                // An info carrying this engine's own InstanceId produces no remote device.
                if (this.dataProvider.Configuration.InstanceId == deviceInfo1.InstanceId)
                    return (IRemoteENet2Device)null;
                return (IRemoteENet2Device)new FPY(this, deviceInfo1, this.dataProvider.DateTimeProvider, new StringPropertyDescriptor(LFD.K(38156), PropertyAccess.ReadWrite, true, LFD.K(38173), string.Empty, 64));
            }
            // Who-is-there queries from Sympholight senders at software major version 2 or later
            // get no device, while 1.x senders fall through to the legacy branch.
            if (deviceInfo is ENetDeviceInfoWhoIsThere && ((ENetDeviceInfoWhoIsThere)deviceInfo).DeviceTypeSender == ENetDeviceType.Sympholight && ((ENetDeviceInfoWhoIsThere)deviceInfo).VersionSoftware.Major >= 2)
                return (IRemoteENet2Device)null;
            // Edit-type senders are accepted only when the license level is VirtualSystem.
            if (deviceInfo.DeviceTypeSender == ENetDeviceType.Edit && this.licenseInfo.LicenseLevel != LicenseLevel.VirtualSystem)
                return (IRemoteENet2Device)null;
            // Everything else, including who-is-there queries from other sender types, becomes a
            // legacy remote device.
            return (IRemoteENet2Device)new RemoteENet2DeviceLegacy((LocalENet2Device)this, deviceInfo, new StringPropertyDescriptor(LFD.K(38156), PropertyAccess.ReadWrite, true, LFD.K(38173), string.Empty, 32));
        }

        /// <summary>
        /// Static and free of side effects: it only reads the provider and arguments to build the
        /// record, and sending is left to the caller.
        /// </summary>
        public static IENet2Message CreateENetMessageEngineSympholightCyclic(LocalENet2Device device, IENetSympholightDataProvider provider, string name, uint showSessionId, Guid showSaveId, DateTime showTimestamp, string showName, Guid referenceClockId, ushort masterClockDistance, long uptime, ENetTemperature cpuTemperature, ENetTemperature chassisTemperature)
        {
            INetworkPortSettings networkPortSettings1;
            // Port 1 settings come from whichever of two keys is found first, else from a default
            // NetworkPortSettings.
            if (!provider.PlatformFeatures.NetworkSettings.TryGetValue(LFD.K(41689), out networkPortSettings1) && !provider.PlatformFeatures.NetworkSettings.TryGetValue(LFD.K(55087), out networkPortSettings1))
                networkPortSettings1 = (INetworkPortSettings)new NetworkPortSettings();
            IReadOnlyDictionary<string, INetworkPortSettings> networkSettings = provider.PlatformFeatures.NetworkSettings;
            // Port 2 is the first settings object in the dictionary's enumeration order that is
            // not the same reference as port 1. If port 1 fell back to a default, this is simply
            // the first entry. If no other entry exists, a fresh default is used.
            INetworkPortSettings networkPortSettings2 = networkSettings.Values.FirstOrDefault<INetworkPortSettings>((Func<INetworkPortSettings, bool>)(_ => _ != networkPortSettings1)) ?? (INetworkPortSettings)new NetworkPortSettings();
            ISympholightConfigurationInternal configuration = provider.Configuration;
            // Values with no live source are sent as empty or zero: blank DeviceName, empty
            // connected-to addresses, no passwords and 64 zero reserved bytes. Any null IP, mask
            // or gateway in the port settings is sent as an empty IpAddress.
            var enetDeviceInfoSympholight = new ENetDeviceInfoSympholight
            {
                MessageLayer1 = MessageLayer1ENet.Deviceinfo,
                MessageLayer2 = MessageLayer2DeviceInfo.Sympholight,
                DeviceName = string.Empty,
                DeviceTypeSender = ENetDeviceType.Sympholight,
                DeviceGroupSender = ENetDeviceGroup.All,
                RoutingModeSender = ENetRoutingMode.Unicast,
                AddressIpSender = new Torverex.Devices.ENet.Protocol.IpAddress(device.Port.IpAddress),
                IpSubNetMaskSender = new Torverex.Devices.ENet.Protocol.IpAddress(device.Port.SubnetMask),
                AddressMacSender = new MacAddress(device.Port.PhysicalAddress),
                AddressIpConnectedTo = new Torverex.Devices.ENet.Protocol.IpAddress(),
                AddressMacConnectedTo = new MacAddress(),
                DeviceTypeConnectedTo = ENetDeviceType.Unassigned,
                DeviceGroupId = 0,
                PasswordTypeAdmin = ENetPasswordType.None,
                PasswordTypeUser = ENetPasswordType.None,
                VersionHardware = (VersionNo)device.HardwareVersion,
                VersionSoftware = (VersionNo)device.SoftwareVersion,
                ENetVersionNo = new VersionNo(),
                Reserved = new byte[64],
                InstanceId = configuration.InstanceId,
                HardwareBase = provider.HardwareBase,
                SystemStatus = ENetSympholightSystemStatus.Normal,
                DeviceNameUnicode = name,
                WebserverPort = (ushort)configuration.WebserverPort,
                ShowSessionId = showSessionId,
                ShowSaveId = showSaveId,
                ShowTimestamp = new ENetDateTime(showTimestamp),
                ShowName = showName,
                ReferenceClockId = referenceClockId,
                MasterClockDistance = masterClockDistance,
                EngineStartTime = provider.EngineStartTime,
                Position = provider.EnginePosition,
                Clock = uptime,
                CoreTemperature = cpuTemperature,
                ChassisTemperature = chassisTemperature,
                EngineFps = provider.EngineFps,
                AutoRestoreShow = configuration.IsAutoRestoreProjectEnabled,
                AutomaticNodeReplacementMode = provider.AutomaticNodeReplacementMode,
                MaximumLogFileAge = (short)configuration.MaximumLogFileAge,
                TimezoneIndex = (short)configuration.TimezoneIndex,
                DateTime = new ENetDateTime(provider.DateTimeProvider.Now),
                PerformanceIndex = provider.PlatformFeatures.GetPerformanceIndex(),
                NetworkPort1Configuration = networkPortSettings1.Configuration,
                NetworkPort1IpAddress = (networkPortSettings1.IpAddress == null ? new Torverex.Devices.ENet.Protocol.IpAddress() : (Torverex.Devices.ENet.Protocol.IpAddress)networkPortSettings1.IpAddress),
                NetworkPort1SubnetMask = (networkPortSettings1.SubnetMask == null ? new Torverex.Devices.ENet.Protocol.IpAddress() : (Torverex.Devices.ENet.Protocol.IpAddress)networkPortSettings1.SubnetMask),
                NetworkPort1Gateway = (networkPortSettings1.Gateway == null ? new Torverex.Devices.ENet.Protocol.IpAddress() : (Torverex.Devices.ENet.Protocol.IpAddress)networkPortSettings1.Gateway),
                NetworkPort2Configuration = networkPortSettings2.Configuration,
                NetworkPort2IpAddress = (networkPortSettings2.IpAddress == null ? new Torverex.Devices.ENet.Protocol.IpAddress() : (Torverex.Devices.ENet.Protocol.IpAddress)networkPortSettings2.IpAddress),
                NetworkPort2SubnetMask = (networkPortSettings2.SubnetMask == null ? new Torverex.Devices.ENet.Protocol.IpAddress() : (Torverex.Devices.ENet.Protocol.IpAddress)networkPortSettings2.SubnetMask),
                NetworkPort2Gateway = (networkPortSettings2.Gateway == null ? new Torverex.Devices.ENet.Protocol.IpAddress() : (Torverex.Devices.ENet.Protocol.IpAddress)networkPortSettings2.Gateway),
                BackupEnabled = configuration.IsBackupEnabled,
                BackupPartnerAddress = new Torverex.Devices.ENet.Protocol.IpAddress(configuration.GetBackupPartnerAddress()),
                ControllersInShow = provider.ControllersInShow,
                ConnectedControllers = provider.ConnectedControllers,
                IsMuted = provider.IsMuted
            };
            return (IENet2Message)enetDeviceInfoSympholight;
        }
    }
}
