using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Relay;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.Relay.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// A class for an <see cref="IFunctionalInterfaceFactory{TDriverInterface}"/> for relay interfaces.
    /// </summary>
    public class TiUsbDigitalOutputInterfaceFactory : IFunctionalInterfaceFactory<TiUsbDigitalOutputInterface>
    {
        /// <summary>
        /// An instance of TiUsbManager.
        /// </summary>
        private readonly TiUsbManager _tiUsbManager;

        /// <summary>
        /// Constructs a <see cref="TiUsbDigitalOutputInterfaceFactory"/>.
        /// </summary>
        /// <param name="tiUsbManager">The manager passed to the created relay interfaces.</param>
        public TiUsbDigitalOutputInterfaceFactory(TiUsbManager tiUsbManager)
        {
            // A null manager is rejected here because every relay interface created by this
            // factory sends its commands through it.
            if (tiUsbManager == null)
            {
                throw new ArgumentException();
            }

            _tiUsbManager = tiUsbManager;
        }

        /// <summary>
        /// Creates a relay <see cref="IFunctionalInterface"/> for the specified <see cref="ISystemDevice"/> and <see cref="ILiveDevice"/>.
        /// </summary>
        /// <param name="systemDevice">The <see cref="ISystemDevice"/> for which to create the relay interface.</param>
        /// <param name="liveDevice">The <see cref="ILiveDevice"/> for which to create the relay interface.</param>
        /// <returns>The created relay interface, or null if no interface could be created.</returns>
        public TiUsbDigitalOutputInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
        {
            var systemDeviceType = systemDevice.Type;

            // An interface is created only for a TiUsb live device of a supported type that has
            // exactly one TiUsb bus interface.
            if (liveDevice is LceDevice tiUsbLceInterface && TiUsbInterfaceTypes.IsSupportedType(systemDeviceType) && systemDevice.FindSoleInterface(TiUsbBusInterface.Type) != null)
            {
                // Construction already presets the relays, even if the method then returns null
                // below.
                TiUsbDigitalOutputInterface tiUsbDigitalOutputInterface = new TiUsbDigitalOutputInterface(systemDevice, tiUsbLceInterface, _tiUsbManager);
                // Exactly one relay bus interface must be configured; with none or several, null
                // is returned.
                if (systemDevice.GetInterfaces(RelayBusInterface.Type).Count == 1)
                {
                    var interfaceCount = tiUsbDigitalOutputInterface.RelayCount;
                    // One live bus interface is added per relay, so two are registered for the two
                    // relays.
                    for (var i = 0; i < interfaceCount; i++)
                    {
                        tiUsbLceInterface.AddBusInterface(new Torverex.Devices.DeviceManagement.LiveBusInterface(liveDevice, RelayBusInterface.Type), tiUsbDigitalOutputInterface);
                    }

                    return tiUsbDigitalOutputInterface;
                }
            }

            return null;
        }
    }
}
