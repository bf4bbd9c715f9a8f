/*
 * Represents a device found over RDM as a live device, keyed by its RDM identifier, that always
 * reports itself online and available. It is built from the RDM device info, the DMX/RDM interface
 * that discovered it and its system device type. It starts with a get-only name property and one
 * DMX slave interface. Assigning a system device stores the RDM identifier on that device's DMX
 * slave bus and takes over its name. CreateModelElementId derives the address used to reach the
 * device, or one of its sub-devices, through its DMX output.
 */
using System;
using System.Linq;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.CueManagement;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Contracts.Internal.DeviceManagement;
using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
using Torverex.Devices.DeviceManagement;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Rdm.Base;
using Torverex.Devices.Rdm.ConfigurationResolution;
using Torverex.Devices.Rdm.Model.ElementCriteria;
using Torverex.Devices.Rdm.Parameters;
using Torverex.Devices.Rdm.Parameters.API;
using Torverex.Utilities;
using Torverex.Devices.Configuration.Types;

namespace Torverex.Devices.Rdm.Model.RunTimeModel
{
    internal sealed class RunTimeDevice : LiveDevice<RdmIdentifier>
    {
        private ISystemDevice m_systemDevice;
        private string m_deviceName;
        private bool m_deviceNotificationEnabled;
        private IDeviceConfiguration m_deviceConfiguration;

        public RunTimeDevice(IDevicesManager deviceManager, RdmDeviceInfo deviceInfo, DmxRdmInterface dmxInterface, ISystemDeviceType systemDeviceType)
            : base(deviceManager, LiveDeviceType.Rdm)
        {
            // Only the DMX interface is checked; CreateModelElementId later reads its device ID.
            if (dmxInterface == null)
            {
                throw new ArgumentNullException("dmxInterface");
            }
            DmxInterface = dmxInterface;
            DeviceInfo = deviceInfo;
            this.SystemDeviceType = systemDeviceType;
            this.Identifier = deviceInfo.Identifier;

            // The type name serves as the device name until a system device is assigned.
            m_deviceName = this.SystemDeviceType.Name;

            // A name property with get-only access and an empty default value.
            var deviceConfiguration = new StringPropertyDescriptor(
                DevicesRdmConstants.NameProperty,
                PropertyAccess.Get,
                true,
                AttributeDescriptions.RdmName,
                string.Empty);

            this.DeviceConfiguration = new RunTimeDeviceConfiguration(this, deviceConfiguration);
            // Devices always have a DMX port
            this.AddInterfaces(new[]
            {
                new RunTimeDmxSlaveInterface(this, DmxSlaveBusInterface.Type)
            });
        }

        #region ILiveDevice Members

        public override bool IsOnline
        {
            get { return true; }
        }
        public override bool IsAvailable { get { return true; } }

        /// <summary> Indicates whether device notification is enabled. </summary>
        public override bool IsDeviceNotificationEnabled
        {
            get { return m_deviceNotificationEnabled; }
            // Only stores the flag; no change notification is raised.
            set
            {
                if (value != m_deviceNotificationEnabled)
                {
                    m_deviceNotificationEnabled = value;
                }
            }
        }

        public override IDeviceConfiguration DeviceConfiguration
        {
            get { return m_deviceConfiguration; }
            protected set { m_deviceConfiguration = value; }
        }

        #endregion

        #region 

        public ISystemDeviceType SystemDeviceType { get; }

        public RdmDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// Assigns the configuration, if the device is in the show.
        /// </summary>
        public override void AssignSystemDevice(ISystemDevice systemDevice)
        {
            // A null argument changes nothing; detaching goes through RemoveSystemDevice.
            if (systemDevice != null)
            {
                var dmxBus = systemDevice.FindSoleInterface(DmxSlaveBusInterface.Type);
                if (dmxBus != null)
                {
                    // Stores this device's RDM identifier in the show device's DMX slave bus
                    // attribute, when it has such a bus.
                    dmxBus.SetAttributeValue(DmxSlaveBusInterface.AttributeRdmFixtureIdentifier, DeviceInfo.Identifier);
                }
                m_systemDevice = systemDevice;
                if (m_deviceName != m_systemDevice.Name)
                {
                    // The event carries the old and new name and is raised before the field is
                    // updated; an unchanged name raises nothing.
                    this.RaisePropertyChanged(new ValueChangedEventArgs<string>(m_deviceName, m_systemDevice.Name));
                    m_deviceName = m_systemDevice.Name;
                }
            }
        }

        /// <summary>
        /// Removes the device from the show model (by removing the configuration).
        /// </summary>
        public override void RemoveSystemDevice()
        {
            if (m_systemDevice != null)
            {
                // Keeps the show device's last name so this device still reports it after removal.
                m_deviceName = m_systemDevice.Name;
            }
            m_systemDevice = null;
        }

        public DmxRdmInterface DmxInterface { get; }
        #endregion

        #region RdmModelElement

        public RdmModelElementId? CreateModelElementId()
        {
            // An invalid identifier yields no id.
            if (Identifier.IsValid)
            {
                // Follows the DMX slave interface to its bus connection, the bus and its master
                // role; any missing link ends in null, and only the first master device is used.
                var masterRole = FindSoleInterface(DmxSlaveBusInterface.Type)?.BusConnection?.Bus?.GetRole(DmxBus.MasterRole);
                var dmxInterface = masterRole?.Devices.FirstOrDefault();
                if (dmxInterface != null)
                {
                    int outputIndex = dmxInterface.GetDmxOutputIndex();
                    // The output index must fit the byte PortId below 255; for example index 2
                    // gives PortId 2, while -1 or 255 gives no id.
                    if (outputIndex >= 0 && outputIndex < 255)
                    {
                        // The owning device ID comes from the discovering DMX/RDM interface, while
                        // the port comes from the master found above.
                        var modelElementId = new RdmModelElementId(DmxInterface.Device.ID, RdmModelElementTarget.Output)
                        {
                            ManufacturerId = Identifier.RdmUniqueId.ManufacturerId,
                            DeviceId = Identifier.RdmUniqueId.DeviceId,
                            PortId = (byte)outputIndex
                        };
                        // A sub-device identifier retargets the id to the sub-device and records
                        // its index.
                        if (Identifier.IsSubDevice)
                        {
                            modelElementId.TargetModelElement = RdmModelElementTarget.SubDevice;
                            modelElementId.SubDeviceIndex = Identifier.SubDeviceIndex;
                        }
                        return modelElementId;
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
