/*
 * Information about one EBus station. The timeslot and connection state are writable, while the
 * UID, the type byte and the three version bytes are read-only.
 */
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Contracts.Internal.Interfaces.EBus
{
    public interface IEBusDeviceInfo
    {
        byte Timeslot { get; set; }

        EBusConnectionState ConnectionState { get; set; }

        ulong Uid { get; }

        byte Type { get; }

        byte Version1 { get; }

        byte Version2 { get; }

        byte Version3 { get; }
    }
}
