/*
 * Handles TiUsb interfaces by treating the serial-number string attribute on the device's TiUsb
 * bus interface as its address, giving the address-based base handler typed read, write and
 * emptiness tests. Every override looks the interface up again with FindSoleInterface and falls
 * back to false or null when it is absent. Two different unset forms occur: a failed read yields
 * null while GetEmptyAddress supplies an empty string, which is why IsEmptyOrDefault accepts both.
 * Supported device types come from TiUsbInterfaceTypes.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Accessors;
using A;
namespace Torverex.Devices.DeviceManagement.Handlers
{
    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;

    /// <summary>
    /// Device handler which is responsible for all TiUsb interfaces.
    /// </summary>
    internal sealed class TiUsbInterfaceHandler : AddressBasedInterfaceHandler<string>
    {
        public TiUsbInterfaceHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
            : base(parent, synchronizationTarget)
        {
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // The USB serial number is the address; returns null when the interface is absent.
            return systemDevice.FindSoleInterface(TiUsbBusInterface.Type)?.GetAttribute(TiUsbBusInterface.AttributeSerialNo);
        }

        /// <summary>
        /// True only says an empty address exists for this device; false with a null out value
        /// means the device has no TiUsb interface.
        /// </summary>
        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            var tiUsbBusInterface = systemDevice.FindSoleInterface(TiUsbBusInterface.Type);
            if (tiUsbBusInterface != null)
            {
                // The empty string is the unassigned serial number.
                emptyAddress = string.Empty;
                return true;
            }

            emptyAddress = default;
            return false;
        }

        /// <summary>
        /// The read value may still be null or empty even when this returns true, because true only
        /// reports that the interface exists.
        /// </summary>
        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out string address)
        {
            var tiUsbBusInterface = systemDevice.FindSoleInterface(TiUsbBusInterface.Type);
            if (tiUsbBusInterface != null)
            {
                address = tiUsbBusInterface.GetAttributeValue(TiUsbBusInterface.AttributeSerialNo);
                return true;
            }

            address = null;
            return false;
        }

        /// <summary>
        /// Returns false and writes nothing when the interface is absent, so a false result means
        /// the serial number was not stored.
        /// </summary>
        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, string address)
        {
            var tiUsbBusInterface = systemDevice.FindSoleInterface(TiUsbBusInterface.Type);
            if (tiUsbBusInterface != null)
            {
                tiUsbBusInterface.SetAttributeValue(TiUsbBusInterface.AttributeSerialNo, address);

                return true;
            }

            return false;
        }

        protected override bool IsEmptyOrDefault(string address)
        {
            // Null and "" are both unset serial numbers.
            return string.IsNullOrEmpty(address);
        }

        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            return TiUsbInterfaceTypes.IsSupportedType(type);
        }
    }
}
