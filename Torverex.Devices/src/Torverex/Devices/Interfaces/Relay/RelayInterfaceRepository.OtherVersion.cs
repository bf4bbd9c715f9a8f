/*
 * Repository for relay interfaces that adds nothing to FunctionalInterfaceRepository beyond fixing
 * the interface type to IRelayInterface and passing the system model, devices manager and
 * interface provider to the base.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces;
using A;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;

namespace Torverex.Devices.Interfaces.Relay
{
    /// <summary>
    /// Represents the repository to get or create relay interfaces.
    /// </summary>
    public sealed class RelayInterfaceRepository : FunctionalInterfaceRepository<IRelayInterface>
    {
        /// <summary>
        /// Takes the concrete SystemModel and DevicesManager types rather than their interfaces.
        /// </summary>
        public RelayInterfaceRepository(SystemModel systemModel, DevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
            : base(systemModel, devicesManager, functionalInterfaceProvider)
        {
        }
    }
}
