/*
 * Supplies the EBus-specific address logic for an address-based endpoint handler whose addresses
 * are unsigned 64-bit values. Each method first finds the device's single EBus endpoint bus
 * interface with FindSoleInterface, then reads, writes or returns its AttributeUid attribute. When
 * that interface is missing, the getters report false or null and the setter changes nothing. Zero
 * is the empty address, and only device types accepted by EBusEndpointTypes are supported.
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
    using Torverex.Devices.Interfaces.EBus.Topology;

    /// <summary>
    /// Device handler which is responsible for managing endpoints on an EBus network.
    /// </summary>
    internal sealed class EBusEndpointHandler : AddressBasedEndpointDeviceHandler<ulong>
    {
        public EBusEndpointHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
            : base(parent, synchronizationTarget)
        {
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // The null-conditional call makes a device without the EBus interface yield null
            // rather than throw.
            return systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type)?.GetAttribute(EBusEndpointBusInterface.AttributeUid);
        }

        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            var eEbusInterface = systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type);
            if (eEbusInterface != default && eEbusInterface != null)
            {
                // The empty address is a boxed ulong zero, the value IsEmptyOrDefault treats as
                // unset.
                emptyAddress = 0ul;
                return true;
            }

            emptyAddress = default;
            return false;
        }

        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out ulong address)
        {
            var eEbusInterface = systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type);
            if (eEbusInterface != null)
            {
                address = eEbusInterface.GetAttributeValue(EBusEndpointBusInterface.AttributeUid);

                return true;
            }

            // Failure also yields zero, which IsEmptyOrDefault reads as unset, so callers must
            // check the return value to tell a missing interface from an unassigned address.
            address = 0ul;
            return false;
        }

        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, ulong address)
        {
            var eEbusInterface = systemDevice.FindSoleInterface(EBusEndpointBusInterface.Type);
            if (eEbusInterface != null)
            {
                eEbusInterface.SetAttributeValue(EBusEndpointBusInterface.AttributeUid, address);

                return true;
            }

            return false;
        }

        protected override bool IsEmptyOrDefault(ulong address)
        {
            return address == 0ul;
        }

        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            return EBusEndpointTypes.IsSupportedType(type);
        }
    }
}
