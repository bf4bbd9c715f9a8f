namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.Enums;

/// <summary>
/// Defines device events.
/// </summary>
public enum ManagedENetDeviceEvent
{
    /// <summary>
    /// Defines the event when a device went online.
    /// If a device went online, all devices associated with the installed device driver are forced to discover its device
    /// information and state.
    /// </summary>
    Online,

    /// <summary>
    /// Defines the event when a device was offline.
    /// </summary>
    Offline
}
