/*
 * Records one network adapter's name and hardware address, both fixed when constructed, alongside
 * byte counters that other code can overwrite.
 */
namespace NetworkAdapters
{
    using System.Net.NetworkInformation;

    internal sealed class NetworkAdapterInfo
    {
        public readonly PhysicalAddress MacAddress;
        public readonly string Name;
        /// <summary>
        /// Both counters start at zero because the constructor leaves them unset.
        /// </summary>
        public long BytesSent;
        public long BytesReceived;
        public NetworkAdapterInfo(string name, PhysicalAddress macAddress)
        {
            this.Name = name;
            this.MacAddress = macAddress;
        }
    }
}
