/*
 * Represents a discovered RDM responder as a live device that always reports itself online and
 * available. It keeps the DMX/RDM interface it is reached through, the responder's device info,
 * and one DMX slave bus interface. Its display name starts as the device type's name and follows
 * whichever system device is assigned. GetRdmModelElementId combines the controller's device ID,
 * the DMX output the endpoint hangs on, and the responder's UID into an RDM model element id.
 */
using System;
using System.Linq;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Rdm.Model.RunTimeModel;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Interfaces.Rdm
{
    internal sealed class LiveRdmEndpoint : LiveDevice<RdmIdentifier>
    {
        private ISystemDevice _systemDevice;
        private string _name;
        private bool _isDeviceNotificationEnabled;

        /// <inheritdoc />
        public LiveRdmEndpoint(IDevicesManager owner, RdmDeviceInfo deviceInfo, TorverexDmxRdmInterface @interface, Contracts.Internal.Configuration.Types.ISystemDeviceType deviceType) : base(owner, LiveDeviceType.RdmEndpoint)
        {
            // Only the interface is checked for null here.
            if (@interface == null)
                throw new ArgumentNullException(nameof(@interface));

            DmxInterface = @interface;
            DeviceInfo = deviceInfo;
            SystemDeviceType = deviceType;
            Identifier = deviceInfo.Identifier;
            // This is only the starting name; AssignSystemDevice replaces it with the system
            // device's name.
            _name = SystemDeviceType.Name;
            // Read-only "LiveName" property with an empty default, used as the device
            // configuration's descriptor.
            StringPropertyDescriptor deviceProperty = new StringPropertyDescriptor("LiveName", PropertyAccess.Read, true, "The name of the device.", string.Empty);
            DeviceConfiguration = new DefaultDeviceConfiguration(this, deviceProperty);
            // The single slave bus interface created here is the one GetRdmModelElementId follows
            // to find the bus master.
            SetInterfaces(new[] { new LiveBusInterface(this, DmxSlaveBusInterface.Type) });
        }
        /// <inheritdoc />
        public override bool IsOnline => true;

        /// <inheritdoc />
        public override bool IsAvailable => true;

        /// <inheritdoc />
        public override bool IsDeviceNotificationEnabled
        {
            get => _isDeviceNotificationEnabled;
            set
            {
                // The setter only stores the flag; no notification is raised on change.
                if (value == _isDeviceNotificationEnabled)
                    return;
                _isDeviceNotificationEnabled = value;
            }
        }

        /// <inheritdoc />
        public override IDeviceConfiguration DeviceConfiguration { get; protected set; }

        public ISystemDeviceType SystemDeviceType { get; }

        public RdmDeviceInfo DeviceInfo { get; }

        public TorverexDmxRdmInterface DmxInterface { get; }

        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // Weak link between system and live devices. This is for informational purposes only.
            if (systemDevice == null)
                return;
            // If the system device has a DMX slave bus interface, this responder's identifier is
            // written into its RDM fixture identifier attribute.
            var systemInterface = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
            systemInterface?.SetAttributeValue(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier, DeviceInfo.Identifier);
            _systemDevice = systemDevice;

            // DeviceNameChanged carries the old and new name before _name is updated; equal names
            // raise nothing.
            if (_name != _systemDevice.Name)
            {
                OnDeviceNameChanged(new ValueChangedEventArgs<string>(_name, _systemDevice.Name));
                _name = _systemDevice.Name;
            }
        }

        /// <inheritdoc />
        public override void RemoveSystemDevice()
        {
            // The last system name is kept, so removal neither reverts to the type name nor raises
            // a name change.
            if (_systemDevice != null)
                this._name = _systemDevice.Name;
            _systemDevice = null;
        }

        /// <summary>
        /// Returns the RDM model element id of this endpoint. Or null if it cannot be determined.
        /// </summary>
        /// <returns></returns>
        public RdmModelElementId? GetRdmModelElementId()
        {
            // Null is returned when the identifier is invalid, the interface has no bus
            // connection, no device holds the bus master role, or the output index falls outside
            // 0..254.
            if (Identifier.IsValid)
            {
                // The first device in the bus master role is taken as the output this endpoint is
                // attached to.
                var soleRole = FindSoleInterface(DmxSlaveBusInterface.Type)?.BusConnection?.Bus?.GetRole(DmxBus.MasterRole);
                var liveBusInterface = soleRole?.Devices.FirstOrDefault();
                if (liveBusInterface != null)
                {
                    var outputIdx = liveBusInterface.GetDmxOutputIndex();
                    // Keeping the index below 255 lets it fit in the byte PortId; e.g. output 3
                    // becomes PortId 3.
                    if (outputIdx >= 0 && outputIdx < 255)
                    {
                        var modelElemId = new RdmModelElementId(DmxInterface.Device.ID, Torverex.Contracts.Internal.Rdm.Enum.RdmModelElementTarget.RootDevice)
                        {
                            DeviceId = Identifier.RdmUniqueId.DeviceId,
                            ManufacturerId = Identifier.RdmUniqueId.ManufacturerId,
                            PortId = (byte)outputIdx,
                        };
                        // Sub-devices switch the target to SubDevice and add their index;
                        // otherwise the id points at the root device.
                        if (Identifier.IsSubDevice)
                        {
                            modelElemId.TargetModelElement = Torverex.Contracts.Internal.Rdm.Enum.RdmModelElementTarget.SubDevice;
                            modelElemId.SubDeviceIndex = Identifier.SubDeviceIndex;
                        }
                        return modelElemId;
                    }
                }
            }
            return null;
        }
    }
}
