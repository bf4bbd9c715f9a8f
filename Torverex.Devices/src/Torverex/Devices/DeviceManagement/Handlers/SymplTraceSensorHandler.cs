/*
 * Supplies the address logic for SymplTrace sensors, which are addressed by the string in the
 * AttributeIdentifier attribute of the device's single SymplTraceSensorBus slave interface. Each
 * method finds that interface with FindSoleInterface. When it is missing, reads return false or
 * null and writes return false. Only types in SymplTraceDeviceTypes.SymplTraceSensorDevices are
 * supported.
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
    using Torverex.Devices.Interfaces.SymplTrace.Topology;

    /// <summary>
    /// Device handler which is responsible for all SymplTrace sensors.
    /// </summary>
    internal sealed class SymplTraceSensorHandler : AddressBasedEndpointDeviceHandler<string>
    {
        public SymplTraceSensorHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
            : base(parent, synchronizationTarget)
        {
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // This returns null when the device has no sensor bus slave interface.
            return systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType)?.GetAttribute(SymplTraceSensorBus.AttributeIdentifier);
        }

        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            var symplTraceSensorBus = systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);

            if (symplTraceSensorBus != null)
            {
                // string.Empty is the unset address reported for any device that has the sensor
                // interface.
                emptyAddress = string.Empty;
                return true;
            }

            emptyAddress = default;
            return false;
        }

        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out string address)
        {
            var symplTraceSensorBus = systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
            if (symplTraceSensorBus != null)
            {
                address = symplTraceSensorBus.GetAttributeValue(SymplTraceSensorBus.AttributeIdentifier);
                return true;
            }

            // Unlike SymplTraceControllerHandler, failure yields string.Empty rather than null,
            // and IsEmptyOrDefault reads it as unset.
            address = string.Empty;
            return false;
        }

        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, string address)
        {
            var symplTraceSensorBus = systemDevice.FindSoleInterface(SymplTraceSensorBus.SlaveBusInterfaceType);
            if (symplTraceSensorBus != null)
            {
                symplTraceSensorBus.SetAttributeValue(SymplTraceSensorBus.AttributeIdentifier, address);
                return true;
            }

            return false;
        }

        protected override bool IsEmptyOrDefault(string address)
        {
            // Only the exact empty string counts as unset. Null gives false, because
            // string.Empty.Equals(null) is false, and whitespace counts as set.
            return string.Empty.Equals(address);
        }

        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            // Support is a LINQ Contains test over the sensor device type collection.
            return SymplTraceDeviceTypes.SymplTraceSensorDevices.Contains(type);
        }
    }
}
