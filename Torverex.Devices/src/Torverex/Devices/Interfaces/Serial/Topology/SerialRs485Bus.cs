/*
 * Defines the RS-485 bus type named SERIAL-RS485-V1.0, with a master role and an endpoint role,
 * each bound to its own bus interface type.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Interfaces.Serial.Topology
{
    public static class SerialRs485Bus
    {
        #region Bus role
        public static readonly BusRoleDescriptor MasterRole = new BusRoleDescriptor("MasterDevice", SerialRs485MasterBusInterface.Type, int.MaxValue);
        public static readonly BusRoleDescriptor EndpointRole = new BusRoleDescriptor("SerialRs485EndpointRole", SerialRs485EndpointBusInterface.Type, int.MaxValue);
        #endregion

        #region Bus type
        public static readonly string BusTypeName = "SERIAL-RS485-V1.0";
        /// <summary>
        /// The roles must be declared above this field because static initializers run in text
        /// order; otherwise the array would hold nulls.
        /// </summary>
        public static readonly BusType Type = new BusType(BusTypeName, new IBusRoleDescriptor[] { MasterRole, EndpointRole }, null);
        #endregion
    }
}
