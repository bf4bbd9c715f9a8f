/*
 * Keeps port entries in the RDM runtime model in step with the system model. When an advanced show
 * starts, it walks each device's DMX outputs, sets each port's universe label and tells the
 * manager whether RDM is enabled on that port. Later, attribute and connection events repeat this
 * work for one output at a time. Toggling the RDM-enabled flag enables or disables the port,
 * renaming a DMX bus relabels its master's port, and connecting or disconnecting an output sets or
 * clears the universe suffix. A port is identified by device ID plus the output's position among
 * the device's DMX outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Contracts.Internal.Rdm.Enum;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Accessors;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Enums;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Rdm.Model;
using Torverex.Devices.Rdm.Model.AttributeDefinitions;
using Torverex.Devices.Rdm.Model.RunTimeModel;

namespace Torverex.Devices.Interfaces.Rdm
{
    /// <summary>
    /// Observer for populating a Sympholight manager from the current system model
    /// </summary>
    public class RdmShowTopologyObserver : Configuration.ShowTopologyObserver
    {
        /// <summary>
        /// Receives port enable and disable calls, and supplies the runtime model that
        /// InternalSetUniverse edits.
        /// </summary>
        private readonly SympholightRdmManager sympholightRdmManager;

        public RdmShowTopologyObserver(ISystemModel model, SympholightRdmManager sympholightRdmManager) : base(model)
        {
            this.sympholightRdmManager = sympholightRdmManager;
        }

        public SympholightRdmManager SympholightRdmManager
        {
            get
            {
                return this.sympholightRdmManager;
            }
        }

        /// <summary>
        /// Updates the manager's data based on the provided list of topologies (for advanced show only).
        /// </summary>
        /// <param name="callerType">Indicates how this function was called.</param>
        protected override void LoadFromModel(UpdateCallerType callerType)
        {
            // Only handle the event-update if the advanced show is running!
            if (callerType == UpdateCallerType.StartAdvancedShow)
            {
                // Outputs are visited in FindDmxOutputs order, so dmxOutputIdx equals the IndexOf
                // position that the event handlers below compute for the same output.
                for (int deviceIdx = 0; deviceIdx < this.Model.Devices.Count; ++deviceIdx)
                {
                    ISystemDevice device = this.Model.Devices[deviceIdx];
                    List<IBusInterface> dmxMasterList = device.FindDmxOutputs();

                    for (int dmxOutputIdx = 0; dmxOutputIdx < dmxMasterList.Count; ++dmxOutputIdx)
                    {
                        var output = dmxMasterList[dmxOutputIdx];
                        // Reuses the connection handler to write the port's universe suffix; that
                        // handler returns early when the output has no BusConnection.
                        this.OnDeviceConnected(output.BusConnection, output);

                        // Enable RDM for the port?
                        bool isOnemonic;
                        // If the RDM-enabled attribute can't be read, the manager gets neither an
                        // enable nor a disable call for this port.
                        if (output.TryGetAttributeValue<bool>(DmxMasterBusInterface.AttributeIsRdmEnabled, out isOnemonic))
                        {
                            if (isOnemonic)
                            {
                                // The manager identifies a port by a token built from the device
                                // ID and the output index through the SporadicTokenFormat
                                // resource.
                                this.SympholightRdmManager.OnPortEnabledRdm(string.Format(Resources.SporadicTokenFormat, device.ID, dmxOutputIdx));
                            }
                            else
                            {
                                this.SympholightRdmManager.OnPortDisabledRdm(string.Format(Resources.SporadicTokenFormat, device.ID, dmxOutputIdx));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the manager.
        /// </summary>
        protected override void Clear()
        {
            if (this.SympholightRdmManager != null)
            {
                this.SympholightRdmManager.Clear();
            }
        }

        protected override void OnAttributeChanged(IAttributeAccessorBase attribute)
        {
            // The base class handles the attribute before this override does, including when the
            // attribute is null.
            base.OnAttributeChanged(attribute);
            if (attribute == null)
            {
                return;
            }

            // Two cases are handled: the RDM-enabled flag on a DMX output, and the name of a DMX
            // bus, which is used as the universe name; any other attribute is ignored here.
            if (attribute.Descriptor == DmxMasterBusInterface.AttributeIsRdmEnabled)
            {
                // When Enabled is set to true we register the port
                if ((bool)attribute.GetValue())
                {
                    // The owning interface is re-indexed through FindDmxOutputs so that the token
                    // matches the one LoadFromModel built for the same output.
                    var busInterface = attribute.Owner as IBusInterface;
                    if (busInterface != null && busInterface.Type == DmxMasterBusInterface.Type)
                    {
                        this.SympholightRdmManager.OnPortEnabledRdm(string.Format(Resources.SporadicTokenFormat, busInterface.Device.ID, busInterface.Device.FindDmxOutputs().IndexOf(busInterface)));
                    }
                }
                // Disabled
                else
                {
                    var busInterface = attribute.Owner as IBusInterface;
                    if (busInterface != null && busInterface.Type == DmxMasterBusInterface.Type)
                    {
                        // Disabling builds the identical token, so the manager can pair it with
                        // the earlier enable.
                        this.SympholightRdmManager.OnPortDisabledRdm(string.Format(Resources.SporadicTokenFormat, busInterface.Device.ID, busInterface.Device.FindDmxOutputs().IndexOf(busInterface)));
                    }
                }
            }
            else if (attribute.Owner.Type == DmxBus.Type && attribute.Descriptor == attribute.Owner.NameAttributeDescriptor)
            {
                // The DMX universe was changed. Let's see if there are any attached DMX outputs
                // which we need to update
                IBusInterface dmxOutputInterface = (attribute.Owner as IBus)?.GetRole(DmxBus.MasterRole)?.Devices.FirstOrDefault();
                // Only the first interface in the bus's master role is relabelled; a bus with no
                // master leaves every port unchanged.
                if (dmxOutputInterface != null)
                {
                    int dmxIdx = dmxOutputInterface.GetDmxOutputIndex();
                    // The index must fit in a byte and stay below 255, so 0 to 254 pass, while -1
                    // for an output that was not found is skipped.
                    if (dmxIdx >= 0 && dmxIdx < byte.MaxValue)
                    {
                        // TextValue holds the new bus name, which becomes the port's universe
                        // suffix.
                        string universeName = attribute.TextValue;
                        this.InternalSetUniverse(dmxOutputInterface.Device.ID, (byte)dmxIdx, universeName);
                    }
                }
            }
        }

        protected override void OnDeviceConnected(IBusRole role, IBusInterface busInterface)
        {
            if (role == null || busInterface == null)
            {
                return;
            }

            // Only interfaces of the DMX master type are handled; any other interface type is
            // ignored.
            if (busInterface.Type == DmxMasterBusInterface.Type)
            {
                // For example, a device's third DMX output gives outputIdx 2, and the port element
                // with PortId 2 gets the bus name as its universe.
                int outputIdx = busInterface.Device.FindDmxOutputs().IndexOf(busInterface);
                if (outputIdx >= 0 && outputIdx < byte.MaxValue)
                {
                    var universeName = role.Bus.GetAttributeValue<string>(role.Bus.NameAttributeDescriptor);
                    this.InternalSetUniverse(busInterface.Device.ID, (byte)outputIdx, universeName);
                }
            }
        }

        protected override void OnDeviceDisconnected(IBusRole role, IBusInterface busInterface)
        {
            if (role == null || busInterface == null)
            {
                return;
            }

            if (busInterface.Type == DmxMasterBusInterface.Type)
            {
                int outputIdx = busInterface.Device.FindDmxOutputs().IndexOf(busInterface);
                if (outputIdx >= 0 && outputIdx < byte.MaxValue)
                {
                    // An empty universe name makes InternalSetUniverse reset the port name to its
                    // bare model ID.
                    this.InternalSetUniverse(busInterface.Device.ID, (byte)outputIdx, "");
                }
            }
        }

        /// <summary>
        /// Sets the universe string on the appropriate RDM element based on device ID and DMX output number
        /// </summary>
        /// <param name="deviceId">Unique ID of the device</param>
        /// <param name="outputIdx">Index of the DMX output on the device to get the assigned universe for.</param>
        /// <param name="universeName">The name of the assigned universe.</param>
        private void InternalSetUniverse(Guid deviceId, byte outputIdx, string universeName)
        {
            // Port elements are keyed by device ID, the Port target and the output index as
            // PortId.
            var elementId = new RdmModelElementId(deviceId, RdmModelElementTarget.Port)
            {
                PortId = outputIdx
            };

            RdmTopologyElement port = this.SympholightRdmManager.ModelManager.RunTimeModel.GetTopologyElement(elementId);
            // A missing port, or a port lacking either string attribute, is left as is.
            if (port != null)
            {
                var modelId = port.GetAttribute(RdmStaticDefs.PortId, RdmStaticDefs.PortId) as RdmStringAttribute;
                var name = port.GetAttribute(RdmStaticDefs.PortId, RdmStaticDefs.PortName) as RdmStringAttribute;
                if (modelId != null && name != null)
                {
                    // The name is rebuilt from the model ID each time, so suffixes never pile up.
                    // A model ID "P1" with universe "Stage" becomes "P1 (Stage)", and an empty
                    // universe gives plain "P1".
                    name.Value = modelId.Value;
                    if (!String.IsNullOrEmpty(universeName))
                    {
                        name.Value += " (" + universeName + ")";
                    }
                }
            }
        }
    }
}
