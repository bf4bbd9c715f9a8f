/*
 * Specializes the generic functional interface repository for DALI interfaces, adding no
 * behaviour: the constructor only forwards the system model, devices manager and interface
 * provider to the base.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using A;

namespace Torverex.Devices.Interfaces.Dali
{
    /// <summary>
    /// Repository for DALI controller.
    /// </summary>
    public sealed class DaliInterfaceRepository : FunctionalInterfaceRepository<IDaliInterface>
    {
        public DaliInterfaceRepository(SystemModel systemModel, DevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
            : base(systemModel, devicesManager, functionalInterfaceProvider)
        {
        }
    }
}
