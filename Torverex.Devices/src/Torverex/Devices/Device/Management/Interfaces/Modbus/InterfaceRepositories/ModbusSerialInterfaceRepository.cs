/*
 * Keeps the repository of Modbus serial functional interfaces in step with the system model, on
 * top of the AInterfaceRepository base. When the device model changes, each device in the passed
 * collection goes to the base AddSystemDevice. The added-devices, before-removed and after-added
 * hooks are overridden with empty bodies, so these events trigger no extra work here.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Idle;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Modbus;
using Torverex.Devices.Interfaces.Serial.LiveDevices;
using Torverex.Devices.Interfaces.Serial.Management;

namespace Torverex.Devices.Device.Management.Interfaces.Modbus.InterfaceRepositories;

internal sealed class ModbusSerialInterfaceRepository : AInterfaceRepository<IModbusSerialInterface>, IModbusSerialInterfaceRepository
{
	private readonly IDevicesManager _devicesManager;

	public ModbusSerialInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
		: base(systemModel, devicesManager, functionalInterfaceProvider)
	{
		_devicesManager = devicesManager;
	}

	/// <summary>
	/// An empty collection adds nothing. Every changed device is passed on, whatever its type, so
	/// the base side decides whether an interface results.
	/// </summary>
	protected override void DeviceModelChanged(ICollection<ISystemDevice> devices)
	{
		foreach (ISystemDevice device in devices)
		{
			AddSystemDevice(device);
		}
	}

	protected override void DeviceModelAddedCore(ICollection<ISystemDevice> addedDevices)
	{
	}

	protected override void InterfaceBeforeRemoved(IModbusSerialInterface functionalInterface)
	{
	}

	protected override void InterfaceAfterAdded(IModbusSerialInterface functionalInterface)
	{
	}
}
