/*
 * Fixes the generic functional-interface repository to IRelayInterface so it can also serve as
 * IRelayInterfaceRepository; it adds no behaviour and passes the system model, device manager and
 * interface provider straight to the base.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;

namespace Torverex.Devices.Interfaces.Relay
{
    internal sealed class RelayInterfaceRepository : FunctionalInterfaceRepository<IRelayInterface>, IRelayInterfaceRepository
    {
        #region RelayInterface constructors

        public RelayInterfaceRepository(ISystemModel model, IDevicesManager deviceManager, FunctionalInterfaceProvider functionalInterfaceProvider)
            : base(model, deviceManager, functionalInterfaceProvider)
        {

        }

        #endregion RelayInterface constructors
    }
}
