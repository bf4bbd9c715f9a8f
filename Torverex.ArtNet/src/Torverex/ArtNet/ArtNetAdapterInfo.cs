/*
 * Holds a network adapter's name and MAC address plus a mutable last-sync timestamp.
 */
using System.Net.NetworkInformation;

namespace Torverex.ArtNet;

sealed class ArtNetAdapterInfo(string name, PhysicalAddress macAddress)
{
    public readonly PhysicalAddress MacAddress = macAddress;
    public readonly string Name = name;
    public long LastSyncTimestamp;
}
