/*
 * Specializes the generic device manager for devices identified by a DaliDeviceAddress. The
 * address is read from and written to the device-address attribute of the system device's sole
 * DaliLineInputBusInterface. A device without that interface has no identifier, so the base class
 * passes over it. A device with that interface starts from DaliDeviceAddress.Empty. Writing an
 * address also connects the bus interface to the slave role of the bus whose id matches the
 * address's LineEngineId. Every system device type is accepted.
 */
using System;
using Torverex.Contracts.Internal.Threading;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices.DeviceManagement
{
    sealed class DaliDeviceManager : GenericDeviceManager<DaliDeviceAddress>
    {
        public DaliDeviceManager(IDevicesManager devicesManager, ISynchronizationTarget target)
            : base(devicesManager, target)
        {
        }

        public override bool TryGetDefaultIdentifierValue(ISystemDevice systemDevice, out object newIdentifier)
        {
            if (systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type) != null)
            {
                newIdentifier = DaliDeviceAddress.Empty;
                return true;
            }

            newIdentifier = null;
            return false;
        }

        public override IAttributeAccessorBase GetIdentifierAccessor(ISystemDevice systemDevice)
        {
            return systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type)
                ?.GetAttribute(DaliLineInputBusInterface.AttributeDeviceAddress);
        }

        protected override bool TryGetIdentifier(ISystemDevice systemDevice, out DaliDeviceAddress identifier)
        {
            var busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);

            if (busInterface != null)
            {
                // The stored address is returned as it is, even when empty. The base class then
                // uses IsEmptyIdentifier to decide whether to pair by it.
                identifier = busInterface.GetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress);
                return true;
            }

            identifier = DaliDeviceAddress.Empty;
            return false;
        }

        protected override bool TrySetIdentifier(ISystemDevice systemDevice, DaliDeviceAddress identifier)
        {
            var busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);

            if (busInterface != null)
            {
                busInterface.SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, identifier);
				// The bus is looked up by the address's LineEngineId. If the model has no such
				// bus, role is null and the bus connection is set to null.
				var bus = systemDevice.Model.GetBus(identifier.LineEngineId);
				var role = bus?.GetRole(DaliLineBus.SlaveRole);
				busInterface.BusConnection = role;
				busInterface.BusConnection = role;
				return true;
            }

            return false;
        }

        protected override bool IsEmptyIdentifier(DaliDeviceAddress identifier)
        {
            // Only LineEngineId decides emptiness, so an address whose line id is Guid.Empty
            // counts as empty whatever its other parts hold.
            return identifier.LineEngineId == Guid.Empty;
        }

        protected override bool ValidateSystemDeviceType(ISystemDeviceType systemDeviceType)
        {
            // Accepting every type means the base class's type checks never reject a device here,
            // even a null fallback type. A null fallback is still turned away later in
            // HandleAddedLiveDevice.
            return true;
        }
    }
}
