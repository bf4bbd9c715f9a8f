/*
 * Exposes arrival of Modbus data as a single event, on top of the shared functional interface
 * contract.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Modbus;

namespace Torverex.Devices.Interfaces.Modbus
{
	public interface IModbusInterface : IFunctionalInterface
	{
		event EventHandler<ModbusDataReceivedEventArgs> DataReceived;
	}
}
