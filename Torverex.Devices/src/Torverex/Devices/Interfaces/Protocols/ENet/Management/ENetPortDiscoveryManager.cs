/*
 * Runs the local ENet2 device that advertises this controller on a network port and decides which
 * discovered remote devices are tracked. When discovery is enabled, a timer with a slightly
 * randomised period cycles through three broadcasts in turn: an ENet1 announcement, an ENet2 "who
 * is there" query and a Sympholight device-info message. The device-info message carries the show
 * data, network settings and core and chassis temperatures. Temperatures are kept in thousandths
 * of a degree Celsius and refreshed at most every 10,000,000 counter units. Incoming device infos
 * are turned into remote device objects by GetDeviceForDeviceInfo, which filters out this instance
 * and some kinds of sender. The public static builder lets other code produce the same device-info
 * message.
 */
using Torverex.Base;
using Torverex.Base.Protection;
using Torverex.Base.Timing;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Controllers.Temperature;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using log4net;
using System;
using System.Linq;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using ITimer = Torverex.Base.Timing.ITimer;

namespace Torverex.Devices.Interfaces.Protocols.ENet.Management
{
	internal class ENetPortDiscoveryManager : LocalENet2Device
	{
		#region private fields

		private readonly ILog _log = LogManager.GetLogger("Log", "Core");

		private readonly ITimer _timer = new ThreadingTimer();
		private readonly IProtectionService _protectionService = IoC.Get<IProtectionService>();

		private readonly bool _doDiscovery;
		private readonly IENetSympholightDataProvider _dataProvider;
		private readonly IControllerTemperatureProvider _controllerTemperatureProvider;

		private readonly ENetTemperature _currentCoreTemperature;
		private readonly ENetTemperature _currentChassisTemperature;
		/// <summary>
		/// Latches once the warning for the matching sensor has been logged; nothing in this class
		/// resets it, so each warning is logged at most once per instance.
		/// </summary>
		private bool _coreMaximumTemperatureReached;
		private bool _chassisMaximumTemperatureReached;
		/// <summary>
		/// Counter value from HighResolutionCounter.Microseconds at the last refresh, compared in
		/// HandleTimerEvent to throttle refreshes.
		/// </summary>
		private long _lastTemperatureMeasurement;

		/// <summary>
		/// Taken with TryEnter so that a tick arriving while the previous tick is still running is
		/// skipped instead of queued.
		/// </summary>
		private readonly object _timerAccess = new object();

		/// <summary>
		/// Selects the next broadcast in the three-step cycle. It starts at 1, so the first tick
		/// sends the "who is there" query.
		/// </summary>
		private int _broadcastToSend = 1;
		private readonly byte[] _eNet1BroadcastMsg;
		/// <summary>
		/// Flips on every visit to case 0, so the ENet1 announcement goes out on only every second
		/// cycle.
		/// </summary>
		private bool _enet1BroadcastToggle;

		private bool _enabled;

		#endregion

		/// <summary>
		/// The ENet1 announcement bytes are built once here and then resent unchanged, so a later
		/// change to LocalName does not reach that message.
		/// </summary>
		public ENetPortDiscoveryManager(ENetPort port, bool doDiscovery, VersionNo softwareVersion, VersionNo hardwareVersion, IENetSympholightDataProvider dataProvider, IControllerTemperatureProvider controllerTemperatureProvider, Contracts.Internal.Enet.Protocol.ENetDeviceType deviceType = Contracts.Internal.Enet.Protocol.ENetDeviceType.Sympholight)
			: base(deviceType, port, softwareVersion, hardwareVersion)
		{
			_doDiscovery = doDiscovery;
			_dataProvider = dataProvider;
			_controllerTemperatureProvider = controllerTemperatureProvider;

			var eNetMsg = new ENet1Message
			{
				magic = 0x45435545,
				device_type = 5,
				mac = Port.PhysicalAddress.GetAddressBytes(),
				Extra = dataProvider.LocalName
			};

			var coreTemperatureRange = controllerTemperatureProvider.GetTemperatureRange(dataProvider.HardwareBase, TemperatureSensorLocation.Core);
			var chassisTemperatureRange = controllerTemperatureProvider.GetTemperatureRange(dataProvider.HardwareBase, TemperatureSensorLocation.Chassis);

			// Ranges are scaled by 1000 to match the Milli prefix; for example, a range of 0.0 to
			// 85.5 becomes 0 to 85500. With no range, MaxValue stays 0, which turns off the
			// overheat warning.
			_currentCoreTemperature = new ENetTemperature
			{
				MinValue = coreTemperatureRange != null ? (int)(coreTemperatureRange.Item1 * 1000) : 0,
				MaxValue = coreTemperatureRange != null ? (int)(coreTemperatureRange.Item2 * 1000) : 0,
				Prefix = ENetPrefix.Milli,
				Unit = ENetUnit.Centigrade
			};

			_currentChassisTemperature = new ENetTemperature
			{
				MinValue = chassisTemperatureRange != null ? (int)(chassisTemperatureRange.Item1 * 1000) : 0,
				MaxValue = chassisTemperatureRange != null ? (int)(chassisTemperatureRange.Item2 * 1000) : 0,
				Prefix = ENetPrefix.Milli,
				Unit = ENetUnit.Centigrade
			};

			// Fills in the initial readings before the timer can send a device info.
			UpdateTemperatures();

			_eNet1BroadcastMsg = eNetMsg.ToByteArray();

			// Next(100) returns 0 to 99, so the period lies between 950 and 1049.
			_timer.Period = 950 + new Random().Next(100);
			_timer.Tick += HandleTimerEvent;
		}

		#region public properties

		public Guid ShowSaveId { get; set; }
		public DateTime ShowTimestamp { get; set; }
		public string ShowName { get; set; }
		public Guid ReferenceClockId { get; set; }

		public bool DoDiscovery => _doDiscovery;

		#endregion

		/// <summary>
		/// Enables this manager.
		/// This will activate and start operating the timer if the <see cref="DoDiscovery"/> flage is true;
		/// </summary>
		public void Enable()
		{
			lock (_stateAccess)
			{
				if (!_enabled)
				{
					_enabled = true;
					if (_doDiscovery)
					{
						_timer.Start();
					}
					Activate();
				}
			}
		}

		/// <summary>
		/// Disables this manager.
		/// This will stop operating the timer if the <see cref="DoDiscovery"/> flag is true and deactivate the device list.
		/// </summary>
		public void Disable()
		{
			lock (_stateAccess)
			{
				if (_enabled)
				{
					// The timer is started only when discovery is on, so it is stopped only in
					// that case.
					if (_doDiscovery && _timer.IsRunning)
					{
						_timer.Stop();
					}
					_enabled = false;
					Deactivate();
				}
			}
		}

		/// <summary>
		/// A NaN reading leaves the previous Value in place. A warning is logged only when a
		/// positive maximum exists and the rounded reading exceeds it. For example, 86.0004 rounds
		/// to 86000, which is above a MaxValue of 85500.
		/// </summary>
		private void UpdateTemperatures()
		{
			// The timestamp is updated even when both readings are NaN, so the next attempt waits
			// for the full interval.
			_lastTemperatureMeasurement = HighResolutionCounter.Microseconds;

			var currentCoreTemperature = _controllerTemperatureProvider.GetMaximumTemperature(TemperatureSensorLocation.Core);
			var currentChassisTemperature = _controllerTemperatureProvider.GetMaximumTemperature(TemperatureSensorLocation.Chassis);

			if (!double.IsNaN(currentCoreTemperature))
			{
				_currentCoreTemperature.Value = (int)Math.Round(currentCoreTemperature * 1000);
				if (!_coreMaximumTemperatureReached)
				{
					if (_currentCoreTemperature.MaxValue > 0 && _currentCoreTemperature.Value > _currentCoreTemperature.MaxValue)
					{
						_coreMaximumTemperatureReached = true;
						_log.Warn("Core temperature is very high: " + _currentCoreTemperature.GetTemperatureString(_currentCoreTemperature.Value));
					}
				}
			}
			if (!double.IsNaN(currentChassisTemperature))
			{
				_currentChassisTemperature.Value = (int)Math.Round(currentChassisTemperature * 1000);
				if (!_chassisMaximumTemperatureReached)
				{
					if (_currentChassisTemperature.MaxValue > 0 && _currentChassisTemperature.Value > _currentChassisTemperature.MaxValue)
					{
						_chassisMaximumTemperatureReached = true;
						_log.Warn("Chassis temperature is very high: " + _currentChassisTemperature.GetTemperatureString(_currentChassisTemperature.Value));
					}
				}
			}
		}

		private void HandleTimerEvent(object sender, EventArgs e)
		{
			// The lock is shared with Enable and Disable; _enabled is checked inside it because a
			// tick can fire after Disable has stopped the timer.
			if (Monitor.TryEnter(_timerAccess))
			{
				try
				{
					lock (_stateAccess)
					{
						if (_enabled)
						{
							var name = _dataProvider.LocalName;

							DisposeOfflineDevices();

							// Sequence trace: 1 sends "who is there" and becomes 2. Case 2 has no
							// branch, so it falls through to the device-info send, which sets the
							// value to 0. Case 0 sends the ENet1 announcement when the toggle is
							// on and becomes 1. Over six ticks the announcement goes out once and
							// each of the other two messages goes out twice.
							switch (_broadcastToSend)
							{
								case 0:
									{
										_enet1BroadcastToggle = !_enet1BroadcastToggle;
										if (_enet1BroadcastToggle)
										{
											Port.SendMessage(_eNet1BroadcastMsg, _eNet1BroadcastMsg.Length, ENetPort.GlobalBroadcast, true);
										}
										_broadcastToSend++;
										return;
									}
								case 1:
									{
										var whoIsThere = ENet2MessageCreator.CreateENetDeviceInfoWhoIsThere(this, name, ENetRoutingMode.Broadcast, ENetPasswordType.None, ENetPasswordType.None, ENetDeviceGroup.All, 0, ENetNetworkArea.All, 9);
										var whoIsThereMsg = whoIsThere.Prepare(31772, 0, 0, 1);
										Port.SendMessage(whoIsThereMsg, ENetPort.GlobalBroadcast, 0, 0, 1);

										_broadcastToSend++;
										return;
									}
							}

							// Refreshes the readings only when more than 10,000,000 counter units
							// have passed since the last refresh.
							if (_lastTemperatureMeasurement + 10000000 < HighResolutionCounter.Microseconds)
							{
								UpdateTemperatures();
							}

							var deviceInfo = CreateENetDeviceInfoSympholight(
								this, _dataProvider, name, SessionPublicKey, ShowSaveId, ShowTimestamp, ShowName, ReferenceClockId, 0,
								HighResolutionCounter.Microseconds, _currentCoreTemperature, _currentChassisTemperature);
							// Unlike the two queries above, the device info is sent to the port's
							// device broadcast address rather than the global one.
							Port.SendMessage(deviceInfo, Port.DeviceBroadcast, 0, 0, 1);
							_broadcastToSend = 0;
						}
					}
				}
				finally
				{
					Monitor.Exit(_timerAccess);
				}
			}
		}

		/// <summary>
		/// Returning null means the remote device is not tracked. With discovery off, nothing is
		/// ever tracked.
		/// </summary>
		protected override Contracts.Internal.Enet.Management.IRemoteENet2Device GetDeviceForDeviceInfo(ENetDeviceInfo deviceInfo)
		{
			if (!_doDiscovery)
			{
				return null;
			}

			// Tested before the Sympholight case, so render-engine infos never reach the
			// instance-id check below.
			if (deviceInfo is ENetDeviceInfoSympholightRenderEngine deviceInfoSympholightRenderEngine)
			{
				return new RemoteENet2DeviceRenderEngine(this, deviceInfoSympholightRenderEngine, 20);
			}
			if (deviceInfo is ENetDeviceInfoSympholight deviceInfoSympholight)
			{
				// Skips this controller's own device-info broadcast, recognised by its configured
				// InstanceId.
				if (_dataProvider.Configuration.InstanceId == deviceInfoSympholight.InstanceId)
				{
					return null;
				}

				return new RemoteENet2DeviceSympholight(this, deviceInfoSympholight, _dataProvider.DateTimeProvider, new StringPropertyDescriptor(PropertyNames.LiveName, PropertyAccess.ReadOnly, true, "The name of the device.", string.Empty, 64));
			}

			//
			// Never, ever pay attention to legacy Sympholights!!!
			//
			if (deviceInfo is ENetDeviceInfoWhoIsThere deviceInfoWhoIsThere)
			{
				// "Who is there" queries from Sympholight devices with software major version 2 or
				// higher are dropped rather than becoming legacy devices.
				if (deviceInfoWhoIsThere.DeviceTypeSender == Contracts.Internal.Enet.Protocol.ENetDeviceType.SympholightDevice && deviceInfoWhoIsThere.VersionSoftware.Major >= 2)
				{
					return null;
				}
			}

			// License servers are tracked only when the protection service reports the Dms license
			// level.
			if (deviceInfo.DeviceTypeSender == Contracts.Internal.Enet.Protocol.ENetDeviceType.LicenseServer && _protectionService.LicenseLevel != LicenseLevel.Dms)
			{
				return null;
			}

			// Any other sender becomes a legacy remote device.
			return new RemoteENet2DeviceLegacy(this, deviceInfo, new StringPropertyDescriptor(PropertyNames.LiveName, PropertyAccess.ReadOnly, true, "The name of the device.", string.Empty, 32));
		}

		/// <summary>
		/// Builds the Sympholight device-info message from the data provider, the device's port and
		/// the given show, clock and temperature values.
		/// </summary>
		public static IENet2Message CreateENetDeviceInfoSympholight(LocalENet2Device device, IENetSympholightDataProvider dataProvider, string name, uint showSessionId, Guid showSaveId, DateTime showTimestamp, string showName, Guid referenceClockId, ushort masterClockDistance, long clock, ENetTemperature coreTemperature, ENetTemperature chassisTemperature)
		{
			INetworkPortSettings port1Settings;
			var configuration = dataProvider.Configuration;
			var platformFeatures = dataProvider.PlatformFeatures;
			var networkPortSettings = platformFeatures.NetworkSettings;
			// Port 1 is the "eth0" settings entry, otherwise the "net1" entry, otherwise an empty
			// settings object.
			if (!networkPortSettings.TryGetValue("eth0", out port1Settings) && !networkPortSettings.TryGetValue("net1", out port1Settings))
			{
				port1Settings = new NetworkPortSettings();
			}

			// Port 2 is the first settings entry other than port 1. With a single entry it falls
			// back to empty settings. When port 1 is the empty fallback, port 2 is simply the
			// first entry found.
			var port2Settings = networkPortSettings.Values.FirstOrDefault(s => s != port1Settings) ?? new NetworkPortSettings();

			ENetDeviceInfoSympholight deviceInfo = new ENetDeviceInfoSympholight
			{
				MessageLayer1 = MessageLayer1ENet.Deviceinfo,
				MessageLayer2 = MessageLayer2DeviceInfo.Sympholight,
				DeviceName = "",

				DeviceTypeSender = Contracts.Internal.Enet.Protocol.ENetDeviceType.SympholightDevice,
				DeviceGroupSender = ENetDeviceGroup.All,
				RoutingModeSender = ENetRoutingMode.Unicast,
				AddressIpSender = new IpAddress(device.Port.IpAddress),
				IpSubNetMaskSender = new IpAddress(device.Port.SubnetMask),
				AddressMacSender = new MacAddress(device.Port.PhysicalAddress),

				AddressIpConnectedTo = new IpAddress(),
				AddressMacConnectedTo = new MacAddress(),
				DeviceTypeConnectedTo = Contracts.Internal.Enet.Protocol.ENetDeviceType.Abstract,
				DeviceGroupId = 0,
				PasswordTypeAdmin = ENetPasswordType.None,
				PasswordTypeUser = ENetPasswordType.None,

				VersionHardware = (VersionNo)device.HardwareVersion,
				VersionSoftware = (VersionNo)device.SoftwareVersion,
				ENetVersionNo = new VersionNo(),
				Reserved = new byte[64],

				InstanceId = configuration.InstanceId,
				HardwareBase = dataProvider.HardwareBase,

				SystemStatus = ENetSympholightSystemStatus.Normal,
				DeviceNameUnicode = name,

				WebserverPort = (ushort)configuration.WebserverPort,
				ShowSessionId = showSessionId,
				ShowSaveId = showSaveId,
				ShowTimestamp = new ENetDateTime(showTimestamp),
				ShowName = showName,
				ReferenceClockId = referenceClockId,
				MasterClockDistance = masterClockDistance,
				EngineStartTime = (ulong)dataProvider.EngineStartTime,
				Position = (ushort)dataProvider.EnginePosition,
				Clock = clock,
				CoreTemperature = coreTemperature,
				ChassisTemperature = chassisTemperature,
				EngineFps = dataProvider.EngineFps,

				AutoRestoreShow = configuration.IsAutoRestoreProjectEnabled,
				AutomaticNodeReplacementMode = dataProvider.AutomaticNodeReplacementMode,
				MaximumLogFileAge = (short)configuration.MaximumLogFileAge,
				TimezoneIndex = (short)configuration.TimezoneIndex,
				DateTime = new ENetDateTime(dataProvider.DateTimeProvider.Now),
				PerformanceIndex = platformFeatures.GetPerformanceIndex(),

				NetworkPort1Configuration = port1Settings.Configuration,
				NetworkPort1IpAddress = port1Settings.IpAddress is IpAddress ipAddress1 ? ipAddress1 : new IpAddress(),
				NetworkPort1SubnetMask = port1Settings.SubnetMask is IpAddress subnetMask1 ? subnetMask1 : new IpAddress(),
				NetworkPort1Gateway = port1Settings.Gateway is IpAddress gateway1 ? gateway1 : new IpAddress(),

				NetworkPort2Configuration = port2Settings.Configuration,
				NetworkPort2IpAddress = port2Settings.IpAddress is IpAddress ipAddress2 ? ipAddress2 : new IpAddress(),
				NetworkPort2SubnetMask = port2Settings.SubnetMask is IpAddress subnetMask2 ? subnetMask2 : new IpAddress(),
				NetworkPort2Gateway = port2Settings.Gateway is IpAddress gateway2 ? gateway2 : new IpAddress(),

				BackupEnabled = configuration.IsBackupEnabled,
				BackupPartnerAddress = new IpAddress(configuration.GetBackupPartnerAddress()),

				ControllersInShow = dataProvider.ControllersInShow,
				ConnectedControllers = dataProvider.ConnectedControllers,

				IsMuted = dataProvider.IsMuted
			};

			return deviceInfo;
		}
	}
}
