/*
 * Describes one network interface by name, description, MAC address, IP address and subnet mask;
 * every property is settable.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace Torverex.Devices.Contracts.Internal.Network
{
    public interface INetworkInterfaceInfo
    {
        IPAddress SubnetMask { get; set; }
        IPAddress IpAddress { get; set; }
        PhysicalAddress MacAddress { get; set; }
        string Name { get; set; }
        string Description { get; set; }
    }
}
