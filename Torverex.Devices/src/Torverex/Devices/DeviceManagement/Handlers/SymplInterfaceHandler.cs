/*
 * Handles Sympl nodes by treating the unique-ID Guid attribute on the device's Sympl bus interface
 * as the node's address, so the address-based base handler can read, write and test addresses only
 * through these overrides. Each override calls FindSoleInterface again rather than caching the
 * interface, and returns false or null when that lookup yields null. Guid.Empty serves both as the
 * empty address and as the value written out when the interface is missing, so a failed read
 * always also tests as unset in IsEmptyOrDefault. Which device types are accepted is decided by
 * SymplNodeTypes.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Accessors;
using A;
namespace Torverex.Devices.DeviceManagement.Handlers
{
    using System;

    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.Description;
    using Torverex.Devices.Interfaces.Protocols.ENet.Topology;

    /// <summary>
    /// Device handler which is responsible for managing the addresses of all Sympl nodes.
    /// </summary>
    internal sealed class SymplInterfaceHandler : AddressBasedInterfaceHandler<Guid>
    {
        public SymplInterfaceHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
            : base(parent, synchronizationTarget)
        {
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // The Sympl unique ID (a Guid) is the node address; returns null when the interface is
            // absent.
            return systemDevice.FindSoleInterface(SymplBusInterface.Type)?.GetAttribute(SymplBusInterface.AttributeUniqueId);
        }

        /// <summary>
        /// The Guid is returned boxed as object because this method is shared untyped across
        /// handlers; true only means this handler can supply an empty address for the device.
        /// </summary>
        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            var symplBusInterface = systemDevice.FindSoleInterface(SymplBusInterface.Type);
            if (symplBusInterface != null)
            {
                // Guid.Empty is the unassigned unique ID.
                emptyAddress = Guid.Empty;
                return true;
            }

            emptyAddress = default;
            return false;
        }

        /// <summary>
        /// True means the interface was found, not that an ID is assigned: an interface still
        /// holding Guid.Empty returns true with that empty value.
        /// </summary>
        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out Guid address)
        {
            var symplBusInterface = systemDevice.FindSoleInterface(SymplBusInterface.Type);
            if (symplBusInterface != null)
            {
                address = symplBusInterface.GetAttributeValue(SymplBusInterface.AttributeUniqueId);
                return true;
            }

            // A missing interface yields Guid.Empty, which also reads as unset.
            address = Guid.Empty;
            return false;
        }

        /// <summary>
        /// Returns false without writing anything when the interface is missing, so callers can
        /// tell the address was not stored.
        /// </summary>
        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, Guid address)
        {
            var symplBusInterface = systemDevice.FindSoleInterface(SymplBusInterface.Type);
            if (symplBusInterface != null)
            {
                symplBusInterface.SetAttributeValue(SymplBusInterface.AttributeUniqueId, address);

                return true;
            }

            return false;
        }

        protected override bool IsEmptyOrDefault(Guid address)
        {
            var emptyAddress = Guid.Empty;

            // Only the all-zero Guid counts as unset.
            return emptyAddress.Equals(address);
        }

        /// <summary>
        /// The address methods themselves never check the device type; this check is the only type
        /// filter here.
        /// </summary>
        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            return SymplNodeTypes.IsSupportedType(type);
        }
    }
}
