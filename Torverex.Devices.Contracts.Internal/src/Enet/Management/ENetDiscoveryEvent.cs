/*
 * The two discovery outcomes for an ENET device: found or lost.
 */
namespace Torverex.Devices.Contracts.Internal.Enet.Management
{
    public enum ENetDiscoveryEvent
    {
        DeviceFound,

        DeviceLost
    }
}
