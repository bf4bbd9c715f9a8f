/*
 * Keeps the analog I/O interfaces of devices. When an attribute of an analog input bus interface
 * changes, it finds that device's analog interface and passes it the changed bus interface
 * together with its slot index.
 */
using System;
using Torverex.Devices.Configuration;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Internal;
using Torverex.Devices.Interfaces.AnalogIo.Topology;
using Torverex.Devices.Contracts.Internal.Interfaces.AnalogIo;
using Torverex.Devices.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using A;

namespace Torverex.Devices.Interfaces.AnalogIo
{
    public sealed class AnalogIoInterfaceRepository : FunctionalInterfaceRepository<IAnalogIoInterface>, IAnalogIoInterfaceRepository
    {
        public AnalogIoInterfaceRepository(
            ISystemModel systemModel,
            IDevicesManager devicesManager,
            FunctionalInterfaceProvider functionalInterfaceProvider)
            : base(
                systemModel,
                devicesManager,
                functionalInterfaceProvider)
        {
        }

        protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
        {
            // The base handling runs first for every attribute; the analog routing below is an
            // extra step.
            base.OnAttributeChanged(attribute);

            if (attribute.Owner.Type == AnalogInputBusInterface.Type)
            {
                var busInterface = attribute.Owner as BusInterface;
                if (busInterface != null)
                {
                    IAnalogIoInterface analogIo;
                    if (_interfaces.TryGetValue(busInterface.Device, out analogIo))
                    {
                        // Slot is the bus interface's position among the device's analog input bus
                        // interfaces, the same list whose count sets InputCount. For example, a
                        // change on the third of three gives slot 2, and -1 means it is not in the
                        // list, so nothing is updated.
                        var slot = busInterface.Device.GetInterfaces(AnalogInputBusInterface.Type).IndexOf(busInterface);
                        if (slot >= 0)
                        {
                            (analogIo as AnalogIoInterfaceBase)?.UpdateFromBusInterface(slot, busInterface);
                        }
                    }
                }
            }
        }
    }
}
