using A;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Interfaces.EBus.Topology
{
    /// <summary>
    /// The EBus bus.
    /// </summary>
    public static class EBusBus
    {
        #region Roles

        /// <summary>
        /// The EBus master role.
        /// </summary>
        public static readonly BusRoleDescriptor MasterRole = new BusRoleDescriptor(LFD.K(37818), EBusMasterBusInterface.Type, int.MaxValue);

        /// <summary>
        /// The EBus endpoint role.
        /// </summary>
        public static readonly BusRoleDescriptor EndpointRole = new BusRoleDescriptor(LFD.K(38414), EBusEndpointBusInterface.Type, int.MaxValue);

        #endregion

        /// <summary>
        /// Represents the EBus bus type.
        /// </summary>
        public static readonly BusType Type = new BusType(LFD.K(60702), 
                new IBusRoleDescriptor[] { MasterRole, EndpointRole },
                null,
                null);
    }
}
