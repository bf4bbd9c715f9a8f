using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Serial.Topology
{
    /// <summary>
    /// Master side of the RS-485 bus.
    /// </summary>
    public static class SerialRs485MasterBusInterface
    {
        /// <summary>
        /// Identifier of bus interface
        /// </summary>
        public static readonly string BusInterfaceTypeName = "SERIAL-Rs485-MASTER";

        /// <summary>
        /// Bus interface type for RS 485 master
        /// </summary>
        public static readonly IBusInterfaceType Type = new BusInterfaceType(BusInterfaceTypeName, null);
    }
}
