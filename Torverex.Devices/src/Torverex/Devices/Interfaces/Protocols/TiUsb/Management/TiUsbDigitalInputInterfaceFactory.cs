using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// A factory class for <see cref="ITiUsbDigitalInputInterface"/>s.
    /// </summary>
    public sealed class TiUsbDigitalInputInterfaceFactory : IFunctionalInterfaceFactory<ITiUsbDigitalInputInterface>
    {
        /// <summary>
        /// Constructs a <see cref="TiUsbDigitalInputInterfaceFactory"/>.
        /// </summary>
        public TiUsbDigitalInputInterfaceFactory()
        {
        }

        /// <summary>
        /// Creates an <see cref="ITiUsbDigitalInputInterface"/> for the specified <see cref="ISystemDevice"/>.
        /// </summary>
        /// <param name="systemDevice">The <see cref="ISystemDevice"/> for which to create the digital input interface.</param>
        /// <param name="liveDevice">The <see cref="ILiveDevice"/> for which to create the digital input interface.</param>
        /// <returns>The created digital input interface, or null if no interface could be created.</returns>
        public ITiUsbDigitalInputInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
        {
            var systemDeviceType = systemDevice.Type;

            if (liveDevice is LceDevice tiUsbLceInterface && TiUsbInterfaceTypes.IsSupportedType(systemDeviceType))
            {
                // Input dispatch is cleared first, so a failed check below leaves no earlier
                // interface receiving input events.
                tiUsbLceInterface.CurrentDigitalInputInterface = null;

                // No interface is created unless the device has exactly one TiUsb bus interface.
                if (systemDevice.FindSoleInterface(TiUsbBusInterface.Type) != null)
                {
                    ITiUsbDigitalInputInterface digitalInputInterface = new TiUsbDigitalInputInterface(systemDevice, tiUsbLceInterface);

                    // The live bus interface is added only when the configuration declares at
                    // least one digital input bus. The input interface is still returned when it
                    // declares none.
                    if (systemDevice.GetInterfaces(DigitalInputBusInterface.Type).Count > 0)
                    {
                        tiUsbLceInterface.AddBusInterface(new Torverex.Devices.DeviceManagement.LiveBusInterface(liveDevice, DigitalInputBusInterface.Type), digitalInputInterface);
                    }

                    // Dispatch is set only after the bus interface is added, so input events reach
                    // the interface once setup is complete.
                    tiUsbLceInterface.CurrentDigitalInputInterface = digitalInputInterface;
                    return digitalInputInterface;
                }
            }

            return null;
        }
    }
}
