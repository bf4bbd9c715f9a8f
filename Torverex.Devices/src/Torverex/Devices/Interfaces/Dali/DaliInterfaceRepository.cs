/*
 * Adds nothing of its own: it passes the system model, devices manager and interface provider to
 * the generic repository base and exposes it as IDaliInterfaceRepository.
 */
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace Torverex.Devices.Interfaces.Dali
{
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;
    using Torverex.Devices.Interfaces;

    internal sealed class DaliInterfaceRepository : FunctionalInterfaceRepository<IDaliInterface>, IDaliInterfaceRepository
    {
        public DaliInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider) : base(systemModel, devicesManager, interfaceProvider)
        {
        }
    }
}
