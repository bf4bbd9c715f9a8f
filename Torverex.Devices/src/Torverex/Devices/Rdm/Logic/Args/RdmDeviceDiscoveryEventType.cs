/*
 * Marks the start or the completion of a device discovery run.
 */
namespace Torverex.Devices.Rdm.Logic.Args
{
    public enum RdmDeviceDiscoveryEventType
    {
        DiscoveryStarted,
        DiscoveryCompleted
    }
}
