/*
 * Specializes the generic functional interface repository for digital input interfaces and also
 * implements IDigitalInputInterfaceRepository; it takes the model and devices manager through
 * their interfaces and forwards them to the base unchanged.
 */
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.DigitalInput;
using A;

namespace Torverex.Devices.Interfaces.DigitalInput
{
    /// <summary>
    /// Represents a manager for digital input interfaces.
    /// </summary>
    public sealed class DigitalInputInterfaceRepository : FunctionalInterfaceRepository<IDigitalInputInterface>, IDigitalInputInterfaceRepository
    {
        public DigitalInputInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
            : base(systemModel, devicesManager, functionalInterfaceProvider)
        {
        }
    }
}
