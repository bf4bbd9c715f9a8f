/*
 * Supplies the address logic for legacy ENet controllers, which are identified by the MAC address
 * stored on their Ethernet bus interface. Each method finds the device's single
 * EthernetBusInterface with FindSoleInterface and works with its AttributeMac attribute. Without
 * that interface, lookups return false or null, and writes return false without changing anything.
 * PhysicalAddress.None is the empty address, and only types accepted by LegacyENetControllerTypes
 * are supported.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Accessors;
using A;
namespace Torverex.Devices.DeviceManagement.Handlers
{
    using System.Net.NetworkInformation;

    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.Description;
    using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

    /// <summary>
    /// Device handler which is responsible for managing the addresses of all legacy ENet controllers.
    /// </summary>
    internal sealed class ENetLegacyInterfaceHandler : AddressBasedInterfaceHandler<PhysicalAddress>
    {
        public ENetLegacyInterfaceHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
            : base(parent, synchronizationTarget)
        {
        }

        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            var ethernetBusInterfaceType = systemDevice.FindSoleInterface(EthernetBusInterface.Type);
            if (ethernetBusInterfaceType != default && ethernetBusInterfaceType != null)
            {
                // PhysicalAddress.None, the framework's empty MAC address, is the value
                // IsEmptyOrDefault recognises as unset.
                emptyAddress = PhysicalAddress.None;
                return true;
            }

            emptyAddress = default;
            return false;
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // This returns null when the device has no Ethernet bus interface.
            return systemDevice.FindSoleInterface(EthernetBusInterface.Type)?.GetAttribute(EthernetBusInterface.AttributeMac);
        }

        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out PhysicalAddress address)
        {
            var ethernetBusInterface = systemDevice.FindSoleInterface(EthernetBusInterface.Type);
            if (ethernetBusInterface != null)
            {
                address = ethernetBusInterface.GetAttributeValue(EthernetBusInterface.AttributeMac);
                return true;
            }

            // The null address returned on failure also counts as empty in IsEmptyOrDefault.
            address = null;
            return false;
        }

        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, PhysicalAddress address)
        {
            var ethernetBusInterface = systemDevice.FindSoleInterface(EthernetBusInterface.Type);
            if (ethernetBusInterface != null)
            {
                ethernetBusInterface.SetAttributeValue(EthernetBusInterface.AttributeMac, address);

                return true;
            }

            return false;
        }

        protected override bool IsEmptyOrDefault(PhysicalAddress address)
        {
            // Both null and PhysicalAddress.None count as unset. PhysicalAddress.Equals compares
            // address bytes, so any other instance with no bytes also matches.
            return address == null || PhysicalAddress.None.Equals(address);
        }

        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            return LegacyENetControllerTypes.IsSupportedType(type);
        }
    }
}
