/*
 * Keeps one serial interface per system device in the base class's `_interfaces` map, which every
 * access here locks. When system devices are created, each local serial-port device not yet in the
 * map gets a new SerialPortLiveDevice registered with the DevicesManager. Attribute changes on
 * RS-232 or RS-485 bus interfaces are routed to the interface of the owning device. Removing a PC
 * UART interface removes its live device, and disposing first disables every PC UART interface so
 * its port is closed before the base cleanup runs.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Serial.Local;
using Torverex.Devices.Interfaces.Serial.Topology;
using Torverex.Devices.Internal;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Configuration.Accessors;
using A;

namespace Torverex.Devices.Interfaces.Serial;

public sealed class SerialInterfaceRepository : FunctionalInterfaceRepository<ISerialInterface>
{
	private readonly DevicesManager _DevicesManager;

	public SerialInterfaceRepository(SystemModel systemModel, DevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
		: base(systemModel, devicesManager, functionalInterfaceProvider)
	{
		_DevicesManager = devicesManager;
	}

	protected override void Dispose(bool disposing)
	{
		// The lock keeps the map from changing while the loop runs; setting Enabled to false tears
		// down each PC UART port.
		lock (_interfaces)
		{
			foreach (ISerialInterface value in _interfaces.Values)
			{
				if (value is PcUartSerialInterface pcUart)
				{
					pcUart.Enabled = false;
				}
			}
		}
		base.Dispose(disposing);
	}

	protected override void OnSystemDevicesCreated(ICollection<ISystemDevice> devices)
	{
		foreach (ISystemDevice device in devices)
		{
			SetupSerialPortDevice(device);
		}
	}

	protected override void OnInterfaceRemoved(ISerialInterface @interface)
	{
		if (@interface is PcUartSerialInterface pcUart)
		{
			// Only PC UART interfaces own a live device that this repository removes; other
			// interface types are left to the base class.
			_DevicesManager.RemoveLiveDevice(pcUart.LiveInterface);
		}
	}

	protected override void OnAttributeChanged(AttributeAccessorBase attribute)
	{
		base.OnAttributeChanged(attribute);
		// Changes on owners of any other type are ignored, so only serial bus attributes reach
		// AttributeValueUpdate.
		if (attribute.Owner.Type != SerialRs232BusInterface.Type && attribute.Owner.Type != SerialRs485BusInterface.Type)
		{
			return;
		}
		if (!(attribute.Owner is BusInterface busInterface))
		{
			return;
		}
		ISerialInterface value;
		lock (_interfaces)
		{
			// A device with no entry leaves value null, and the null-conditional call below then
			// does nothing; the update runs outside the lock.
			_interfaces.TryGetValue(busInterface.Device, out value);
		}
		(value as SerialInterfaceBase)?.AttributeValueUpdate(attribute);
	}

	private void SetupSerialPortDevice(ISystemDevice device)
	{
		bool flag;
		lock (_interfaces)
		{
			// Null devices, other device types and devices that already have an interface are all
			// skipped.
			flag = device != null && device.Type == LocalSerialPortType.LocalSerialPort && !_interfaces.ContainsKey(device);
		}
		if (!flag)
		{
			return;
		}
		// Each new live port gets a fresh random identifier, so two ports never share one.
		string identifier = System.Guid.NewGuid().ToString();
		// Read/write name property with an empty default, handed to the live device.
		StringPropertyDescriptor descriptor = new StringPropertyDescriptor("SerialPortDeviceName", PropertyAccess.ReadWrite, true, "Serial port device name", string.Empty, null);
		SerialPortLiveDevice livePort = new SerialPortLiveDevice(_DevicesManager, device, identifier, descriptor);
		_DevicesManager.AddVirtualLiveDevice(livePort, device);
	}
}
