/*
 * Keeps the repository of Modbus TCP functional interfaces in step with the system model through
 * the AInterfaceRepository base. On a device model change, each device is handed to the base
 * AddSystemDevice. Just before an interface leaves the repository, its live device is removed from
 * the devices manager, so the interface and its live counterpart go away together.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Idle;
using Torverex.Devices.Interfaces;
using Torverex.Devices.Interfaces.Modbus;
using Torverex.Devices.Interfaces.Modbus.Topology;
using Torverex.Devices.Interfaces.Serial.LiveDevices;
using Torverex.Devices.Interfaces.Serial.Management;

namespace Torverex.Devices.Device.Management.Interfaces.Modbus.InterfaceRepositories;

/// <summary>
/// The repository class pairs Modbus TCP functional interfaces with the system model, like the
/// serial one.
/// </summary>
internal sealed class ModbusTcpInterfaceRepository : AInterfaceRepository<IModbusTcpInterface>, IModbusTcpInterfaceRepository
{
	private readonly IDevicesManager _devicesManager;

	public ModbusTcpInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
		: base(systemModel, devicesManager, functionalInterfaceProvider)
	{
		_devicesManager = devicesManager;
	}

	protected override void DeviceModelChanged(ICollection<ISystemDevice> devices)
	{
		foreach (ISystemDevice device in devices)
		{
			AddSystemDevice(device);
		}
	}

	/// <summary>
	/// The cast reaches LiveInterface through IFunctionalInterface. The devices manager passed to
	/// the constructor then drops that live device.
	/// </summary>
	protected override void InterfaceBeforeRemoved(IModbusTcpInterface functionalInterface)
	{
		_devicesManager.RemoveLiveDevice(((IFunctionalInterface)functionalInterface).LiveInterface);
	}
}
