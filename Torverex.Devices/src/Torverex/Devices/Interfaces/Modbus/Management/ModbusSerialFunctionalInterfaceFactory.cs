using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;
using Torverex.Devices.Interfaces.Serial.Topology;

namespace Torverex.Devices.Interfaces.Modbus.Management;

public sealed class ModbusSerialFunctionalInterfaceFactory : IFunctionalInterfaceFactory<IModbusSerialInterface>
{
	/// <summary>
	/// Returns null unless the device is a supported RS-485 endpoint type on a
	/// LiveModbusSerialInterface; null means no interface for this pair.
	/// </summary>
	public IModbusSerialInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
	{
		IModbusSerialInterface result = null;
		if (systemDevice != null && liveDevice is LiveModbusSerialInterface && SerialRs485EndpointTypes.IsSupportedType(systemDevice.Type))
		{
			result = new ModbusSerialInterface(systemDevice, liveDevice);
		}
		return result;
	}
}
