/*
 * Creates live Modbus TCP interfaces for newly created system devices and routes Modbus
 * bus-interface attribute changes to the matching interface. For each supported TCP device type
 * not yet in _interfaces, it reads the IP and port from the device's Modbus bus interface, builds
 * a LiveModbusInterface with a name descriptor and registers it with the devices manager as a
 * virtual live device. Removing an interface removes its live device from the manager. In this
 * class, _interfaces is read under a lock on it, held only for the lookup.
 */
using Torverex.Devices.Configuration.Accessors;
using A;
namespace Torverex.Devices.Interfaces.Modbus
{
    using Configuration;
    using DeviceManagement;
    using Torverex.Devices.Interfaces.Modbus.Topology;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using Torverex.Devices.Contracts.Internal.Configuration;
    using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
    using Torverex.Devices.Contracts.Internal.DeviceManagement;

    /// <summary>
    /// Represents the repository to get or create modbus interfaces.
    /// </summary>
    public sealed class ModbusInterfaceRepository : FunctionalInterfaceRepository<IModbusInterface>
    {
        private readonly IDevicesManager _devicesManager;

        public ModbusInterfaceRepository(ISystemModel systemModel, IDevicesManager devicesManager, FunctionalInterfaceProvider functionalInterfaceProvider) 
            : base(systemModel, devicesManager, functionalInterfaceProvider)
        {
            _devicesManager = devicesManager;
        }

        protected override void OnSystemDevicesCreated(ICollection<ISystemDevice> devices)
        {
            // Null, unsupported or already known devices are skipped inside CreateLiveInterface.
            foreach (var device in devices)
            {
                CreateLiveInterface(device);
            }
        }

        protected override void OnInterfaceRemoved(IModbusInterface @interface)
        {
            // The live device is removed from the manager together with its interface.
            _devicesManager.RemoveLiveDevice(@interface.LiveInterface);
        }

        protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
        {
            // The base handling runs first; then only attributes owned by a Modbus bus interface
            // are forwarded.
            base.OnAttributeChanged(attribute);
            if (attribute.Owner.Type == ModbusBusInterface.Type)
            {
                if (attribute.Owner is IBusInterface busInterface)
                {
                    IModbusInterface @interface;
                    // The lock covers only the lookup, so HandleAttributeChanged runs without
                    // holding it; a device with no interface yields null and nothing is forwarded.
                    lock (_interfaces)
                    {
                        _interfaces.TryGetValue(busInterface.Device, out @interface);
                    }

                    (@interface as ModbusInterface)?.HandleAttributeChanged(attribute);
                }
            }
        }

        private void CreateLiveInterface(ISystemDevice systemDevice)
        {
            bool isNewDevice;
            lock (_interfaces)
            {
                // A device counts as new only if it is non-null, of a supported TCP type and not
                // yet mapped to an interface.
                isNewDevice = systemDevice != null && ModbusInterfaceTypes.IsSupportedTcpType(systemDevice.Type) && !_interfaces.ContainsKey(systemDevice);
            }

            if (isNewDevice)
            {
                IBusInterface busInterface = systemDevice.FindSoleInterface(ModbusBusInterface.Type);
                // A device without a Modbus bus interface gets no live interface.
                if (busInterface != null)
                {
                    IPAddress ipAddress = busInterface.GetAttributeValue<IPAddress>(ModbusBusInterface.AttributeIp);
                    int port = busInterface.GetAttributeValue<int>(ModbusBusInterface.AttributePort);
                    Torverex.Contracts.Internal.Devices.StringPropertyDescriptor nameDescriptor = new Torverex.Contracts.Internal.Devices.StringPropertyDescriptor(A.KAE.H(35515), Torverex.Contracts.Internal.Devices.PropertyAccess.ReadWrite, isPersistent: true, A.KAE.H(35532), string.Empty);
                    // The endpoint built from the configured IP and port becomes the live
                    // interface's identifier.
                    LiveModbusInterface liveInterface = new LiveModbusInterface(_devicesManager, systemDevice, new IPEndPoint(ipAddress, port), nameDescriptor);
                    ((IDevicesManagerInternal)_devicesManager).AddVirtualLiveDevice(liveInterface, systemDevice);
                }
            }
        }
    }
}
