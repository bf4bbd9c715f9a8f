/*
 * Represents a serial port as a live device whose online and available flags are set from outside
 * through SetIsOnline and SetIsAvailable, each raising its change event. Its name lives in a
 * configuration object that follows the system device's name attribute, and SetName overwrites it
 * and reports a change. Mute changes are passed on as LivePortMutedChanged, so an owning interface
 * can close or reopen its port.
 */
using System;
using Torverex.Base.Utils;
using Torverex.Contracts;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Contracts.Internal.EventArgs;
using A;

namespace Torverex.Devices.Internal;

internal sealed class SerialPortLiveDevice : LiveInterface<string>
{
	private readonly SerialPortDeviceConfiguration deviceConfiguration;

	private readonly ISystemDevice systemDevice;

	private bool _IsOnline;

	private bool _IsAvailable;

	private bool _IsDeviceNotificationEnabled;

	public override bool IsOnline => _IsOnline;

	public override bool IsAvailable => _IsAvailable;

	public override IDeviceConfiguration DeviceConfiguration
	{
		get
		{
			return deviceConfiguration;
		}
		// Writes are ignored, so the configuration built in the constructor stays the only one.
		protected set
		{
		}
	}

	public override bool IsDeviceNotificationEnabled
	{
		get
		{
			return _IsDeviceNotificationEnabled;
		}
		set
		{
			_IsDeviceNotificationEnabled = value;
		}
	}

	public event EventHandler<bool> LivePortMutedChanged;

	internal SerialPortLiveDevice(DevicesManager devicesManager, ISystemDevice systemDevice, string identifier, StringPropertyDescriptor nameAttributeDescriptor)
		: base(devicesManager, LiveDeviceType.SerialPort)
	{
		this.systemDevice = systemDevice;
		base.Identifier = identifier;
		// The configuration subscribes to the model's attribute events; RemoveSystemDevice
		// disposes it to unsubscribe.
		deviceConfiguration = new SerialPortDeviceConfiguration(systemDevice, nameAttributeDescriptor);
	}

	public override void AssignSystemDevice(ISystemDevice systemDevice)
	{
		// The live device stays bound to the system device given at construction; any other
		// assignment is rejected.
		if (systemDevice != this.systemDevice)
		{
			throw new ArgumentException("Illegal SystemDevice assignment", nameof(systemDevice));
		}
	}

	public override void RemoveSystemDevice()
	{
		deviceConfiguration.Dispose();
	}

	internal void SetIsOnline(bool isOnline)
	{
		// The event fires on every call, even when the value is unchanged.
		_IsOnline = isOnline;
		OnIsOnlineChanged(EventArgs.Empty);
	}

	internal void SetIsAvailable(bool isAvailable)
	{
		_IsAvailable = isAvailable;
		OnIsAvailableChanged(EventArgs.Empty);
	}

	internal void SetName(string name)
	{
		string name2 = base.Name;
		// A null name falls back to "PcUART"; the change event fires only when the resulting name
		// actually differs.
		string text = name ?? "PcUART";
		deviceConfiguration.SetPropertyValue(deviceConfiguration.NameProperty, text);
		if (name2 != base.Name)
		{
			OnDeviceNameChanged(new ValueChangedEventArgs<string>(name2, text));
		}
	}

	protected override void OnIsMutedChanged(bool mute)
	{
		// Base handling runs before LivePortMutedChanged subscribers are told.
		base.OnIsMutedChanged(mute);
		LivePortMutedChanged?.Invoke(this, mute);
	}
}
