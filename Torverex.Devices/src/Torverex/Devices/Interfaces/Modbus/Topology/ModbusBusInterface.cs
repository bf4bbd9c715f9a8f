using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Modbus.Topology;

/// <summary>
/// Single bus interface of a Modbus TCP connection as ModbusTcpInterface (namespace A) and
/// ModbusInterfaceRepository read it: endpoint, poll interval and the active flag.
/// </summary>
public static class ModbusBusInterface
{
	public static readonly IpAddressAttributeDescriptor AttributeIp = new IpAddressAttributeDescriptor("Ip", AttributeDescriptions.IpAddress, System.Net.IPAddress.Any);

	public static readonly IntegerAttributeDescriptor AttributePort = new IntegerAttributeDescriptor("Port", AttributeDescriptions.MbPort, 502, 0, 65535);

	/// <summary>
	/// Milliseconds; 50 is the interface's own default refresh interval.
	/// </summary>
	public static readonly IntegerAttributeDescriptor AttributePollInterval = new IntegerAttributeDescriptor("PollInterval", "", 50, 0, int.MaxValue);

	public static readonly BoolAttributeDescriptor AttributeActive = new BoolAttributeDescriptor("Active", AttributeDescriptions.MbIsActive, true);

	public static readonly IBusInterfaceType Type;

	static ModbusBusInterface()
	{
		// The array order is the attribute order of the bus interface type.
		AttributeDescriptorBase[] attributes = new AttributeDescriptorBase[4] { AttributeIp, AttributePort, AttributePollInterval, AttributeActive };
		Type = new BusInterfaceType("ModbusTcpConnection", attributes, null);
	}
}
