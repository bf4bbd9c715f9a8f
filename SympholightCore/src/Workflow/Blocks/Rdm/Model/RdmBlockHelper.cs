/*
 * Turns the RDM run-time topology model into display strings for device selection: each qualifying
 * element is wrapped in an RdmDeviceIdWrapper and its ToString result is collected. One overload
 * scans the whole topology dictionary. Another walks a single controller's ports and their child
 * devices, optionally restricted to one port. The third reduces root devices to one entry per
 * manufacturer id. The first two overloads share the same device filter and label lookup, and each
 * call builds a fresh list while only reading the model.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Torverex.Devices;
    using Torverex.Devices.Contracts.Internal.Interfaces.Rdm;
    using Torverex.Devices.Rdm.Model;
    using Torverex.Devices.Rdm.Model.RunTimeModel;

    internal static class RdmBlockHelper
    {
        /// <summary>
        /// Covers every controller in the model; elements that are neither root nor sub devices, or
        /// that yield no fixture identifier, are left out.
        /// </summary>
        public static List<string> GetAvailableDeviceStrings(RdmModelManager rdmModelManager)
        {
            var allDeviceStrings = new List<string>();
            foreach (var item in rdmModelManager.RunTimeModel.ReadOnlyTopologyElementDictionary)
            {
                // We only want device (root and sub) identifiers.
                if (!item.Key.IsRootDevice() && !item.Key.IsSubDevice())
                {
                    continue;
                }

                // The wrapper needs fixtureId.Value, so elements without a fixture identifier are
                // skipped rather than listed.
                var fixtureId = item.Key.ToFixtureIdentifier();
                if (!fixtureId.HasValue)
                {
                    continue;
                }

                // The label stays null when the DeviceLabel element or its attribute is absent;
                // the device is still listed, just without a label.
                string labelValue = null;
                var deviceLabelElement = item.Value.GetElement("DeviceLabel");
                var deviceLabelAttribute = deviceLabelElement?.GetAttribute("DeviceLabel");
                if (deviceLabelAttribute != null)
                {
                    labelValue = deviceLabelAttribute.GetTextValue();
                }

                var deviceId = new RdmDeviceIdWrapper(fixtureId.Value, labelValue);
                allDeviceStrings.Add(deviceId.ToString());
            }

            return allDeviceStrings;
        }

        /// <summary>
        /// Walks from the controller to its port children and then to each port's devices. A
        /// portIndex of -1 takes every port, while any other value keeps only the port whose PortId
        /// matches; for example, 2 keeps only port 2.
        /// </summary>
        public static List<string> GetAvailableDeviceStrings(RdmModelManager rdmModelManager, Guid controllerId, int portIndex = -1)
        {
            var allDeviceStrings = new List<string>();
            var controller = rdmModelManager.RunTimeModel.GetTopologyElement(new RdmModelElementId(controllerId, Torverex.Contracts.Internal.Rdm.Enum.RdmModelElementTarget.Controller));
            // An unknown controller id yields an empty list rather than an exception.
            if (controller != null)
            {
                var topologyElements = controller.ReadOnlyChildrenCollection;
                foreach (var topologyElement in topologyElements)
                {
                    // Only port children are descended into; other children of the controller are
                    // ignored.
                    if (!topologyElement.Key.IsPort())
                    {
                        continue;
                    }

                    if (portIndex != -1 && portIndex != topologyElement.Key.PortId)
                    {
                        continue;
                    }

                    var devicesInPort = topologyElement.Value.ReadOnlyChildrenCollection;
                    foreach (var deviceInPort in devicesInPort)
                    {
                        if (!deviceInPort.Key.IsRootDevice() && !deviceInPort.Key.IsSubDevice())
                        {
                            continue;
                        }

                        var fixtureId = deviceInPort.Key.ToFixtureIdentifier();
                        if (!fixtureId.HasValue)
                        {
                            continue;
                        }

                        string labelValue = null;
                        var deviceLabelElement = deviceInPort.Value.GetElement("DeviceLabel");
                        var deviceLabelAttribute = deviceLabelElement?.GetAttribute("DeviceLabel");
                        if (deviceLabelAttribute != null)
                        {
                            labelValue = deviceLabelAttribute.GetTextValue();
                        }

                        var deviceId = new RdmDeviceIdWrapper(fixtureId.Value, labelValue);
                        allDeviceStrings.Add(deviceId.ToString());
                    }
                }
            }

            return allDeviceStrings;
        }

        /// <summary>
        /// Yields one string per distinct manufacturer id among root devices, optionally limited to
        /// one controller; the manufacturer label, not the device label, is passed to the wrapper.
        /// </summary>
        public static List<string> GetAvailableManufacturerBroadcastDeviceStrings(RdmModelManager rdmModelManager, Guid? controllerId = null)
        {
            var allDeviceStrings = new List<string>();
            // Keyed by manufacturer id. The capacity is the count of all topology keys, an upper
            // bound, since only root devices add entries.
            var manufactouroteIdToManufacturerLabel = new Dictionary<ushort, string>(rdmModelManager.RunTimeModel.ReadOnlyTopologyElementDictionary.Keys.Count());
            foreach (RdmModelElementId topologyElementId in rdmModelManager.RunTimeModel.ReadOnlyTopologyElementDictionary.Keys)
            {
                if (controllerId.HasValue && controllerId.Value != topologyElementId.ControllerGuid)
                {
                    continue;
                }

                // We only want root devices.
                if (!topologyElementId.IsRootDevice())
                {
                    continue;
                }

                // Handle potential null manufacturer id.
                if (!topologyElementId.ManufacturerId.HasValue)
                {
                    continue;
                }

                string manufacturerLabel = null;
                // Only the first root device seen for a manufacturer sets its label. Later devices
                // with the same id are not read, even if the first one gave a null label.
                if (!manufactouroteIdToManufacturerLabel.ContainsKey(topologyElementId.ManufacturerId.Value))
                {
                    // Find manufacturer label from the device topology element.
                    var deviceLabelElement = rdmModelManager.RunTimeModel.GetTopologyElement(topologyElementId);
                    
                    // Check for null topology element.
                    if (deviceLabelElement != null)
                    {
                        var manufacturerLabelElement = deviceLabelElement?.GetElement("ManufacturerLabel");
                        var manufacturerLabelAttribute = manufacturerLabelElement?.GetAttribute("ManufacturerLabel");
                        if (manufacturerLabelAttribute != null)
                        {
                            manufacturerLabel = manufacturerLabelAttribute.GetTextValue();
                        }
                    }

                    // A null label is still stored, which marks the id as seen and produces an
                    // entry without a label.
                    manufactouroteIdToManufacturerLabel[topologyElementId.ManufacturerId.Value] = manufacturerLabel;
                }
            }

            foreach (var item in manufactouroteIdToManufacturerLabel)
            {
                // The unique id is built from the manufacturer id alone, and the device label
                // argument is null.
                var deviceId = new RdmDeviceIdWrapper(new RdmUniqueId(item.Key), null, item.Value);
                allDeviceStrings.Add(deviceId.ToString());
            }

            return allDeviceStrings;
        }
    }
}
