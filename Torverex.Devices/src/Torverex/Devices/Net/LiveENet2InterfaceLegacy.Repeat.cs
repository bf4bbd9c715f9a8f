/*
 * Wraps a legacy ENet2 remote device as a live interface. The constructor stores the device MAC as
 * the identifier and calls SetDevice, which moves the configuration, connected-to and message
 * subscriptions from any previous device to the new one. Availability also checks the device's
 * connected-to address against a static list of local IPv4 addresses. OnNetworkChanged rebuilds
 * that list once at type initialization and again on every NetworkInfo.Changed. Firmware checks
 * and uploads read the software version and runlevel from the device configuration, and incoming
 * ENet2 messages are raised again with this object as sender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Enet.Management;
using Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;
using Torverex.Devices.ENet.Management;
using Torverex.Devices.ENet.Protocol;
using Torverex.Devices.Network;

namespace Torverex.Devices.Net
{
	internal sealed class MPY : Torverex.Devices.Interfaces.Protocols.ENet.Management.LiveENetInterface<PhysicalAddress>, ILiveENet2InterfaceLegacy, ILiveENetInterface<PhysicalAddress>, ILiveDevice<PhysicalAddress>, ILiveDevice, IManagedENetInterface,
		ILiveInterface
	{
		private static readonly Dictionary<ENetDeviceType, string> webInterfaceNames;
		/// <summary>
		/// Shared by every instance. It holds the first address of each IPv4 pair from every
		/// adapter, and its contents are replaced in place on each network change.
		/// </summary>
		private static readonly List<IPAddress> localAddresses;
		/// <summary>
		/// Backing delegate for ENet2MessageReceived. The accessors swap it with compare-exchange
		/// loops, so concurrent subscribers do not overwrite each other's changes.
		/// </summary>
		private EventHandler<ENet2MessageReceivedEventArgs> messageReceivedHandlers;

		public MPY(IDevicesManager devicesManager, IRemoteENet2DeviceLegacy device)
			: base(devicesManager, device, LiveDeviceType.ENet2)
		{
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}
			// Set before SetDevice; RepresentsInternal matches devices against this MAC.
			Identifier = device.Mac;
			this.SetDevice(device);
		}

		public override bool IsAvailable
		{
			get
			{
				if (Device is RemoteENet2Device remoteENet2Device)
				{
					IPAddress propertyValue = remoteENet2Device.DeviceConfiguration.GetPropertyValue<IPAddress>(ENet2DeviceConfigurationLegacy.ConnectedToIpAddressProperty);
					return remoteENet2Device.Available && remoteENet2Device.CanUseIp && (propertyValue == null || IPAddress.Any.Equals(propertyValue) || localAddresses.Contains(propertyValue));
				}
				return false;
			}
		}

		public event EventHandler<ENet2MessageReceivedEventArgs> ENet2MessageReceived
		{
			add
			{
				EventHandler<ENet2MessageReceivedEventArgs> eventHandler = this.messageReceivedHandlers;
				EventHandler<ENet2MessageReceivedEventArgs> eventHandler2;
				// CompareExchange returns the value it found. If that equals the snapshot, the
				// combined delegate was stored; otherwise another thread changed the field and the
				// loop retries with the newer value.
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ENet2MessageReceivedEventArgs> value2 = (EventHandler<ENet2MessageReceivedEventArgs>)Delegate.Combine(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<ENet2MessageReceivedEventArgs>>(ref this.messageReceivedHandlers, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
			remove
			{
				EventHandler<ENet2MessageReceivedEventArgs> eventHandler = this.messageReceivedHandlers;
				EventHandler<ENet2MessageReceivedEventArgs> eventHandler2;
				// Same retry scheme as add, with the handler removed instead of combined.
				do
				{
					eventHandler2 = eventHandler;
					EventHandler<ENet2MessageReceivedEventArgs> value2 = (EventHandler<ENet2MessageReceivedEventArgs>)Delegate.Remove(eventHandler2, value);
					eventHandler = Interlocked.CompareExchange<EventHandler<ENet2MessageReceivedEventArgs>>(ref this.messageReceivedHandlers, value2, eventHandler2);
				}
				while ((object)eventHandler != eventHandler2);
			}
		}

		public override bool HasWebInterface
		{
			get
			{
				// Only these four types qualify, although the render-engine types also have
				// entries in webInterfaceNames.
				return ENetDeviceType == ENetDeviceType.ENC_1 || ENetDeviceType == ENetDeviceType.ECS_1_1 || ENetDeviceType == ENetDeviceType.Display_1 || ENetDeviceType == ENetDeviceType.XDS;
			}
		}

		public override bool SupportsFileUpload()
		{
			return true;
		}

		public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out IVersionNo newerVersion)
		{
			isCriticalUpdate = false;
			newerVersion = VersionNo.Empty;
			if (!(Device is RemoteENet2Device remoteENet2Device))
			{
				return false;
			}
			IVersionNo propertyValue = remoteENet2Device.DeviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationLegacy.SoftwareVersionProperty);
			ENetDeviceInfoButlerXtRunlevel propertyValue2 = remoteENet2Device.DeviceConfiguration.GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>(ENet2DeviceConfigurationLegacy.RunlevelProperty);
			if (ALY.K(this.ENetDeviceType, SymplHardwareType.x508_1nxx, propertyValue, out isCriticalUpdate, out newerVersion))
			{
				// An update reported by ALY.K counts as critical only when the device is not
				// running its bootloader.
				isCriticalUpdate &= propertyValue2 != ENetDeviceInfoButlerXtRunlevel.Bootloader;
				return true;
			}
			// With no newer version, a device in bootloader still reports an update as available,
			// but not as critical; newerVersion keeps whatever ALY.K wrote.
			isCriticalUpdate = false;
			return propertyValue2 == ENetDeviceInfoButlerXtRunlevel.Bootloader;
		}

		public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
		{
			if (!(Device is RemoteENet2Device remoteENet2Device))
			{
				return false;
			}
			IVersionNo propertyValue = remoteENet2Device.DeviceConfiguration.GetPropertyValue<IVersionNo>(ENet2DeviceConfigurationLegacy.SoftwareVersionProperty);
			ENetDeviceInfoButlerXtRunlevel propertyValue2 = remoteENet2Device.DeviceConfiguration.GetPropertyValue<ENetDeviceInfoButlerXtRunlevel>(ENet2DeviceConfigurationLegacy.RunlevelProperty);
			Stream stream;
			bool flag;
			// Uploads when forced, when in bootloader, or when a newer version exists; the out
			// values of the check are discarded.
			if (ignorePreviousVersion || propertyValue2 == ENetDeviceInfoButlerXtRunlevel.Bootloader || ALY.K(ENetDeviceType, SymplHardwareType.x508_1nxx, propertyValue, out flag, out var _))
			{
				stream = ALY.K(ENetDeviceType, SymplHardwareType.x508_1nxx, propertyValue);
				if (stream != null)
				{
					// The package stream is disposed once the upload is enqueued, and the method
					// returns the enqueue result.
					using (stream)
					{
						flag = base.EnqueueFirmwareUpload(token, "Package bootbarrio.bin", retryOnError, stream, compress: true);
					}
					return flag;
				}
			}
			// Reached when no upload condition holds or no package stream was obtained.
			return false;
		}

		public override void AssignSystemDevice(ISystemDevice systemDevice)
		{
			// Writes the MAC into the system device's sole Ethernet bus interface if one is found;
			// otherwise nothing changes.
			systemDevice.FindSoleInterface(Description.EthernetBusInterface.Type)?.SetAttributeValue(Description.EthernetBusInterface.AttributeMac, Identifier);
		}

		public override void RemoveSystemDevice()
		{
		}

		protected override ENetFileTransfer F(object token, string name, string path, ENetRunlevel runlevel, bool compress, byte[] data, int size)
		{
			if (!(Device is RemoteENet2DeviceLegacy remoteENet2DeviceLegacy))
			{
				// Non-legacy devices get no transfer object.
				return null;
			}
			return new NZD(remoteENet2DeviceLegacy, token, name, path, runlevel, compress, data, size);
		}

		protected override string N()
		{
			// Device types without an entry in the table yield null.
			if (!webInterfaceNames.TryGetValue(ENetDeviceType, out var value))
			{
				return null;
			}
			return value;
		}

		/// <summary>
		/// Runs once per process. The static handler stays subscribed to NetworkInfo.Changed, and
		/// calling it with null arguments fills localAddresses before any instance uses it.
		/// </summary>
		static MPY()
		{
			webInterfaceNames = new Dictionary<ENetDeviceType, string>
			{
				{
					ENetDeviceType.ENC_1,
					"'255.255.255.255' ()"
				},
				{
					ENetDeviceType.RenderEngineCrux,
					"'255.255.255.254' ()"
				},
				{
					ENetDeviceType.RenderEngineHades,
					"'255.255.255.254' ()"
				},
				{
					ENetDeviceType.ECS_1_1,
					"'255.255.255.253' ()"
				},
				{
					ENetDeviceType.Display_1,
					"'255.255.255.252' ()"
				},
				{
					ENetDeviceType.XDS,
					"'255.255.255.255' ()"
				}
			};
			localAddresses = new List<IPAddress>();
			NetworkInfo.Changed += OnNetworkChanged;
			OnNetworkChanged(null, null);
		}

		public void SetDevice(IRemoteENet2DeviceLegacy device)
		{
			// Passing the current device again returns early, so its handlers are not subscribed
			// twice.
			if (device == Device)
			{
				return;
			}
			// Only a legacy device can carry these subscriptions, so only such a device is
			// unsubscribed.
			if (Device is RemoteENet2DeviceLegacy remoteENet2DeviceLegacy)
			{
				remoteENet2DeviceLegacy.ConnectedToChanged -= this.OnConnectedToChanged;
				remoteENet2DeviceLegacy.DeviceConfiguration.Changed -= OnConfigurationChanged;
				remoteENet2DeviceLegacy.ENet2MessageReceived -= this.OnENet2MessageReceived;
			}
			DY(device);
			// A null device leaves the interface with no subscriptions.
			if (device != null)
			{
				device.ConnectedToChanged += this.OnConnectedToChanged;
				device.DeviceConfiguration.Changed += OnConfigurationChanged;
				device.ENet2MessageReceived += this.OnENet2MessageReceived;
			}
		}

		public override bool RepresentsInternal(IRemoteENetDevice device)
		{
			return Identifier.Equals(device.Mac);
		}

		private static void OnNetworkChanged(object sender, EventArgs e)
		{
			localAddresses.Clear();
			foreach (AdapterInfo adapter in NetworkInfo.Adapters)
			{
				foreach ((IPAddress, IPAddress) address in adapter.Ipv4Addresses)
				{
					localAddresses.Add(address.Item1);
				}
			}
		}

		private void OnENet2MessageReceived(object sender, ENet2MessageReceivedEventArgs e)
		{
			this.messageReceivedHandlers?.Invoke(this, e);
		}

		/// <summary>
		/// Starts empty. The first configuration change with Name "Hall" therefore reports "" to
		/// "Hall", and later changes report only when the name actually differs.
		/// </summary>
		private string lastName = "";
		private void OnConfigurationChanged(object sender, EventArgs e)
		{
			// Other configuration changes that leave Name unchanged raise nothing.
			if (string.Compare(lastName, Name, StringComparison.InvariantCulture) != 0)
			{
				MY(new global::Torverex.Contracts.Internal.EventArgs.ValueChangedEventArgs<string>(lastName, Name));
				lastName = Name;
			}
		}

		private void OnConnectedToChanged(object sender, ENetDeviceConnectedToChangedEventArgs e)
		{
			MY(e);
		}

		protected override void K(bool muted)
		{
			base.K(muted);
			// The base handling runs first, then the mute state is pushed to the device itself.
			Device.IsMuted = muted;
		}
	}
}
