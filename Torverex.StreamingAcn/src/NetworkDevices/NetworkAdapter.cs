/*
 * Pairs an adapter name and hardware address, both readonly after construction, with two public
 * counters that start at zero.
 */
using System.Net.NetworkInformation;
using Torverex.Fundamentals.Logging;

namespace NetworkDevices
{
    internal sealed class NetworkAdapter
    {
        public NetworkAdapter(string adapterName, PhysicalAddress macAddress)
        {
            AdapterName = adapterName;
            MacAddress = macAddress;
        }

        public readonly PhysicalAddress MacAddress;
        public readonly string AdapterName;
        public long ReadCount;
        public long ReadTotal;
    }
}
