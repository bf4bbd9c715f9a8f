using System;

using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Configuration;
using Torverex.Devices.Interfaces.Dali.Topology;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Configuration.Accessors;
using A;

namespace Torverex.Devices.DeviceManagement.Handlers
{
    /// <summary>
    ///     This is a sealed class that implements the <see cref="IDeviceHandler"/> interface to manage endpoint (the
    ///     final device other devices are addressing to) devices. All the endpoint devices that are attached to bus
    ///     interfaces are addressed, which means there is a <see cref="DaliDeviceAddress" /> type address object that uniquely
    ///     identifies the endpoint device compared to other endpoint devices that are attached to the same bus interface.
    ///     <para>
    ///     There is always at most one system device on a bus interface that is the bus master. This means if there are more
    ///     system devices of the same type on the same bus and all of them have exactly the same bus connection properties,
    ///     then there is at most one system device that is going to be used to manage live devices on the bus. The other
    ///     system device (if any) would be removed from the show just after adding it, because it would be detected as a
    ///     duplicate device.
    ///     </para>
    ///     <para>
    ///     The address of a bus interface should be unique among all the bus connections on the same bus.
    /// </para>
    /// </summary>
    internal sealed class DaliEndpointHandler : AddressBasedEndpointDeviceHandler<DaliDeviceAddress>
    {
        public DaliEndpointHandler(IDevicesManagerInternal parent, ISynchronizationTarget synchronizationTarget) : base(parent, synchronizationTarget)
        {
        }

        public override bool GetEmptyAddress(ISystemDevice systemDevice, out object emptyAddress)
        {
            // Only devices with exactly one DALI line input interface have an address of this
            // kind.
            if (systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type) != null)
            {
                emptyAddress = DaliDeviceAddress.Empty;
                return true;
            }
            emptyAddress = null;
            return false;
        }

        public override IAttributeAccessorBase GetAddressAttributeForSystemDevice(ISystemDevice systemDevice)
        {
            // Returns null when the device has no DALI line input interface.
            return systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type)?.GetAttribute<DaliDeviceAddress>(DaliLineInputBusInterface.AttributeDeviceAddress);
        }

        /// <inheritdoc/>
        protected override bool GetAddressForSystemDevice(ISystemDevice systemDevice, out DaliDeviceAddress address)
        {
            var busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);
            if (busInterface != null)
            {
                address = busInterface.GetAttributeValue<DaliDeviceAddress>(DaliLineInputBusInterface.AttributeDeviceAddress);
                return true;
            }
            else
            {
                // Without a DALI line input the address is Empty, so IsEmptyOrDefault treats it as
                // unset.
                address = DaliDeviceAddress.Empty;
                return false;
            }
        }

        /// <inheritdoc/>
        protected override bool SetAddressForSystemDevice(ISystemDevice systemDevice, DaliDeviceAddress address)
        {
            var busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);
            if (busInterface != null)
            {
                busInterface.SetAttributeValue<DaliDeviceAddress>(DaliLineInputBusInterface.AttributeDeviceAddress, address);
                // The bus connection is pointed at the slave role of the bus named by the
                // address's line engine id. It becomes null when no such bus exists in the model.
                var master = systemDevice.Model.GetBus(address.LineEngineId)?.GetRole(DaliLineBus.SlaveRole);
                busInterface.BusConnection = master;
                busInterface.BusConnection = master;
                return true;
            }

            return false;
        }

        /// <inheritdoc/>
        protected override bool IsEmptyOrDefault(DaliDeviceAddress address)
        {
            // Only the line engine id decides emptiness. Any address whose id is Guid.Empty counts
            // as unset, whatever its other fields hold.
            return address.LineEngineId == Guid.Empty;
        }

        /// <inheritdoc/>
        protected override bool IsSystemDeviceTypeSupported(ISystemDeviceType type)
        {
            // Every device type is accepted here, so the address checks alone decide which devices
            // this handler takes.
            return true;
        }
    }
}
