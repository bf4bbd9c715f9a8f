/*
 * Task kinds passed to IDaliLineEngine.SwitchToTask: idle, scan, address or update properties.
 */
namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
    public enum EngineTaskType
    {
        Idle,
        ScanDevices,
        AddressDevices,
        UpdateProperties
    }
}
