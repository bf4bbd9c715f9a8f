using A;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.EBus.Topology
{
    /// <summary>
    /// Represents the EBus master bus interface.
    /// </summary>
    public static class EBusMasterBusInterface
    {
        /// <summary>
        /// Represents the EBus master bus interface type.
        /// </summary>
        public static readonly IBusInterfaceType Type = new BusInterfaceType(LFD.K(60919), null, null);
    }
}
