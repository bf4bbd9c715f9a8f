/*
 * Holds three live-device classes. TelnetInterfaceDevice is a live Modbus serial RS-485 endpoint
 * keyed by a Guid; it always reports itself available and ignores received serial data.
 * EthernetSerialBridgeDevice is a Telnet live device keyed by an IP endpoint; its online and
 * available flags are set from outside, and each set raises a change event. It creates an
 * EthernetSerialBridgeConfiguration in its constructor and disposes it in RemoveSystemDevice. That
 * configuration mirrors the system device's name into its Name property by listening to model
 * attribute changes until it is disposed.
 */
using System;
using System.Net;
using Torverex.Base.Devices;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces.Modbus;

namespace Torverex.Devices.Interfaces.Serial.LiveDevices;

internal sealed class TelnetInterfaceDevice : ALiveInterface, ILiveModbusSerialInterface, ILiveSerialRs485BusEndpoint, ILiveDevice<Guid>, ILiveDevice
{
	private bool _isDeviceNotificationEnabled;

	private IDeviceConfiguration _deviceConfiguration;

	/// <summary>
	/// The base constructor runs first, then the Guid identifier is stored.
	/// </summary>
	public TelnetInterfaceDevice(IDevicesManager devicesManager, ISystemDeviceType type, Guid identifier, ISympholightConfigurationInternal configuration)
		: base(devicesManager, type, configuration)
	{
		Identifier = identifier;
	}

	/// <summary>
	/// Always true, regardless of any connection state.
	/// </summary>
	public override bool IsAvailable => true;

	public override bool IsDeviceNotificationEnabled
	{
		get
		{
			return _isDeviceNotificationEnabled;
		}
		set
		{
			_isDeviceNotificationEnabled = value;
		}
	}

	public override IDeviceConfiguration DeviceConfiguration
	{
		get
		{
			return _deviceConfiguration;
		}
		protected set
		{
			_deviceConfiguration = value;
		}
	}

	/// <summary>
	/// Received serial data is discarded.
	/// </summary>
	protected override void ProcessDataReceivedEvent(SerialDataReceivedEventArgs eventArgs)
	{
	}

	/// <summary>
	/// Defers entirely to the base class, as does RemoveSystemDevice.
	/// </summary>
	public override void AssignSystemDevice(ISystemDevice systemDevice)
	{
		base.AssignSystemDevice(systemDevice);
	}

	public override void RemoveSystemDevice()
	{
		base.RemoveSystemDevice();
	}
}

internal sealed class EthernetSerialBridgeDevice : AEthernetSerialBridge<IPEndPoint>
{
	private readonly ISystemDevice _systemDevice;

	private readonly EthernetSerialBridgeConfiguration _ethernetSerialBridgeConfiguration;

	private bool _isOnline;

	private bool _isAvailable;

	private bool _isDeviceNotificationEnabled;

	/// <summary>
	/// The endpoint becomes the identifier. The configuration starts with the default bridge name
	/// and is later renamed by model changes.
	/// </summary>
	public EthernetSerialBridgeDevice(IDevicesManager devicesManager, ISystemDevice systemDevice, IPEndPoint telnetEndpoint, StringPropertyDescriptor namePropertyDescriptor)
		: base(devicesManager, LiveDeviceType.Telnet)
	{
		Identifier = telnetEndpoint;
		_systemDevice = systemDevice;
		_ethernetSerialBridgeConfiguration = new EthernetSerialBridgeConfiguration(Resources.EthernetSerialBridgeDefaultName, systemDevice, namePropertyDescriptor);
	}

	public override bool IsOnline => _isOnline;

	public override bool IsAvailable => _isAvailable;

	public override IDeviceConfiguration DeviceConfiguration
	{
		get
		{
			return _ethernetSerialBridgeConfiguration;
		}
		// The setter discards any value, so the configuration object is fixed for the device's
		// lifetime.
		protected set
		{
		}
	}

	public override bool IsDeviceNotificationEnabled
	{
		get
		{
			return _isDeviceNotificationEnabled;
		}
		set
		{
			_isDeviceNotificationEnabled = value;
		}
	}

	/// <summary>
	/// Accepts only the exact system device given at construction, compared by reference, and
	/// stores nothing. Any other device, including null, throws ArgumentException.
	/// </summary>
	public override void AssignSystemDevice(ISystemDevice systemDevice)
	{
		if (systemDevice != _systemDevice)
		{
			throw new ArgumentException(Resources.TelnetSocketConnection_InvalidSystemDevice, "systemDevice");
		}
	}

	/// <summary>
	/// Disposing the configuration detaches its model handler, so later renames are no longer
	/// mirrored into the Name property.
	/// </summary>
	public override void RemoveSystemDevice()
	{
		_ethernetSerialBridgeConfiguration.Dispose();
	}

	/// <summary>
	/// Raises DeviceStateChanged on every call, even when the value does not change.
	/// </summary>
	internal void SetRemoteStateOnline(bool isOnline)
	{
		_isOnline = isOnline;
		OnDeviceStateChanged(EventArgs.Empty);
	}

	/// <summary>
	/// Like SetRemoteStateOnline, it raises the availability event whether or not the value
	/// changed.
	/// </summary>
	internal void SetPortAvailability(bool isAvailable)
	{
		_isAvailable = isAvailable;
		OnDeviceAvailabilityChanged(EventArgs.Empty);
	}
}

internal sealed class EthernetSerialBridgeConfiguration : DeviceConfiguration, IDisposable
{
	private readonly ISystemDevice _systemDevice;

	private bool _isDisposed;

	public EthernetSerialBridgeConfiguration(string name, ISystemDevice systemDevice, StringPropertyDescriptor namePropertyDescriptor)
		: base(namePropertyDescriptor)
	{
		// The Name property is registered before its first value is set.
		RegisterProperty<string>(NameProperty);
		_systemDevice = systemDevice;
		SetPropertyValueInternal<string>(NameProperty, name);
		// The handler listens to the whole model, so it must filter for this device's name
		// attribute.
		_systemDevice.Model.AttributeChanged += OnSystemDeviceAttributeChanged;
	}

	/// <summary>
	/// The _isDisposed flag makes repeated Dispose calls unsubscribe only once.
	/// </summary>
	public void Dispose()
	{
		if (!_isDisposed)
		{
			_systemDevice.Model.AttributeChanged -= OnSystemDeviceAttributeChanged;
			_isDisposed = true;
		}
	}

	public override void StartSaveConfiguration()
	{
	}

	private void OnSystemDeviceAttributeChanged(object sender, AttributeEventArgs eventArgs)
	{
		// Only a change to the name attribute owned by this very system device updates Name.
		// Changes to other attributes or other devices in the model are ignored.
		if (eventArgs.Attribute.Descriptor == eventArgs.Attribute.Owner.NameAttributeDescriptor && eventArgs.Attribute.Owner == _systemDevice)
		{
			SetPropertyValueInternal<string>(NameProperty, ((StringAttribute)eventArgs.Attribute).Value);
		}
	}
}
