/*
 * Represents one master controller as a managed live device. Commands go out through a controller
 * object that stays null until UpdateController supplies it, so Send, RestartDevice,
 * ResetToDefaults, Ping and notification changes send nothing before then. The instance is bound
 * to at most one system device at a time and writes its Identifier onto that device's mDNS
 * discoverable bus interface. Ping uses up a countdown of five, which ResetPingCounter or
 * UpdateConfiguration restores.
 */
using System;
using System.Net;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
using Torverex.Devices.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Newtonsoft.Json.Linq;
using Torverex.Devices.Configuration.Types;

namespace A
{
	internal sealed class SymplTraceMasterController : OJD<string>, IManagedSymplTraceMasterDevice, ILiveSymplTraceController<string>
	{
		#region Instance Fields

		private Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice;

		private XXY controller;

		/// <summary>
		///   Indicates whether this instance has been disposed.
		/// </summary>
		private bool disposed;

		/// <summary>
		///   Indicates whether this instance is available.
		/// </summary>
		private bool isAvailable = true;
		private bool isDeviceNotificationEnabled;

		/// <summary>
		/// Ping keeps decrementing after zero, so this value can go negative until one of the reset
		/// methods runs.
		/// </summary>
		private volatile int remainingPings = 5;

		private readonly ISystemDeviceType systemDeviceType;

		private Torverex.Contracts.Internal.Devices.IDeviceConfiguration deviceConfiguration;
		#endregion

		#region Constructors

		/// <summary>
		/// Starts with no controller, no system device and availability true; the configuration is
		/// built from the identifier, the echo ping address and the MAC address.
		/// </summary>
		public SymplTraceMasterController(IDevicesManager manager, ISystemDeviceType type, string identifier, IPAddress echoPingIP, string macAddress) : base(manager, LiveDeviceType.SympholightMasterController)
		{
			systemDeviceType = type;
			Identifier = identifier;
			DeviceConfiguration = new SymplTraceControllerDeviceConfiguration(identifier, echoPingIP, macAddress);
		}

		#endregion

		#region Methods

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		///   Disposes of this instance, cleaning up resources as necessary.
		/// </summary>
		/// <param name = "disposing">Indicates whether Dispose() was called.</param>
		private void Dispose(bool disposing)
		{
			// A second call does nothing; disposing only detaches the system device.
			if (disposed)
			{
				return;
			}

			if (disposing)
			{
				RemoveSystemDevice();
			}

			disposed = true;
		}
		#endregion

		#region IManagedSymplTraceMasterDevice members

		public ISystemDeviceType SystemDeviceType => systemDeviceType;

		#endregion
		#region IManagedDevice Members

		public override bool IsOnline
		{
			get
			{
				// Reports online whether or not a controller is attached; availability is tracked
				// separately in isAvailable.
				return true;
			}
		}

		public override bool IsAvailable
		{
			get
			{
				return isAvailable;
			}
		}

		public override bool IsDeviceNotificationEnabled
		{
			get
			{
				return isDeviceNotificationEnabled;
			}
			set
			{
				isDeviceNotificationEnabled = value;
				// The stored flag always changes, but the packet is sent only when a controller is
				// attached, and it is sent on every set, even when the value is unchanged.
				controller?.K(IXY.DeviceNotification, new JObject{ [LFD.K(30311)] = 0, [LFD.K(30324)] = value });
			}
		}

		public override Torverex.Contracts.Internal.Devices.IDeviceConfiguration DeviceConfiguration
		{
			get
			{
				return deviceConfiguration;
			}

			protected set
			{
				deviceConfiguration = value;
			}
		}
		public override void AssignSystemDevice(Torverex.Devices.Contracts.Internal.Configuration.ISystemDevice systemDevice)
		{
			// Assigning the same device again, or any device after RemoveSystemDevice, is allowed;
			// assigning a different device while one is bound throws ArgumentException.
			if (this.systemDevice != null && systemDevice != this.systemDevice)
			{
				throw new ArgumentException(LFD.K(30339), LFD.K(30458));
			}
			// If the device has no sole mDNS discoverable bus interface, the attribute write below
			// is skipped.
			this.systemDevice = systemDevice;

			((Torverex.Devices.Contracts.Internal.Configuration.Attributes.IAttributedElement) systemDevice.FindSoleInterface(MDnsDiscoverableBusInterface.Type))?.SetAttributeValue((IAttributeDescriptor<string>)MDnsDiscoverableBusInterface.AttributeIdentifier, Identifier);

		}

		public override void RemoveSystemDevice()
		{
			systemDevice = null;
		}

		public void RestartDevice()
		{
			this.controller?.K(IXY.RestartDevice, null);
		}

		public void ResetToDefaults()
		{
			this.controller?.K(IXY.ResetToDefault, null);
		}
		#endregion

		#region Controller callback methods

		// Passes the packet to the controller.
		internal void Send(IXY packetType, JObject payload = null)
		{
			controller?.K(packetType, payload);
		}

		internal void UpdateController(bool isOnline, XXY controller)
		{
			// Passing null here stops all outgoing packets until another controller is supplied.
			this.controller = controller;
			this.isAvailable = isOnline;
			MY(System.EventArgs.Empty);
		}

		internal void ResetPingCounter()
		{
			remainingPings = 5;
		}

		#region ILiveSymplTraceControllerInterface

		/// <summary>
		/// Flags a possible change in the related host name.
		/// </summary>
		internal void OnHostNameMayHaveChanged()
		{
			base.MY();
		}

		/// <summary>
		/// Posts an event containing both old and new host name.
		/// </summary>
		internal void OnHostNameChanged(string oldHostName, string newHostName)
		{
			base.MY(new ValueChangedEventArgs<string>(oldHostName, newHostName));
		}
		#endregion

		internal void UpdateConfiguration(IPAddress echoPingIP, string macAddress)
		{
			// In the next line, the cast throws InvalidCastException if the configuration is of
			// another type; the null check covers only a missing configuration.
			remainingPings = 5;
			((SymplTraceControllerDeviceConfiguration) DeviceConfiguration)?.O(echoPingIP, macAddress);
		}

		internal bool Ping()
		{
			this.controller?.K(IXY.Ping, null);
			// The post-decrement compares the old value. After a reset, the first five calls
			// return true (5, 4, 3, 2, 1 are all above 0), and the sixth returns false, leaving
			// the counter at -1. The ping packet is sent regardless of the result.
			return remainingPings-- > 0;
		}

		internal void CreateBusInterfaces()
		{
			this.MY(new[] { new KJD(this, SymplTraceSensorBus.MasterBusInterfaceType) });
		}

		#endregion

		/// <summary>
		///   Sets the muted state and passes it on to the controller.
		/// </summary>
		/// <param name="isMuted">Determine if the device is muted or not</param>
		protected override void K(bool isMuted)
		{
			// Base state is updated first. With no controller attached, the muted state is kept
			// only in the base class.
			base.K(isMuted);

			// Pass along to our proxy
			if (controller != null)
			{
				controller.IsMuted = isMuted;
			}
		}
	}
}
