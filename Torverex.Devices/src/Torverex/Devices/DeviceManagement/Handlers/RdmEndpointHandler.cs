/*
 * Supplies the address logic for endpoints on an RDM-capable DMX network. The address is the
 * RdmIdentifier held in the AttributeRdmFixtureIdentifier attribute of the device's single DMX
 * slave bus interface. Each method finds that interface with FindSoleInterface; if it is missing,
 * reads return false or null and writes return false. RdmIdentifier.Empty is the unset address.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.Configuration.Accessors;
using A;
namespace Torverex.Devices.DeviceManagement.Handlers
{
    using Torverex.Contracts.Internal.Threading;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.Interfaces.Dmx.Topology;
    using Torverex.Devices.Rdm.Model.RunTimeModel;

    /// <summary>
    /// Device handler which is responsible for managing endpoints on an RDM-capable DMX network.
    /// </summary>
    internal sealed class RdmEndpointHandler : AddressBasedEndpointDeviceHandler<RdmIdentifier>
    {
        public RdmEndpointHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget)
            : base(parent, synchronizationTarget)
        {
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            return systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type)?.GetAttribute(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier);
        }

        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            var rdmEndpointInterface = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
            if (rdmEndpointInterface != null)
            {
                // RdmIdentifier.Empty is also the value IsEmptyOrDefault treats as unset, so the
                // two methods agree.
                emptyAddress = RdmIdentifier.Empty;
                return true;
            }

            emptyAddress = default;
            return false;
        }

        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out RdmIdentifier address)
        {
            var interfaceType = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
            if (interfaceType != null)
            {
                address = interfaceType.GetAttributeValue(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier);
                return true;
            }

            // Failure yields Empty, the same value an unassigned device reports, so only the
            // return value tells the two cases apart.
            address = RdmIdentifier.Empty;
            return false;
        }

        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, RdmIdentifier address)
        {
            var interfaceType = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
            if (interfaceType != null)
            {
                interfaceType.SetAttributeValue(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier, address);
                return true;
            }

            return false;
        }

        protected override bool IsEmptyOrDefault(RdmIdentifier address)
        {
            // Any identifier equal to RdmIdentifier.Empty counts as unset; every other value is
            // treated as assigned.
            return RdmIdentifier.Empty.Equals(address);
        }

        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            // Every device type passes this check. A device is still handled by the methods above
            // only when it has a DMX slave bus interface, since each of them returns false or null
            // otherwise.
            return true;
        }
    }
}
