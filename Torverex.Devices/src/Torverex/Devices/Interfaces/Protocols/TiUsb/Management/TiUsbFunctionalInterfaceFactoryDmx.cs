using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Interfaces.DigitalInput.Topology;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.Devices.Interfaces.Rdm;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Management;
using Torverex.Devices.Contracts.Internal.Interfaces.Protocols.TiUsb.Management;

namespace Torverex.Devices.Interfaces.Protocols.TiUsb.Management
{
    /// <summary>
    /// A class for an <see cref="IFunctionalInterfaceFactory{TDriverInterface}"/> for DMX512 interfaces.
    /// </summary>
    public sealed class TiUsbFunctionalInterfaceFactoryDmx : IFunctionalInterfaceFactory<ITorverexDmxRdmInterface>
    {
        /// <summary>
        /// A variable to hold the instance of the _tiUsbManager sent at the beginning.
        /// </summary>
        private readonly TiUsbManager _tiUsbManager;

        /// <summary>
        /// A variable to hold the instance of _sympholightRdmManager sent at the beginning.
        /// </summary>
        private readonly SympholightRdmManager _sympholightRdmManager;

        /// <summary>
        /// The constructor to set the instance of _sympholightRdmManager and _tiUsbManager.
        /// </summary>
        /// <param name="tiUsbManager">The TiUsb manager.</param>
        /// <param name="sympholightRdmManager">The RDM manager.</param>
        public TiUsbFunctionalInterfaceFactoryDmx(TiUsbManager tiUsbManager, SympholightRdmManager sympholightRdmManager)
        {
            // These managers are not checked for null here; the DMX interface uses the manager's
            // DMX and RDM schedulers, so a null manager fails on the first call.
            _tiUsbManager = tiUsbManager;
            _sympholightRdmManager = sympholightRdmManager;
        }

        /// <summary>
        /// Creates a DMX512 <see cref="IFunctionalInterface"/> for the specified <see cref="ISystemDevice"/> and <see cref="ILiveDevice"/>.
        /// </summary>
        /// <param name="systemDevice">The <see cref="ISystemDevice"/> for which to create the DMX512 interface.</param>
        /// <param name="liveDevice">The <see cref="ILiveDevice"/> for which to create the DMX512 interface.</param>
        /// <returns>The created DMX512 interface, or null if no interface could be created.</returns>
        public ITorverexDmxRdmInterface CreateFunctionalInterface(ISystemDevice systemDevice, ILiveDevice liveDevice)
        {
            var systemDeviceType = systemDevice.Type;

            // An interface is created only for a TiUsb live device of a supported type that has
            // exactly one TiUsb bus interface.
            if (liveDevice is LceDevice tiUsbLceInterface && TiUsbInterfaceTypes.IsSupportedType(systemDeviceType) && systemDevice.FindSoleInterface(TiUsbBusInterface.Type) != null)
            {
                var tiUsbDmxInterface = new TiUsbDmxInterface(systemDevice, tiUsbLceInterface, _tiUsbManager, _tiUsbManager.DmxScheduler, _sympholightRdmManager, _tiUsbManager.RdmScheduler);
                // One live bus interface is added per configured DMX master bus. With none
                // configured, the DMX interface is still returned but has no bus interfaces.
                var interfaceCount = systemDevice.GetInterfaces(DmxMasterBusInterface.Type).Count;
                for (int i = 0; i < interfaceCount; i++)
                {
                    // Add the bus interfaces as needed
                    tiUsbLceInterface.AddBusInterface(new Torverex.Devices.DeviceManagement.LiveBusInterface(liveDevice, DmxMasterBusInterface.Type), tiUsbDmxInterface);
                }

                return tiUsbDmxInterface;
            }

            return null;
        }
    }
}
