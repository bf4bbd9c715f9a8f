/*
 * Wraps a Sympl ENet2 remote device as a live interface. It tracks availability against this
 * host's IPv4 addresses, decides on and enqueues firmware uploads, and builds a configuration
 * adapter per hardware type once a system device is assigned. The constructor rejects a null
 * device, fixes the hardware type and identifier, then calls DY, which swaps the wrapped device
 * and moves three event subscriptions from the old device to the new one. Assigning or removing a
 * system device, or V(true), rebuilds the adapter through UpdateDeviceConfiguration and hands it
 * to the device configuration's M. A static constructor keeps one address list that every instance
 * shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;
using EventArgs = System.EventArgs;
using System.IO;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management;

namespace A
{
	internal sealed class ZPY : LiveENetInterface<System.Guid>, Torverex.Devices.Interfaces.Protocols.ENet.Management.ILiveENet2InterfaceSympl, Torverex.Devices.Contracts.Internal.Enet.Management.ILiveENetInterface<System.Guid>, Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice<System.Guid>, Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveDevice, Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.IManagedENetInterface, Torverex.Devices.Contracts.Internal.DeviceManagement.ILiveInterface
	{
		/// <summary>
		/// Text for each hardware type, read by N. Every entry passes the same LFD.K argument, so
		/// each listed type yields the same text, and any unlisted type makes N return null.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType, string> hardwareTypeNames = new Dictionary<SymplHardwareType, string>()
		{
			{ SymplHardwareType.Consolidator, LFD.K(55136) },
			{ SymplHardwareType.ConsolidatorWithMotorBox, LFD.K(55136) },
			{ SymplHardwareType.ConsolidatorOemWithMotorBox, LFD.K(55136) },
			{ SymplHardwareType.XPowerSupply, LFD.K(55136) },
			{ SymplHardwareType.ConsolidatorOem, LFD.K(55136) },
			{ SymplHardwareType.Xamp608V60, LFD.K(55136) },
			{ SymplHardwareType.RelayBox, LFD.K(55136) },
			{ SymplHardwareType.PhIndependent, LFD.K(55136) },
			{ SymplHardwareType.XMotorbox, LFD.K(55136) },
			{ SymplHardwareType.XCube, LFD.K(55136) },
			{ SymplHardwareType.XCubeRGBW120W12VIn, LFD.K(55136) },
			{ SymplHardwareType.XSpectralTuner, LFD.K(55136) },
			{ SymplHardwareType.XSpotRGBWLx, LFD.K(55136) },
			{ SymplHardwareType.XSwitch, LFD.K(55136) },
			{ SymplHardwareType.XKeypad, LFD.K(55136) },
			{ SymplHardwareType.XRelayInf, LFD.K(55136) },
			{ SymplHardwareType.ConsolidatorWithoutMotorBox, LFD.K(55136) },
			{ SymplHardwareType.PhNotIndependent, LFD.K(55136) },
			{ SymplHardwareType.IndependentDaliExtender, LFD.K(55136) },
			{ SymplHardwareType.Acn, LFD.K(55136) },
			{ SymplHardwareType.SensorBox, LFD.K(55136) },
			{ SymplHardwareType.XLedDriver4Ch, LFD.K(55136) }
		};

		/// <summary>
		/// Adapter type for each hardware type, created in UpdateDeviceConfiguration. Types absent
		/// here, such as ConsolidatorOemWithMotorBox, XPowerSupply and Xamp608V60, fall back to
		/// EPY. Activator.CreateInstance needs each listed type to have a constructor accepting
		/// this instance, the system device and the device configuration.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType, System.Type> configurationTypes = new Dictionary<SymplHardwareType, Type>()
		{
			{ SymplHardwareType.Consolidator, typeof(VPY) }, { SymplHardwareType.ConsolidatorWithMotorBox, typeof(BPY) }, { SymplHardwareType.XMotorbox, typeof(UPY) }, { SymplHardwareType.XCube, typeof(UPY) }, { SymplHardwareType.XCubeRGBW120W12VIn, typeof(UPY) }, { SymplHardwareType.XSpectralTuner, typeof(UPY) }, { SymplHardwareType.XSpotRGBWLx, typeof(UPY) }, { SymplHardwareType.XSwitch, typeof(UPY) }, { SymplHardwareType.XKeypad, typeof(UPY) }, { SymplHardwareType.XRelayInf, typeof(UPY) },
			{ SymplHardwareType.ConsolidatorWithoutMotorBox, typeof(CPY) }, { SymplHardwareType.RelayBox, typeof(SymplDaliConfigurationAdapter) }, { SymplHardwareType.ConsolidatorOem, typeof(NPY) }, { SymplHardwareType.PhIndependent, typeof(BPY) }, { SymplHardwareType.PhNotIndependent, typeof(BPY) }, { SymplHardwareType.IndependentDaliExtender, typeof(BPY) }, { SymplHardwareType.Acn, typeof(BPY) }, { SymplHardwareType.SensorBox, typeof(BPY) }, { SymplHardwareType.XLedDriver4Ch, typeof(UPY) }
		};

		/// <summary>
		/// IPv4 addresses of every host adapter, shared by all instances and rebuilt in full by
		/// OnNetworkChanged. IsAvailable checks the device's connected-to address against this
		/// list.
		/// </summary>
		private static readonly System.Collections.Generic.List<System.Net.IPAddress> localAddresses = new List<IPAddress>();

		/// <summary>
		/// Set by AssignSystemDevice and cleared by RemoveSystemDevice. While it is null,
		/// UpdateDeviceConfiguration hands a null adapter to the device configuration.
		/// </summary>
		private Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice assignedSystemDevice;

		private readonly Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType hardwareType;

		static ZPY()
		{
			Torverex.Devices.Network.NetworkInfo.Changed += new System.EventHandler(OnNetworkChanged);
			// The handler is subscribed first and then called directly, so the list is filled
			// before any instance reads it. Null sender and args are harmless because the handler
			// ignores both.
			OnNetworkChanged(null, null);
		}

		/// <summary>
		/// Name last reported by OnConfigurationChanged. Because it starts empty, the first change
		/// that sees a non-empty name raises a rename event from the empty string.
		/// </summary>
		private string lastName = "";

		public ZPY(Torverex.Devices.Contracts.Internal.DeviceManagement.IDevicesManager a, Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl b) : base(a, b, Torverex.Devices.Contracts.Internal.DeviceManagement.LiveDeviceType.ENet2InterfaceSympl)
		{
			if (b == null)
			{
				throw new ArgumentNullException(LFD.K(30311));
			}
			// Hardware type and identifier come from the constructor's device only. DY does not
			// update them, and RepresentsInternal compares against them later.
			hardwareType = b.SymplHardwareType;
			Identifier = b.HardwareUniqueId;
			DY(b);
		}

		public Torverex.Devices.Contracts.Internal.Enet.Protocol.SymplHardwareType HardwareType
		{
			get
			{
				return hardwareType;
			}
		}

		public override bool IsAvailable
		{
			get
			{
				Torverex.Devices.ENet.Management.RemoteENet2Device a = Device as Torverex.Devices.ENet.Management.RemoteENet2Device;
				if (a != null)
				{
					System.Net.IPAddress b = a.DeviceConfiguration.GetPropertyValue<System.Net.IPAddress>(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.ConnectedToIpAddressProperty);
					// A device that is unavailable or cannot use IP is never available. Otherwise
					// a connected-to address of null or IPAddress.Any counts as available. Any
					// specific address must be one of this host's addresses, so a device bound to
					// an address on another machine reports false.
					if (a.Available && a.CanUseIp)
					{
						if (b != null && !System.Net.IPAddress.Any.Equals(b))
						{
							return localAddresses.Contains(b);
						}

						return true;
					}
				}

				return false;
			}
		}

		public override bool HasWebInterface
		{
			get
			{
				return true;
			}
		}

		public override bool SupportsFileUpload()
		{
			return true;
		}

		public override bool IsFirmwareUpdateAvailable(out bool isCriticalUpdate, out Torverex.Devices.Contracts.Internal.Enet.Protocol.IVersionNo newerVersion)
		{
			// Both outputs get defaults first, so every early return leaves them defined.
			isCriticalUpdate = false;
			newerVersion = Torverex.Devices.ENet.Protocol.VersionNo.Empty;
			Torverex.Devices.Contracts.Internal.Enet.Protocol.IVersionNo a;
			Torverex.Devices.ENet.Protocol.ECubeRunlevel b;
			switch (Device)
			{
			// Only RemoteENet2Device exposes the version and runlevel properties, so any other
			// device reports no update.
			case Torverex.Devices.ENet.Management.RemoteENet2Device d:
				a = d.DeviceConfiguration.GetPropertyValue<Torverex.Devices.Contracts.Internal.Enet.Protocol.IVersionNo>(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.SoftwareVersionProperty);
				b = d.DeviceConfiguration.GetPropertyValue<Torverex.Devices.ENet.Protocol.ECubeRunlevel>(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.RunlevelProperty);
				break;
			default:
				return false;
			}

			// In the bootloader runlevel an update is reported without comparing versions, and the
			// outputs keep their defaults.
			if (b == Torverex.Devices.ENet.Protocol.ECubeRunlevel.Bootloader)
			{
				return true;
			}

			// Otherwise ALY.K makes the decision and fills the outputs from the device type,
			// hardware type and current version.
			return ALY.K(ENetDeviceType, HardwareType, a, out isCriticalUpdate, out newerVersion);
		}

		public override bool UpdateFirmware(object token, bool retryOnError, bool ignorePreviousVersion)
		{
			Torverex.Devices.Contracts.Internal.Enet.Protocol.IVersionNo a;
			Torverex.Devices.ENet.Protocol.ECubeRunlevel b;
			switch (Device)
			{
			case Torverex.Devices.ENet.Management.RemoteENet2Device d:
				a = d.DeviceConfiguration.GetPropertyValue<Torverex.Devices.Contracts.Internal.Enet.Protocol.IVersionNo>(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.SoftwareVersionProperty);
				b = d.DeviceConfiguration.GetPropertyValue<Torverex.Devices.ENet.Protocol.ECubeRunlevel>(Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl.RunlevelProperty);
				break;
			default:
				return false;
			}

			bool x;
			Torverex.Devices.Contracts.Internal.Enet.Protocol.IVersionNo y;
			// ignorePreviousVersion or the bootloader runlevel forces the upload. Otherwise ALY.K
			// decides, and the critical flag and version it returns are discarded.
			if (ignorePreviousVersion || b == Torverex.Devices.ENet.Protocol.ECubeRunlevel.Bootloader ? true : ALY.K(ENetDeviceType, HardwareType, a, out x, out y))
			{
				// A null stream skips the upload and returns false. The using block disposes the
				// stream as soon as EnqueueFirmwareUpload returns.
				System.IO.Stream @as = ALY.K(ENetDeviceType, HardwareType, a);
				if (@as != null)
				{
					using (System.IO.Stream by = @as)
					{
						return EnqueueFirmwareUpload(token, LFD.K(55105), retryOnError, by, true);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Writes this device's identifier into the unique-id attribute of the system device's sole
		/// Sympl bus interface, if there is one, and rebuilds the adapter for it.
		/// </summary>
		public override void AssignSystemDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice)
		{
			((Torverex.Devices.Contracts.Internal.Configuration.Attributes.IAttributedElement)systemDevice.FindSoleInterface(Torverex.Devices.Description.SymplBusInterface.Type))?.SetAttributeValue(Torverex.Devices.Description.SymplBusInterface.AttributeUniqueId, Identifier);
			// The field is stored before the rebuild, because UpdateDeviceConfiguration reads it
			// to decide whether to build an adapter.
			assignedSystemDevice = systemDevice;
			UpdateDeviceConfiguration();
		}

		public override void RemoveSystemDevice()
		{
			// Clearing the field first makes UpdateDeviceConfiguration pass null, which detaches
			// the adapter.
			assignedSystemDevice = null;
			UpdateDeviceConfiguration();
		}

		/// <summary>
		/// Replaces the wrapped device. Passing the current device again does nothing, so handlers
		/// are never attached twice. An old Sympl device has its adapter detached through M(null)
		/// and all three handlers removed before the base swaps Device. A non-null new device then
		/// receives the same three handlers; its adapter is not rebuilt here.
		/// </summary>
		public void DY(Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl a)
		{
			if (a == Device)
			{
				return;
			}

			if (Device is Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remoteENet2DeviceSympl)
			{
				((Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl)(object)remoteENet2DeviceSympl.DeviceConfiguration).M(null);
				remoteENet2DeviceSympl.ConnectedToChanged -= new System.EventHandler<Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENetDeviceConnectedToChangedEventArgs>(this.OnConnectedToChanged);
				remoteENet2DeviceSympl.DeviceConfiguration.Changed -= new System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<Torverex.Contracts.Internal.Devices.PropertyDescriptorBase>>(OnConfigurationChanged);
				remoteENet2DeviceSympl.ENet2MessageReceived -= new System.EventHandler<Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs>(this.OnENet2MessageReceived);
			}

			base.DY(a);
			if (a != null)
			{
				a.ConnectedToChanged += new System.EventHandler<Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENetDeviceConnectedToChangedEventArgs>(this.OnConnectedToChanged);
				a.DeviceConfiguration.Changed += new System.EventHandler<Torverex.Contracts.Internal.Common.ValueEventArgs<Torverex.Contracts.Internal.Devices.PropertyDescriptorBase>>(OnConfigurationChanged);
				a.ENet2MessageReceived += new System.EventHandler<Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs>(this.OnENet2MessageReceived);
			}
		}

		public override bool RepresentsInternal(Torverex.Devices.Contracts.Internal.Enet.Management.IRemoteENetDevice device)
		{
			// True only for a Sympl device whose unique id and hardware type both match this
			// instance; any other device type gives false.
			if (device is Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remoteENet2DeviceSympl)
			{
				if (Identifier.Equals(remoteENet2DeviceSympl.HardwareUniqueId))
				{
					return HardwareType == remoteENet2DeviceSympl.SymplHardwareType;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Relays each ENet2 message from the current device, with this instance as sender.
		/// </summary>
		public event System.EventHandler<Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs> MessageReceived;

		/// <summary>
		/// Rebuilds the adapter only when the argument is true; false does nothing.
		/// </summary>
		protected override void V(bool a)
		{
			if (a)
			{
				UpdateDeviceConfiguration();
			}
		}

		/// <summary>
		/// Runs the base behaviour, then copies the flag onto the device's IsMuted. Device must be
		/// non-null at this point.
		/// </summary>
		protected override void K(bool a)
		{
			base.K(a);
			Device.IsMuted = a;
		}

		/// <summary>
		/// Builds a VZD transfer for a Sympl device and forwards every argument unchanged. Any
		/// other device gets null.
		/// </summary>
		protected override Torverex.Devices.ENet.Management.ENetFileTransfer F(object a, string b, string e, Torverex.Devices.Contracts.Internal.Enet.Protocol.ENetRunlevel x, bool y, byte[] @as, int by)
		{
			if (!(Device is Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl @do))
			{
				return null;
			}

			return new VZD(@do, a, b, e, x, y, @as, by);
		}

		protected override string N()
		{
			if (!hardwareTypeNames.TryGetValue(HardwareType, out var value))
			{
				return null;
			}

			return value;
		}

		private static void OnNetworkChanged(object a, System.EventArgs b)
		{
			// The list is cleared and refilled rather than patched, so addresses of removed
			// adapters drop out. Only the first address of each IPv4 pair is kept.
			localAddresses.Clear();
			foreach (Torverex.Devices.Network.AdapterInfo item in Torverex.Devices.Network.NetworkInfo.Adapters)
			{
				foreach ((System.Net.IPAddress item2, System.Net.IPAddress _) in item.Ipv4Addresses)
				{
					localAddresses.Add(item2);
				}
			}
		}

		private void UpdateDeviceConfiguration()
		{
			// Only Sympl devices get an adapter; other device types are left as they are.
			switch (Device)
			{
			case Torverex.Devices.ENet.Management.RemoteENet2DeviceSympl remoteENet2DeviceSympl:
			{
				UZD config = null;
				if (assignedSystemDevice != null)
				{
					if (!configurationTypes.TryGetValue(HardwareType, out var value))
					{
						value = typeof(EPY);
					}

					// Activator picks the constructor matching this instance, the system device
					// and the device configuration. The as cast gives null if the created object
					// is not a UZD.
					config = Activator.CreateInstance(value, this, assignedSystemDevice, remoteENet2DeviceSympl.DeviceConfiguration) as UZD;
				}

				((Torverex.Devices.ENet.Management.ENet2DeviceConfigurationSympl)(object)remoteENet2DeviceSympl.DeviceConfiguration).M(config);
				break;
			}
			}
		}

		private void OnENet2MessageReceived(object a, Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENet2MessageReceivedEventArgs b)
		{
			this.MessageReceived?.Invoke(this, b);
		}

		private void OnConfigurationChanged(object a, System.EventArgs b)
		{
			// Uses a culture-invariant compare. An event is raised only when Name differs from the
			// last reported value, so configuration changes that leave the name alone raise
			// nothing.
			if (string.Compare(lastName, Name, StringComparison.InvariantCulture) != 0)
			{
				// The old value goes into the event before lastName takes the new one.
				MY(new ValueChangedEventArgs<System.String>(lastName, Name));
				lastName = Name;
			}
		}

		private void OnConnectedToChanged(object a, Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs.ENetDeviceConnectedToChangedEventArgs b)
		{
			// Passes the device's connected-to change straight to MY without altering it.
			MY(b);
		}
	}
}
