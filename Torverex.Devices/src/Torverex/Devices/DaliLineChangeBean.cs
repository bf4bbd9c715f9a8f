/*
 * Specializes the base change bean for DALI line devices, identifying each device by the device
 * address attribute on its sole DALI line input bus interface. Reads, writes and the identifier
 * accessor all go through that one interface. Writing also connects the interface to the slave
 * role of the bus named by the address's line engine id. System devices without that interface
 * fail reads and writes, so the base class skips them.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Interfaces.Dali.Topology;

namespace Torverex.Devices
{
    internal sealed class DaliLineChangeBean : AbstractChangeBean<DaliDeviceAddress>
    {
        public DaliLineChangeBean(IDevicesManager devicesManager, Torverex.Contracts.Internal.Threading.ISynchronizationTarget synchronizationTarget) : base(devicesManager, synchronizationTarget) { }

        //-- Part of IAbstractChangeBean --
        public override bool SelectNewInstance(ISystemDevice systemDevice, out object dummy)
        {
            if (systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type) != null)
            {
                // The out value is boxed as object, so callers receive a DaliDeviceAddress rather
                // than null when the device qualifies.
                dummy = DaliDeviceAddress.Empty;
                return true;
            }
            dummy = null;
            return false;
        }


        public override IAttributeAccessorBase GetIdentifierAccessor(ISystemDevice systemDevice)
        {
            return systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type)?.GetAttribute(DaliLineInputBusInterface.AttributeDeviceAddress);
        }


        //-- Part of AbstractChangeBean<> --
        protected override bool ReadSystemDevice(ISystemDevice systemDevice, out DaliDeviceAddress identifier)
        {
            IBusInterface busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);
            if (busInterface != null)
            {
                identifier = busInterface.GetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress);

                return true;
            }
            // Callers that ignore the return value, such as CheckForUnidentifiableDevice, still
            // get a defined address here.
            identifier = DaliDeviceAddress.Empty;
            return false;
        }

        protected override bool WriteSystemDevice(ISystemDevice systemDevice, DaliDeviceAddress identifier)
        {
            IBusInterface busInterface = systemDevice.FindSoleInterface(DaliLineInputBusInterface.Type);
            if (busInterface != null)
            {
                busInterface.SetAttributeValue(DaliLineInputBusInterface.AttributeDeviceAddress, identifier);
                // When the model has no bus for this line engine id, the null-conditional leaves
                // busRole null, so the interface ends up with no bus connection.
                IBusRole busRole = systemDevice.Model.GetBus(identifier.LineEngineId)?.GetRole(DaliLineBus.SlaveRole);

                busInterface.BusConnection = busRole;
                busInterface.BusConnection = busRole;

                return true;
            }
            return false;
        }

        protected override bool IsUnidentifiableDevice(DaliDeviceAddress identifier)
        {
            // An address with no line engine counts as unidentifiable, so the base class keeps it
            // out of the identifier map and tracks it only by system device.
            return identifier.LineEngineId == Guid.Empty;
        }

        protected override bool IsSuitableSystemDevice(ISystemDeviceType deviceType)
        {
            // Every type passes, including null, so AddLiveDevice reaches its own null check on
            // the device type.
            return true;
        }
    }
}
