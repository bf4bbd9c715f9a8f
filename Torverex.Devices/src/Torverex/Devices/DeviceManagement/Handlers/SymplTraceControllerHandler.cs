/*
 * Supplies the address logic for SymplTrace controllers, which are addressed by the string
 * identifier in the AttributeIdentifier attribute of their single mDNS-discoverable bus interface.
 * Each method finds that interface with FindSoleInterface; a missing interface makes reads return
 * false or null and writes return false. The empty string is the empty address. Only types in
 * SymplTraceDeviceTypes.SymplTraceMasterDevices are supported.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Accessors;
using A;
namespace Torverex.Devices.DeviceManagement.Handlers
{
    using System.Linq;

    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.Interfaces.Protocols.MDns.Topology;
    using Torverex.Devices.Interfaces.SymplTrace.Topology;

    /// <summary>
    /// Device handler which is responsible for all SymplTrace controllers.
    /// </summary>
    internal sealed class SymplTraceControllerHandler : AddressBasedInterfaceHandler<string>
    {
        public SymplTraceControllerHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
            : base(parent, synchronizationTarget)
        {
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // This returns null when the device has no mDNS-discoverable interface.
            return systemDevice.FindSoleInterface(MDnsDiscoverableBusInterface.Type)?.GetAttribute(MDnsDiscoverableBusInterface.AttributeIdentifier);
        }

        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            var mDnsDiscoverableBusInterface = systemDevice.FindSoleInterface(MDnsDiscoverableBusInterface.Type);
            if (mDnsDiscoverableBusInterface != null)
            {
                // string.Empty is returned as the unset address, and IsEmptyOrDefault accepts it.
                emptyAddress = string.Empty;
                return true;
            }

            emptyAddress = default;
            return false;
        }

        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out string address)
        {
            var mDnsDiscoverableBusInterface = systemDevice.FindSoleInterface(MDnsDiscoverableBusInterface.Type);
            if (mDnsDiscoverableBusInterface != null)
            {
                address = mDnsDiscoverableBusInterface.GetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier);
                return true;
            }

            // Failure yields null, which IsEmptyOrDefault also treats as unset.
            address = null;
            return false;
        }

        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, string address)
        {
            var mDnsDiscoverableBusInterface = systemDevice.FindSoleInterface(MDnsDiscoverableBusInterface.Type);
            if (mDnsDiscoverableBusInterface != null)
            {
                mDnsDiscoverableBusInterface.SetAttributeValue(MDnsDiscoverableBusInterface.AttributeIdentifier, address);
                return true;
            }

            return false;
        }

        protected override bool IsEmptyOrDefault(string address)
        {
            // Both null and the empty string count as unset; a string of spaces counts as set.
            return string.IsNullOrEmpty(address);
        }

        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            // Support is a LINQ Contains test over the master device type collection.
            return SymplTraceDeviceTypes.SymplTraceMasterDevices.Contains(type);
        }
    }
}
