using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces;

namespace Torverex.Devices.Interfaces.Serial
{
    /// <summary>
    /// Concrete implementation of a <see cref="ISerialInterfaceRepository"/>.
    /// </summary>
    sealed class SerialInterfaceRepository : FunctionalInterfaceRepositoryBase<ISerialInterface>, ISerialInterfaceRepository
    {
        /// <summary>
        /// Kept so removed interfaces can have their live device removed.
        /// </summary>
        private readonly IDevicesManager _devicesManager;

        public SerialInterfaceRepository(ISystemModel model, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider)
            : base(model, devicesManager, functionalInterfaceProvider)
        {
            _devicesManager = devicesManager;
        }

        /// <summary>
        /// Adds one interface for each system device in the batch; an empty collection adds
        /// nothing.
        /// </summary>
        protected override void OnInterfaceCreated(ICollection<ISystemDevice> systemDevices)
        {
            foreach (var systemDevice in systemDevices)
            {
                AddInterface(systemDevice);
            }
        }

        protected override void OnInterfaceRemoving(ISerialInterface functionalInterface)
        {
            // Only SerialRs485Interface instances own a live device to remove; other
            // ISerialInterface kinds are left alone.
            if (functionalInterface is SerialRs485Interface serialInterface)
            {
                _devicesManager.RemoveLiveDevice(serialInterface.LiveInterface);
            }
        }

        protected override void OnInterfaceCreated(ISerialInterface functionalInterface)
        {
        }
    }
}
