using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.RemoteControl;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.Interfaces.RemoteControl;

namespace Torverex.Devices.ENet.Management
{
	internal sealed class RemoteENet2DeviceSympholightHelper : RemoteENet2DeviceAbstractHelper<Guid>,
		ILiveENet2InterfaceSympholight
	{
		private static int _lastDeviceNumber;

		/// <summary>
		///     Keeps track of the remote instance manager.
		/// </summary>
		protected readonly IRemoteInstanceManager remoteInstanceManager;

		/// <summary>
		///     Indicates whether this interface represents the interface this software is currently running on.
		/// </summary>
		private readonly bool isSelf;

		/// <summary>
		///     Indicates the performance index score of the corresponding device.
		/// </summary>
		private uint performanceIndex;

		/// <summary>
		///     Raised when a state (variables, status) of a device has changed.
		/// </summary>
		private EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> deviceStatusChanged;

		/// <summary>
		///     Raised when a device's performance index has changed.
		/// </summary>
		private EventHandler<ValueChangedEventArgs<uint>> performanceIndexChanged;

		/// <summary>
		///     Raised when a message was received.
		/// </summary>
		private EventHandler<ENet2MessageReceivedEventArgs> enet2MessageReceived;

		/// <summary>
		///     The alternative routes.
		/// </summary>
		private readonly List<IRemoteENet2DeviceSympholight> routes = new List<IRemoteENet2DeviceSympholight>();

		/// <summary>
		///     The last state of this device.
		/// </summary>
		private Tuple<int, int, bool> lastState = new Tuple<int, int, bool>(-1, -1, true);

		/// <summary>
		///     Keeps track of the last tick count.
		/// </summary>
		private int lastTickCount = Environment.TickCount;

		/// <summary>
		///     The last name.
		/// </summary>
		private string lastName = String.Empty;

		/// <summary>
		///     Constructs an instance.
		/// </summary>
		/// <param name="devicesManager">The device manager the interface should be part of.</param>
		/// <param name="remoteInstanceManager">The instance manager the interface should be part of.</param>
		/// <param name="device">The underlying remote device.</param>
		/// <param name="isSelf">Indicates whether this interface represents the interface this software is currently running on.</param>
		/// <exception cref="ArgumentNullException">
		///     When <paramref name="device"/> was <c>null</c>.
		/// </exception>
		internal RemoteENet2DeviceSympholightHelper(IDevicesManager devicesManager, IRemoteInstanceManager remoteInstanceManager,
			IRemoteENet2DeviceSympholight device, bool isSelf = false)
			: base(devicesManager, device, LiveDeviceType.SympholightHardware)
		{
			this.remoteInstanceManager = remoteInstanceManager;
			this.isSelf = isSelf;

			// The null check runs after the base constructor, which has already received the
			// device. It guards the InstanceId and PerformanceIndex reads below.
			if (device == null)
				throw new ArgumentNullException(nameof(device));

			// not possible to set id prior to constructing base class
			Identifier = device.InstanceId;

			// At this point Device has not yet been assigned, so the early return in SetDevice is
			// skipped and the handlers and audio player are wired up.
			SetDevice(device);

			PerformanceIndex = device.PerformanceIndex;
		}

		/// <summary>
		///     Indicates whether this interface represents the interface this software is currently running on.
		/// </summary>
		public bool IsSelf
		{
			get { return isSelf; }
		}

		/// <summary>
		///     Gets the performance index score of the corresponding device.
		/// </summary>
		public uint PerformanceIndex
		{
			get { return performanceIndex; }
			private set { performanceIndex = value; }
		}

		/// <summary>
		///     Returns the IP addresses of all alternative routes.
		/// </summary>
		public IEnumerable<IPAddress> AlternativeIpAddresses
		{
			// This is evaluated lazily over the live list, so enumerating it while routes change
			// on another call is not isolated.
			get { return routes.Select(remoteDevice => remoteDevice.IpAddress); }
		}

		public override bool IsAvailable
		{
			// Both Available and CanUseIp must be true. When the device is not a
			// RemoteENet2Device, the null-conditional yields null, and comparing with true gives
			// false instead of throwing.
			get { return (Device as RemoteENet2Device)?.Available == true && (Device as RemoteENet2Device)?.CanUseIp == true; }
		}

		/// <summary>
		///     Raised when a state (variables, status) of a device has changed.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> DeviceStatusChanged
		{
			add
			{
				EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> originalHandler;
				// This is a lock-free add. It retries until CompareExchange confirms that no other
				// thread replaced the delegate between the read and the write, so concurrent
				// subscriptions are never lost.
				EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> assumedHandler = deviceStatusChanged;
				do
				{
					originalHandler = assumedHandler;
					EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> newHandler =
						originalHandler + value;
					assumedHandler =
						Interlocked.CompareExchange(ref deviceStatusChanged, newHandler, originalHandler);
				} while (assumedHandler != originalHandler);
			}

			remove
			{
				EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> originalHandler;
				// This is a lock-free remove using the same retry loop as add. Removing a handler
				// that was never added leaves the delegate unchanged and still ends the loop.
				EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> assumedHandler = deviceStatusChanged;
				do
				{
					originalHandler = assumedHandler;
					EventHandler<ValueChangedEventArgs<Tuple<int, int, bool>>> newHandler =
						originalHandler - value;
					assumedHandler =
						Interlocked.CompareExchange(ref deviceStatusChanged, newHandler, originalHandler);
				} while (assumedHandler != originalHandler);
			}
		}

		/// <summary>
		///     Raised when a device's <see cref="PerformanceIndex" /> has changed.
		/// </summary>
		public event EventHandler<ValueChangedEventArgs<uint>> PerformanceIndexChanged
		{
			add
			{
				EventHandler<ValueChangedEventArgs<uint>> originalHandler;
				EventHandler<ValueChangedEventArgs<uint>> assumedHandler = performanceIndexChanged;
				do
				{
					originalHandler = assumedHandler;
					EventHandler<ValueChangedEventArgs<uint>> newHandler =
						originalHandler + value;
					assumedHandler =
						Interlocked.CompareExchange(ref performanceIndexChanged, newHandler, originalHandler);
				} while (assumedHandler != originalHandler);
			}

			remove
			{
				EventHandler<ValueChangedEventArgs<uint>> originalHandler;
				EventHandler<ValueChangedEventArgs<uint>> assumedHandler = performanceIndexChanged;
				do
				{
					originalHandler = assumedHandler;
					EventHandler<ValueChangedEventArgs<uint>> newHandler =
						originalHandler - value;
					assumedHandler =
						Interlocked.CompareExchange(ref performanceIndexChanged, newHandler, originalHandler);
				} while (assumedHandler != originalHandler);
			}
		}

		/// <summary>
		///     Raised when a message was received.
		/// </summary>
		internal event EventHandler<ENet2MessageReceivedEventArgs> ENet2MessageReceived
		{
			add
			{
				EventHandler<ENet2MessageReceivedEventArgs> originalHandler;
				EventHandler<ENet2MessageReceivedEventArgs> assumedHandler = enet2MessageReceived;
				do
				{
					originalHandler = assumedHandler;
					EventHandler<ENet2MessageReceivedEventArgs> newHandler =
						originalHandler + value;
					assumedHandler =
						Interlocked.CompareExchange(ref enet2MessageReceived, newHandler, originalHandler);
				} while (assumedHandler != originalHandler);
			}

			remove
			{
				EventHandler<ENet2MessageReceivedEventArgs> originalHandler;
				EventHandler<ENet2MessageReceivedEventArgs> assumedHandler = enet2MessageReceived;
				do
				{
					originalHandler = assumedHandler;
					EventHandler<ENet2MessageReceivedEventArgs> newHandler =
						originalHandler - value;
					assumedHandler =
						Interlocked.CompareExchange(ref enet2MessageReceived, newHandler, originalHandler);
				} while (assumedHandler != originalHandler);
			}
		}

		#region Specific properties

		/// <summary>
		///     Gets the amount of controllers within this show.
		/// </summary>
		public int ControllersInShow
		{
			// Before the first configuration change this returns -1.
			get { return lastState.Item1; }
		}

		/// <summary>
		///     Gets the amount of connected controllers.
		/// </summary>
		public int ConnectedControllers
		{
			// Before the first configuration change this returns -1.
			get { return lastState.Item2; }
		}

		/// <summary>
		///     Indicates whether this device is muted (won't output sound).
		/// </summary>
		public bool IsMuted
		{
			// Before the first configuration change this reports true.
			get { return lastState.Item3; }
		}

		/// <summary>
		///     Gets a value indicating whether this live device has a web interface.
		/// </summary>
		public override bool HasWebInterface
		{
			get { return true; }
		}

		#endregion
		#region Implementation of IFirmwareUpdateable

		/// <summary>
		///     Gets a value indicating whether files can be uploaded to this device.
		/// </summary>
		/// <returns>Returns <c>True</c>, if files can be uploaded; otherwise, <c>False</c>.</returns>
		public override bool SupportsFileUpload()
		{
			return false;
		}

		/// <summary>
		///     Gets a value indicating whether a firmware upgrade is available.
		/// </summary>
		/// <param name="isCriticalUpdate">
		///     Indicates whether the firmware upgrade is important or critical (e.g. skipping versions).
		/// </param>
		/// <param name="newerVersion">The newer version available.</param>
		/// <returns>Returns <c>True</c> if the firmware is available, otherwise <c>False</c>.</returns>
		public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out IVersionNo newerVersion)
		{
			isCriticalUpdate = false;
			newerVersion = VersionNo.Empty;
			return false;
		}

		/// <summary>
		///     Updates the firmware.
		/// </summary>
		public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
		{
			return false;
		}

		#endregion
		#region Implementation of ISystemDeviceUnit

		/// <summary>
		///     Associates the device unit to a system device.
		/// </summary>
		/// <param name="systemDevice">The system device the device unit should be associated to.</param>
		public override void AssignSystemDevice(ISystemDevice systemDevice)
		{
			// Fetching not supported
		}

		/// <summary>
		///     Removes an associated system device.
		/// </summary>
		public override void RemoveSystemDevice()
		{
			// Fetching not supported
		}
		#endregion
		#region ILiveENetInterface Members

		/// <summary>
		///     Disconnects any interfaces.
		/// </summary>
		public void DisconnectInterfaces()
		{
			// nothing to do
		}

		#endregion

		protected override ENetFileTransfer CreateFileTransferObject(object token, string runPath, string filePath, ENetRunlevel runlevel,
			bool compress, byte[] content, int contentLength)
		{
			return null;
		}
		
		protected override string BuildAddress()
		{
			return null;
		}

		/// <summary>
		///     Assigns the remote device to this helper.
		/// </summary>
		/// <param name="device">The remote device.</param>
		public void SetDevice(IRemoteENet2Device device)
		{
			// Reassigning the same device returns early. This avoids unsubscribing and
			// resubscribing, and avoids clearing the known routes.
			if (ReferenceEquals(device, Device))
				return;

			// unassign old device
			IRemoteENet2Device oldDevice = Device as IRemoteENet2Device;
			// All old subscriptions and routes are released before the base assignment. Otherwise
			// the previous device and its routes would keep forwarding messages into this helper.
			if (oldDevice != null)
			{
				oldDevice.ConnectedToChanged -= device_ConnectedToChanged;
				oldDevice.DeviceConfiguration.Changed -= deviceConfiguration_Changed;
				oldDevice.ENet2MessageReceived -= DeviceENet2MessageReceived;
				var configuration = (oldDevice.DeviceConfiguration as ENet2DeviceConfigurationSympholight);
				// The old configuration's audio player is detached before the new device is
				// assigned.
				configuration?.SetAudioPlayer(null);
				remoteInstanceManager.TaskSelfHandler(this);

				for (int i = 0; i < routes.Count; i++)
				{
					routes[i].ENet2MessageReceived -= DeviceENet2MessageReceived;
				}
				// Routes belong to the old device, so they are dropped together with it.
				routes.Clear();
			}

			AssignDeviceBase(device);

			// Passing null leaves the helper with no device and no subscriptions.
			if (device != null)
			{
				device.ConnectedToChanged += device_ConnectedToChanged;
				device.DeviceConfiguration.Changed += deviceConfiguration_Changed;
				device.ENet2MessageReceived += DeviceENet2MessageReceived;
				var configuration = (device.DeviceConfiguration as ENet2DeviceConfigurationSympholight);
				if (configuration != null)
				{
					SympholightHardwareBase hardwareType = device.DeviceConfiguration.GetPropertyValue<SympholightHardwareBase>(
						ENet2DeviceConfigurationSympholight.HardwareBaseProperty);
					// Only VisionarySL and D6AudioController hardware gets an audio player. For
					// other hardware types the configuration keeps none.
					if (hardwareType == SympholightHardwareBase.VisionarySL || hardwareType == SympholightHardwareBase.D6AudioController)
					{
						configuration.SetAudioPlayer(remoteInstanceManager.GetAudioPlayer(this));
					}
				}
			}
		}

		/// <summary>
		///     Notifies the interface of a secondary route to the device.
		/// </summary>
		public void NotifySecondaryRoute(IRemoteENet2DeviceSympholight remoteDevice)
		{
			// Routes are deduplicated by DiscoveryDevice identity. A second route through the same
			// discovery device is ignored, so its messages are not forwarded twice.
			bool alreadyKnown = false;

			for (int i = 0; i < routes.Count; i++)
			{
				if (routes[i].DiscoveryDevice == remoteDevice.DiscoveryDevice)
				{
					alreadyKnown = true;
					break;
				}
			}

			if (!alreadyKnown)
			{
				routes.Add(remoteDevice);
				// Each route's messages reach the same handler as the primary device's messages.
				// Subscriptions are removed only in SetDevice when the device changes.
				remoteDevice.ENet2MessageReceived += DeviceENet2MessageReceived;
			}
		}

		public override bool RepresentsInternal(IRemoteENetDevice device)
		{
			RemoteENet2DeviceSympholight remote = device as RemoteENet2DeviceSympholight;
			// Matching is by InstanceId against Identifier. It is not by reference, so different
			// route objects for the same instance all match.
			return remote != null && remote.InstanceId == Identifier;
		}

		private void DeviceENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
		{
			// querying instances of remote audio protocol
			remoteInstanceManager.TryHandle(this, e.Message);

			// Every message is offered to remoteInstanceManager first, then forwarded to
			// subscribers whether or not it was handled.
			enet2MessageReceived?.Invoke(this, e);
		}

		private void deviceConfiguration_Changed(object sender, EventArgs e)
		{
			// An ordinal-style invariant comparison detects any name change. lastName starts
			// empty, so the first non-empty name raises NameChanged.
			if (string.Compare(lastName, Name, StringComparison.InvariantCulture) != 0)
			{
				OnNameChanged(new ValueChangedEventArgs<String>(lastName, Name));
				lastName = Name;
			}

			uint newPerformanceIndex =
				Device.DeviceConfiguration.GetPropertyValue<uint>(ENet2DeviceConfigurationSympholight
					.PerformanceIndexProperty);
			if (newPerformanceIndex != PerformanceIndex)
			{
				// The event carries the old value, because PerformanceIndex is only updated after
				// it is raised.
				OnPerformanceIndexChanged(new ValueChangedEventArgs<uint>(PerformanceIndex,
					newPerformanceIndex));
				// Handlers that read PerformanceIndex during the event still see the previous
				// value.
				PerformanceIndex = newPerformanceIndex;
			}

			int newNumberControllersInShow =
				Device.DeviceConfiguration.GetPropertyValue<int>(ENet2DeviceConfigurationSympholight
					.ControllersInShowProperty);
			int newConnectedControllers =
				Device.DeviceConfiguration.GetPropertyValue<int>(ENet2DeviceConfigurationSympholight
					.ConnectedControllersProperty);
			bool newMute =
				Device.DeviceConfiguration.GetPropertyValue<bool>(ENet2DeviceConfigurationSympholight.IsMutedProperty);
			// A status event is raised when any of the three values differs or, even with nothing
			// changed, when more than 30000 ms have passed since the last one, so listeners get a
			// periodic refresh. Subtracting tick counts stays correct across the
			// Environment.TickCount wrap, because int subtraction wraps the same way.
			if (lastState.Item1 != newNumberControllersInShow || lastState.Item2 != newConnectedControllers ||
				lastState.Item3 != newMute ||
				Environment.TickCount - lastTickCount > 30000)
			{
				Tuple<int, int, bool> newState =
					new Tuple<int, int, bool>(newNumberControllersInShow, newConnectedControllers, newMute);
				OnDeviceStatusChanged(
					new ValueChangedEventArgs<Tuple<int, int, bool>>(lastState, newState));
				// lastState and the tick count are replaced only after the event, so handlers see
				// the previous state through the properties.
				lastState = newState;
				lastTickCount = Environment.TickCount;
			}
		}

		private void OnDeviceStatusChanged(ValueChangedEventArgs<Tuple<int, int, bool>> e)
		{
			deviceStatusChanged?.Invoke(this, e);
		}

		/// <summary>
		///     Raises the <see cref="PerformanceIndexChanged" /> event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		private void OnPerformanceIndexChanged(ValueChangedEventArgs<uint> e)
		{
			performanceIndexChanged?.Invoke(this, e);
		}

		private void device_ConnectedToChanged(object sender, ENetDeviceConnectedToChangedEventArgs e)
		{
			RaiseDeviceConnectedToChanged(e);
		}
	}
}
