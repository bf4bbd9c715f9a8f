/*
 * Declares the "ModbusSerial" bus interface type, whose only attribute is the bus id;
 * ModbusSerialInterface finds this interface by Type and reads that id.
 */
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Modbus.Topology;

public static class ModbusBusSerialInterface
{
	/// <summary>
	/// Bus id is a byte defaulting to 1 and limited to 1..247.
	/// </summary>
	public static readonly ByteAttributeDescriptor AttributeBusId = new ByteAttributeDescriptor("BusId", AttributeDescriptions.MbBusId, 1, 1, 247);

	public static readonly IBusInterfaceType Type;

	static ModbusBusSerialInterface()
	{
		// Static field initializers run before this body, so AttributeBusId is already set when
		// the array is built.
		AttributeDescriptorBase[] attributes = new AttributeDescriptorBase[1] { AttributeBusId };
		Type = new BusInterfaceType("ModbusSerial", attributes, null);
	}
}
