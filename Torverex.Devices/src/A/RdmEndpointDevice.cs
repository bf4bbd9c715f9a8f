/*
 * Represents a discovered RDM fixture as a live device attached to a DMX interface, reporting
 * itself online and available at all times. The constructor takes identity from the RdmDeviceInfo,
 * starts the name from the system device type's name, creates a WUA configuration with one string
 * property, and gives the device a DMX slave bus interface. AssignSystemDevice writes the RDM
 * identifier into the system device's DMX slave interface and adopts its name, raising a
 * name-change event when it differs. GetModelElementId derives the fixture's runtime-model address
 * from the DMX output that its bus connects to.
 */
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Configuration.Types;
namespace A {
    using Torverex.Base.Utils;
    using Torverex.Contracts.Internal.Devices;
    using Torverex.Devices.Configuration;
    using Torverex.Devices.DeviceManagement;
    using Torverex.Devices.Interfaces.Dmx;
    using Torverex.Devices.Interfaces.Dmx.Topology;
    using Torverex.Devices.Rdm.Enum;
    using Torverex.Devices.Rdm.Model.AttributeDefinitions;
    using Torverex.Devices.Rdm.Model.RunTimeModel;
    using System;
    using System.Linq;

    internal sealed class RdmEndpointDevice : LiveDevice<RdmIdentifier>
    {
        private Torverex.Devices.Configuration.SystemDevice _systemDevice;

        private string _name;

        private bool _deviceNotificationEnabled;

        private IDeviceConfiguration _deviceConfiguration;

        private readonly ISystemDeviceType _systemDeviceType;

        private readonly RdmDeviceInfo _deviceInfo;

        private readonly YMA _dmxInterface;

        public RdmEndpointDevice(DevicesManager owner, RdmDeviceInfo deviceInfo, YMA dmxInterface, ISystemDeviceType systemDeviceType)
            : base(owner, LiveDeviceType.RdmEndpoint)
        {
            // The DMX interface is required because GetModelElementId takes the device ID from it.
            if (dmxInterface == null)
            {
                throw new ArgumentNullException(KAE.H(37521));
            }

            _dmxInterface = dmxInterface;
            _deviceInfo = deviceInfo;
            _systemDeviceType = systemDeviceType;
            Identifier = deviceInfo.Identifier;
            // The type name is the starting name until a system device is assigned, and it is the
            // old value reported in the first name-change event.
            _name = SystemDeviceType.Name;
            DeviceConfiguration = new WUA(this, new StringPropertyDescriptor(KAE.H(35515), PropertyAccess.ReadWrite, isRemoteEditable: true, KAE.H(35532), string.Empty));
            // GetModelElementId follows this DMX slave bus interface to the master on the DMX bus.
            AssignBusInterfaces(new LiveBusInterface(this, DmxSlaveBusInterface.Type));
        }

        public override bool IsOnline
        {
            get
            {
                // No state is tracked; the fixture counts as online and available for as long as
                // this object exists.
                return true;
            }
        }

        public override bool IsAvailable
        {
            get
            {
                return true;
            }
        }

        public override bool IsDeviceNotificationEnabled
        {
            get
            {
                return _deviceNotificationEnabled;
            }
            set
            {
                if (value != _deviceNotificationEnabled)
                {
                    _deviceNotificationEnabled = value;
                }
            }
        }

        public override IDeviceConfiguration DeviceConfiguration
        {
            get
            {
                return _deviceConfiguration;
            }
            protected set
            {
                _deviceConfiguration = value;
            }
        }

        public ISystemDeviceType SystemDeviceType
        {
            get
            {
                return _systemDeviceType;
            }
        }

        public RdmDeviceInfo DeviceInfo
        {
            get
            {
                return _deviceInfo;
            }
        }

        public YMA DmxInterface
        {
            get
            {
                return _dmxInterface;
            }
        }

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // A null system device is ignored and leaves any earlier assignment in place.
            if (systemDevice == null)
            {
                return;
            }

            // The fixture's RDM identifier is stored on the system device's DMX slave interface,
            // when it has one, before the names are compared.
            systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type)?.SetAttributeValue(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier, DeviceInfo.Identifier);
            _systemDevice = (Torverex.Devices.Configuration.SystemDevice)systemDevice;
            // The event is raised with the old and new names before _name is updated, so handlers
            // get both values in the arguments.
            if (_name != _systemDevice.Name)
            {
                FireDeviceNameChanged(new ValueChangedEventArgs<string>(_name, _systemDevice.Name));
                _name = _systemDevice.Name;
            }
        }

        public override void RemoveSystemDevice()
        {
            if (_systemDevice != null)
            {
                // The last assigned device's name is kept after unassignment, so a later
                // assignment compares against it.
                _name = _systemDevice.Name;
            }

            _systemDevice = null;
        }

        /// <summary>
        /// Returns null when the identifier is invalid, no device sits in the DMX master role of
        /// the bus, or that device has no DMX output index (-1).
        /// </summary>
        public RdmModelElementId? GetModelElementId()
        {
            if (Identifier.IsValid)
            {
                // Follows the slave interface to its bus connection, the bus and the first device
                // in the master role; any missing link yields null.
                LiveBusInterface liveBusInterface = FindSoleInterface(DmxSlaveBusInterface.Type)?.BusConnection?.Bus?.GetRole(DmxBus.MasterRole)?.Devices.FirstOrDefault();
                if (liveBusInterface != null)
                {
                    int dmxOutputIndex = liveBusInterface.GetDmxOutputIndex();
                    if (dmxOutputIndex != -1)
                    {
                        // Addresses the root device on the output port: output index 2 gives
                        // PortId 2, with the manufacturer and device IDs taken from the RDM unique
                        // ID.
                        RdmModelElementId rdmModelElementId = new RdmModelElementId(DmxInterface.Device.ID, RdmModelElementTarget.RootDevice)
                        {
                            DeviceId = Identifier.RdmUniqueId.DeviceId,
                            ManufacturerId = Identifier.RdmUniqueId.ManufacturerId,
                            PortId = (uint)dmxOutputIndex
                        };

                        // Sub-devices keep the same port and unique ID but switch the target and
                        // add the sub-device index.
                        if (Identifier.IsSubDevice)
                        {
                            rdmModelElementId.TargetModelElement = RdmModelElementTarget.SubDevice;
                            rdmModelElementId.SubDeviceIndex = Identifier.SubDeviceIndex;
                        }

                        return rdmModelElementId;
                    }
                }
            }

            return null;
        }
    }
}
