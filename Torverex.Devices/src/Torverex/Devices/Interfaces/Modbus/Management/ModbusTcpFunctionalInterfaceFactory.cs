using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;

namespace Torverex.Devices.Interfaces.Modbus.Management;

public sealed class ModbusTcpFunctionalInterfaceFactory : IFunctionalInterfaceFactory<IModbusTcpInterface>
{
	public IModbusTcpInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
	{
		IModbusTcpInterface result = null;
		// Returns null unless the live device is the live Modbus TCP interface that
		// ModbusTcpInterfaceRepository adds and the type is the Modbus TCP type. A null systemDevice
		// throws when its Type is read, since it is not checked first.
		if (liveDevice is LiveModbusTcpInterface liveTcpInterface && ModbusInterfaceTypes.IsSupportedTcpType(systemDevice.Type))
		{
			result = new EthernetModbusTcpInterface(systemDevice, liveTcpInterface);
		}
		return result;
	}
}
