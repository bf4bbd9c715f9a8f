/*
 * Defines the system device types that count as Modbus and tests device types against them. The
 * TCP type is built once here with its two bus interfaces, and the serial type is taken from the
 * RS-485 endpoint types. Both checks compare by reference, so only these exact instances match.
 */
using System.Collections.Generic;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Modbus;

public static class ModbusInterfaceTypes
{
	/// <summary>
	/// Created once during static initialization. A separately built type with the same identifiers
	/// is not equal to this one.
	/// </summary>
	public static readonly ISystemDeviceType ModbusTcpType = CreateType("Modbus", "TcpDevice", "Device Modbus Tcp", null);

	public static readonly ISystemDeviceType ModbusSerialType = Serial.Topology.SerialRs485EndpointTypes.SerialModbusDevice;

	public static bool IsSupportedTcpType(ISystemDeviceType type)
	{
		return type == ModbusTcpType;
	}

	/// <summary>
	/// Returns true for the TCP type and otherwise whatever the comparison with the serial type
	/// gives.
	/// </summary>
	public static bool IsSupportedModbusType(ISystemDeviceType type)
	{
		if (type != ModbusTcpType)
		{
			return type == ModbusSerialType;
		}
		return true;
	}

	/// <summary>
	/// Adds the generic "Modbus" bus interface and a TCP bus interface named after
	/// deviceIdentifier. For ModbusTcpType that name is "TcpDevice".
	/// </summary>
	private static SystemDeviceType CreateType(string manufacturerIdentifier, string deviceIdentifier, string refDesPrefix, IEnumerable<AttributeDescriptorBase> attributes)
	{
		SystemDeviceType systemDeviceType = new SystemDeviceType(refDesPrefix, null, manufacturerIdentifier, null, deviceIdentifier, isLegacy: false, attributes);
		systemDeviceType.CreateBusInterface(Topology.ModbusBusGenericInterface.Type, "Modbus");
		systemDeviceType.CreateBusInterface(Topology.ModbusBusTcpInterface.Type, deviceIdentifier);
		return systemDeviceType;
	}
}
