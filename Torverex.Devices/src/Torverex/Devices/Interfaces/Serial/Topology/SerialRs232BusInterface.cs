/*
 * Defines the RS-232 bus interface type that SerialInterfaceRepository.OnAttributeChanged compares
 * against when it forwards attribute changes to local ports.
 */
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public static class SerialRs232BusInterface
    {
        /// <summary>
        /// Bus interface type for RS 232
        /// </summary>
        public static readonly IBusInterfaceType Type = new BusInterfaceType("SERIAL-RS232-V1.0", null);
    }
}
