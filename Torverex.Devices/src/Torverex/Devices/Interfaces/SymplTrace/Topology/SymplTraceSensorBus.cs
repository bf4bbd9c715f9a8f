/*
 * Describes the SymplTrace sensor bus: a master interface type and a client interface type, a role
 * for each, and the bus type joining both roles.
 */
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.SymplTrace.Topology
{
    public sealed class SymplTraceSensorBus
    {
        #region Attributes for bus roles
        public static readonly StringAttributeDescriptor AttributeIdentifier = new StringAttributeDescriptor("Identifier", AttributeDescriptions.UniqueId, string.Empty);
        #endregion

        #region Bus interface
        public static readonly IBusInterfaceType MasterBusInterfaceType = new BusInterfaceType("SymplTrace-Master", null);
        /// <summary>
        /// Only the client interface carries the Identifier attribute; the master interface passes
        /// null for its attributes.
        /// </summary>
        public static readonly IBusInterfaceType SlaveBusInterfaceType = new BusInterfaceType("SymplTrace-Client", new[] { AttributeIdentifier });
        #endregion

        #region Bus role
        public static readonly BusRoleDescriptor MasterRole = new BusRoleDescriptor("MasterDevice", MasterBusInterfaceType, int.MaxValue);
        public static readonly BusRoleDescriptor SlaveRole = new BusRoleDescriptor("SlaveDevice", SlaveBusInterfaceType, int.MaxValue);
        #endregion

        #region Bus type
        /// <summary>
        /// Fields are declared in dependency order (attribute, interface types, roles, bus type)
        /// because static initializers run top to bottom, and a field read before its own
        /// initializer would still be null.
        /// </summary>
        public static readonly BusType Type = new BusType("SymplTrace", new IBusRoleDescriptor[] { MasterRole, SlaveRole }, null);
        #endregion
    }
}
