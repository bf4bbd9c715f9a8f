/*
 * Specializes the generic functional-interface repository for digital-input interfaces and adds no
 * members of its own.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using Torverex.Devices.Interfaces;

namespace Torverex.Devices.Internals.Interfaces.DigitalInput
{
    internal sealed class DigitalInputInterfaceRepository : FunctionalInterfaceRepository<IDigitalInputInterface>, IDigitalInputInterfaceRepository
    {
        /// <summary>
        /// All three dependencies go unchanged to FunctionalInterfaceRepository, so every behaviour
        /// of this class comes from that base.
        /// </summary>
        public DigitalInputInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider interfaceProvider)
            : base(systemModel, devicesManager, interfaceProvider)
        {
        }
    }
}
