using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Serial;
using Torverex.Devices.Interfaces;
using Torverex.Contracts.Internal.Devices;
using Torverex.Devices.Interfaces.Serial.Local;

namespace Torverex.Devices.Interfaces.Serial
{
    /// <summary>
    /// Concrete implementation of a <see cref="ISerialInterfaceRepository"/>.
    /// </summary>
    sealed class SerialInterfaceRepository : FunctionalInterfaceRepository<ISerialInterface>, ISerialInterfaceRepository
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
        protected override void OnSystemDevicesCreated(ICollection<ISystemDevice> systemDevices)
        {
            foreach (var systemDevice in systemDevices)
            {
                AddInterface(systemDevice);
            }
        }

        protected override void OnInterfaceRemoved(ISerialInterface functionalInterface)
        {
            // Only SerialRs485Interface instances own a live device to remove; other
            // ISerialInterface kinds are left alone.
            if (functionalInterface is SerialRs485InterfaceBase serialInterface)
            {
                _devicesManager.RemoveLiveDevice(serialInterface.LiveInterface);
            }
        }

        protected override void OnInterfaceAdded(ISerialInterface functionalInterface)
        {
        }

        /// <summary>
        /// Hands a changed setting of a local port's RS-232 bus interface to that port's interface,
        /// which applies it at once (reopening the port where needed).
        /// </summary>
        protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
        {
            base.OnAttributeChanged(attribute);

            if (!(attribute.Owner is IBusInterface busInterface) || busInterface.Type != Topology.SerialRs232BusInterface.Type)
            {
                return;
            }

            ISerialInterface serialInterface;
            lock (_interfaces)
            {
                _interfaces.TryGetValue(busInterface.Device, out serialInterface);
            }
            (serialInterface as SerialInterface)?.UpdateFromBusInterface(attribute);
        }

        /// <summary>
        /// Gives a local serial port device its live port, so the local serial port factory can
        /// join the two; other device types and devices that already have an interface are skipped.
        /// </summary>
        private void AddInterface(ISystemDevice systemDevice)
        {
            bool isNewPort;
            lock (_interfaces)
            {
                isNewPort = systemDevice != null && systemDevice.Type == LocalSerialPortType.LocalSerialPort && !_interfaces.ContainsKey(systemDevice);
            }
            if (!isNewPort)
            {
                return;
            }
            // A fresh GUID per setup makes each live port identifier unique.
            string identifier = System.Guid.NewGuid().ToString();
            StringPropertyDescriptor descriptor = new StringPropertyDescriptor("SerialPortDeviceName", PropertyAccess.ReadWrite, true, "Serial port device name", string.Empty, null);
            LiveSerialPort livePort = new LiveSerialPort(_devicesManager, systemDevice, identifier, descriptor);
            ((Torverex.Devices.DeviceManagement.IDevicesManagerInternal)_devicesManager).AddVirtualLiveDevice(livePort, systemDevice);
        }
    }
}
