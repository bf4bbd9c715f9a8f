/*
 * Declares the "ModbusTcp" bus interface type with an IP address attribute and a port attribute,
 * built once in the static constructor.
 */
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Modbus.Topology;

public static class ModbusBusTcpInterface
{
	/// <summary>
	/// Defaults to IPAddress.Any and port 502; the port range is 0..65535.
	/// </summary>
	public static readonly IpAddressAttributeDescriptor AttributeIp = new IpAddressAttributeDescriptor("Ip", AttributeDescriptions.IpAddress, System.Net.IPAddress.Any);

	public static readonly IntegerAttributeDescriptor AttributePort = new IntegerAttributeDescriptor("Port", AttributeDescriptions.MbPort, 502, 0, 65535);

	public static readonly IBusInterfaceType Type;

	static ModbusBusTcpInterface()
	{
		// The array order, Ip then Port, is the attribute order of the type; both descriptors are
		// already initialized when this static constructor runs.
		AttributeDescriptorBase[] attributes = new AttributeDescriptorBase[2] { AttributeIp, AttributePort };
		Type = new BusInterfaceType("ModbusTcp", attributes, null);
	}
}
