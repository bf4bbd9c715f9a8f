/*
 * Keeps a serial-port workflow block's ports and properties in step with the RS232 and RS485
 * master bus interfaces of its target device. Each interface gets a numbered descriptor set
 * holding a send port, a receive port and six per-port settings. The constructor and target
 * changes pass the interface list to ApplyInterfaceChanges, which rebuilds all sets when the
 * per-type interface counts differ from the sets held. OnPreBlockLoading runs when a saved block
 * is loaded and recreates any saved data ports and settings that the current sets did not produce.
 * A separate boolean property adds or removes a single clear-buffer port at the head of the port
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torverex.Contracts.Internal.Data;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Serial.Topology;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Interfaces.Model
{
    /// <summary>
    /// Sets are numbered from 1 in the order of the interface list, across all types, so the same
    /// interfaces in a different order get different identifiers whenever a rebuild happens.
    /// </summary>
    internal sealed class SerialPortDesignTimeBlock: TargetBasedDesignTimeBlock
    {
        /// <summary>
        /// Requires a factory, which OnTargetIdChanged uses to look up a new target's interfaces;
        /// the initial interfaces come from the caller, not from the factory.
        /// </summary>
        public SerialPortDesignTimeBlock(
            IDesignTimeWorkflowModel owner, string targetId, string hardwareId, DeviceBasedDesignTimeBlockFactory factory, IList<IBusInterface> interfaces,
            double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance):
            base(owner, SerialPortBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80d)
        {
            // Checked before the interface list is applied, so a missing factory fails
            // construction before any ports or properties are added.
            if (factory == null)
                throw new ArgumentNullException("factory");

            _factory = factory;

            // The field initializers have already created both descriptor collections, so they are
            // empty here and any non-empty interface list triggers a full build; with an empty
            // list the counts match (0 == 0) and nothing is added.
            ApplyInterfaceChanges(interfaces);
        }

        /// <summary>
        /// Supplies interface lookups for a new target in OnTargetIdChanged.
        /// </summary>
        private readonly DeviceBasedDesignTimeBlockFactory _factory;
        /// <summary>
        /// All descriptor sets in creation order; PortDescriptorSets exposes a read-only view of
        /// this same list.
        /// </summary>
        private readonly List<SerialPortDescriptorSet> _portDescriptorSets = new List<SerialPortDescriptorSet>();
        /// <summary>
        /// The same sets grouped by interface type name; ApplyInterfaceChanges compares these list
        /// lengths with per-type interface counts to decide whether to rebuild, so both collections
        /// must be changed together.
        /// </summary>
        private readonly Dictionary<string, List<SerialPortDescriptorSet>> _portDescriptorSetByType = new Dictionary<string, List<SerialPortDescriptorSet>>();

        /// <summary>
        /// Only the enable-buffer property is handled here; base handling runs first for every
        /// property.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == SerialPortBlock.PropertyEnableBuffer)
            {
                // The cast throws InvalidCastException if this property's value is not typed bool.
                if(((IDesignTimeBlockProperty<bool>)property).Value)
                {
                    var ports = CreateDesignTimePorts(new List<IPortDescriptor>
                    {
                        SerialPortBlock.ClearBuffer
                    });

                    // Index 0 places the clear-buffer port ahead of all data ports, whatever sets
                    // exist.
                    InsertPort(0, ports[0]);
                }
                else
                {
                    // Looks up the existing clear-buffer port by its descriptor and removes it.
                    RemovePorts(new List<IDesignTimePort> {
                        GetPort(SerialPortBlock.ClearBuffer) 
                    });
                }
            }
        }

        /// <summary>
        /// Re-queries interfaces for the new target and hands them to ApplyInterfaceChanges, so a
        /// new target with the same number of interfaces of each type keeps the current ports and
        /// identifiers.
        /// </summary>
        protected override void OnTargetIdChanged(string oldTargetId, string newTargetId)
        {
            base.OnTargetIdChanged(oldTargetId, newTargetId);

            // An empty or null target, or no factory, leaves this list empty, and
            // ApplyInterfaceChanges then removes every existing set unless none exists.
            var interfaces = new List<IBusInterface>();
            // The _factory check matters only if this runs before the constructor has assigned the
            // field.
            if(_factory != null && !string.IsNullOrEmpty(newTargetId))
            {
                // RS485 master interfaces are listed before RS232 ones here, while the factory
                // keeps the device's own order; order decides numbers only on a rebuild. Example:
                // [RS232, RS485] at creation gives 1=RS232, 2=RS485; a target change with the same
                // counts rebuilds nothing, so those numbers stay.
                interfaces.AddRange(_factory.GetInterfaces(newTargetId, SerialRs485MasterBusInterface.Type));
                interfaces.AddRange(_factory.GetInterfaces(newTargetId, SerialRs232BusInterface.Type));
            }
            
            ApplyInterfaceChanges(interfaces);
        }

        /// <summary>
        /// Before saved data is applied, adds any saved DataIn/DataOut port and per-port setting
        /// the block lacks, so each saved port and setting identifier has a matching port or
        /// property on the block.
        /// </summary>
        protected override void OnPreBlockLoading(IPersistentWorkflowBlock source)
        {
            base.OnPreBlockLoading(source);

            var ports = new List<IPortDescriptor>();
            var properties = new List<BlockPropertyDescriptor>();
            
            // Keyed by the port index parsed from each identifier, so a DataIn and a DataOut with
            // the same index share one set.
            Dictionary<int, SerialPortDescriptorSet> additionalDescriptorSets = new Dictionary<int, SerialPortDescriptorSet>();
            for (int i = 0; i < source.Ports.Count; i++)
            {
                IPersistentWorkflowPort persistentPort = source.Ports[i];

                // Ports the block already has, from the current interfaces or the clear-buffer
                // port, are skipped. Example: ports exist for indices 1 and 2 and the saved block
                // also has index 3, so only index 3's ports are rebuilt.
                if (GetPort(persistentPort.Identifier) == null)
                {
                    // Ordinal prefix match; saved ports with any other prefix are ignored here.
                    if (persistentPort.Identifier.StartsWith("DataIn", StringComparison.Ordinal))
                    {
                        int portIndex = SerialPortBlock.GetDataInportIdentifierIndex(persistentPort.Identifier);
                        SerialPortDescriptorSet descriptorSet;
                        if (!additionalDescriptorSets.TryGetValue(portIndex, out descriptorSet))
                        {
                            // The port type is taken from the identifier of whichever port of this
                            // index is met first.
                            descriptorSet = new SerialPortDescriptorSet
                            {
                                PortType = SerialPortBlock.GetTypeNameFromDataPortIdentifier(persistentPort.Identifier)
                            };

                            additionalDescriptorSets[portIndex] = descriptorSet;
                        }

                        // A saved display name wins; an empty one falls back to the generated name
                        // for this index and type.
                        string displayName = string.IsNullOrEmpty(persistentPort.DisplayName) ? SerialPortBlock.GetDataInportName(portIndex, descriptorSet.PortType) : persistentPort.DisplayName;
                        descriptorSet.MessageInPort = new StringPortDescriptor(
                            persistentPort.Identifier, displayName, PortDirection.In, AllowedPortModes.Passive, "Send " + portIndex + " (" + descriptorSet.PortType + ")");

                        additionalDescriptorSets[portIndex] = descriptorSet;
                        ports.Add(descriptorSet.MessageInPort);
                    }
                    else if(persistentPort.Identifier.StartsWith("DataOut", StringComparison.Ordinal))
                    {
                        int portIndex = SerialPortBlock.GetDataOutportIdentifierIndex(persistentPort.Identifier);
                        SerialPortDescriptorSet descriptorSet;
                        if (!additionalDescriptorSets.TryGetValue(portIndex, out descriptorSet))
                        {
                            descriptorSet = new SerialPortDescriptorSet
                            {
                                PortType = SerialPortBlock.GetTypeNameFromDataPortIdentifier(persistentPort.Identifier)
                            };

                            additionalDescriptorSets[portIndex] = descriptorSet;
                        }

                        string displayName = string.IsNullOrEmpty(persistentPort.DisplayName) ? SerialPortBlock.GetDataOutportName(portIndex, descriptorSet.PortType) : persistentPort.DisplayName;
                        // Mirrors the input branch, but with an outgoing port that is active
                        // rather than passive.
                        descriptorSet.MessageOutPort = new StringPortDescriptor(
                            persistentPort.Identifier, displayName, PortDirection.Out, AllowedPortModes.Active, "Receive " + portIndex + " (" + descriptorSet.PortType + ")");

                        additionalDescriptorSets[portIndex] = descriptorSet;
                        ports.Add(descriptorSet.MessageOutPort);
                    }
                }
            }

            // Runs after all ports, so every index that had a recreated port already has its set.
            for (int i = 0; i < source.Properties.Count; i++)
            {
                IPersistentWorkflowProperty persistentProperty = source.Properties[i];

                // Properties the block already has are kept as they are.
                if (FindPropertyByIdentifier(persistentProperty.Identifier) == null)
                {
                    // EncodingIn is tested before EncodingOut, but neither prefix begins the
                    // other, so the order does not change which branch matches; the same holds for
                    // ReceiveTimeout and ReceivedBytesThreshold.
                    if (persistentProperty.Identifier.StartsWith("EncodingIn", StringComparison.Ordinal))
                    {
                        int serialPortIndex = SerialPortBlock.GetEncodingInIdentiferIndex(persistentProperty.Identifier);

                        // A setting is recreated only when a port of its index was recreated
                        // above; settings whose index has no recreated port get no property.
                        if (additionalDescriptorSets.ContainsKey(serialPortIndex))
                        {
                            SerialPortDescriptorSet descriptorSet = additionalDescriptorSets[serialPortIndex];
                            descriptorSet.EncodingIn = new EnumBlockPropertyDescriptor<StringEncoding>(
                                persistentProperty.Identifier, "EncodingName", StringEncoding.ASCII, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                "Defines the encoding of the input messages for port " + serialPortIndex, "Send " + serialPortIndex + " (" + descriptorSet.PortType + ")");

                            additionalDescriptorSets[serialPortIndex] = descriptorSet;
                            properties.Add(descriptorSet.EncodingIn);
                        }
                    }
                    else if (persistentProperty.Identifier.StartsWith("EncodingOut", StringComparison.Ordinal))
                    {
                        int serialPortIndex = SerialPortBlock.GetEncodingOutIdentiferIndex(persistentProperty.Identifier);

                        if (additionalDescriptorSets.ContainsKey(serialPortIndex))
                        {
                            SerialPortDescriptorSet descriptorSet = additionalDescriptorSets[serialPortIndex];
                            descriptorSet.EncodingOut = new EnumBlockPropertyDescriptor<StringEncoding>(
                                persistentProperty.Identifier, "EncodingName", StringEncoding.ASCII, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                "Defines the encoding of the output messages for port " + serialPortIndex, "Receive " + serialPortIndex + " (" + descriptorSet.PortType + ")");

                            additionalDescriptorSets[serialPortIndex] = descriptorSet;
                            properties.Add(descriptorSet.EncodingOut);
                        }
                    }
                    else if(persistentProperty.Identifier.StartsWith("SearchString", StringComparison.Ordinal))
                    {
                        int serialPortIndex = SerialPortBlock.GetSearchStringIdentiferIndex(persistentProperty.Identifier);

                        if (additionalDescriptorSets.ContainsKey(serialPortIndex))
                        {
                            SerialPortDescriptorSet descriptorSet = additionalDescriptorSets[serialPortIndex];
                            descriptorSet.SearchString = new StringBlockPropertyDescriptor(
                                persistentProperty.Identifier, "Search String", string.Empty, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                "The string to search for in the input data for port" + serialPortIndex, "Receive " + serialPortIndex + " (" + descriptorSet.PortType + ")");

                            additionalDescriptorSets[serialPortIndex] = descriptorSet;
                            properties.Add(descriptorSet.SearchString);
                        }
                    }
                    else if (persistentProperty.Identifier.StartsWith("SeparatorString", StringComparison.Ordinal))
                    {
                        int serialPortIndex = SerialPortBlock.GetSeparatorStringNameIdentifierIndex(persistentProperty.Identifier);

                        if (additionalDescriptorSets.ContainsKey(serialPortIndex))
                        {
                            SerialPortDescriptorSet descriptorSet = additionalDescriptorSets[serialPortIndex];
                            descriptorSet.SeparatorString = new StringBlockPropertyDescriptor(
                                persistentProperty.Identifier, "Separator String", string.Empty, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                "The string used to separate messages." + serialPortIndex, "Receive " + serialPortIndex + " (" + descriptorSet.PortType + ")");

                            additionalDescriptorSets[serialPortIndex] = descriptorSet;
                            properties.Add(descriptorSet.SeparatorString);
                        }
                    }
                    else if (persistentProperty.Identifier.StartsWith("ReceiveTimeout", StringComparison.Ordinal))
                    {
                        int serialPortIndex = SerialPortBlock.GetReceiveTimeoutNameIdentifierIndex(persistentProperty.Identifier);

                        if (additionalDescriptorSets.ContainsKey(serialPortIndex))
                        {
                            SerialPortDescriptorSet descriptorSet = additionalDescriptorSets[serialPortIndex];
                            descriptorSet.ReceiveTimeout = new Int64BlockPropertyDescriptor(
                                persistentProperty.Identifier, "Receive Timeout", 500, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                "When the specified timeout in ms elapsed, the message will be processed latest." + serialPortIndex, "Receive " + serialPortIndex + " (" + descriptorSet.PortType + ")");

                            additionalDescriptorSets[serialPortIndex] = descriptorSet;
                            properties.Add(descriptorSet.ReceiveTimeout);
                        }
                    }
                    else if (persistentProperty.Identifier.StartsWith("ReceivedBytesThreshold", StringComparison.Ordinal))
                    {
                        int serialPortIndex = SerialPortBlock.GetReceivedBytesThresholdNameIdentifierIndex(persistentProperty.Identifier);

                        if (additionalDescriptorSets.ContainsKey(serialPortIndex))
                        {
                            SerialPortDescriptorSet descriptorSet = additionalDescriptorSets[serialPortIndex];
                            descriptorSet.ReceivedBytesThreshold = new Int64BlockPropertyDescriptor(
                                persistentProperty.Identifier, "Received Bytes Threshold", 512, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                                "When the specified number of bytes has been received, the message will be processed latest." + serialPortIndex, "Receive " + serialPortIndex + " (" + descriptorSet.PortType + ")");

                            additionalDescriptorSets[serialPortIndex] = descriptorSet;
                            properties.Add(descriptorSet.ReceivedBytesThreshold);
                        }
                    }
                }
            }

            // Registers the recreated sets in both collections, so a later ApplyInterfaceChanges
            // counts them per type and removes them in a rebuild.
            foreach(SerialPortDescriptorSet descriptorSet in additionalDescriptorSets.Values)
            {
                _portDescriptorSets.Add(descriptorSet);
                List<SerialPortDescriptorSet> byType;
                if (!_portDescriptorSetByType.TryGetValue(descriptorSet.PortType, out byType))
                {
                    byType = new List<SerialPortDescriptorSet>();
                    _portDescriptorSetByType.Add(descriptorSet.PortType, byType);
                }
                byType.Add(descriptorSet);
            }

            // Ports and properties are added in one batch each after scanning; either list may be
            // empty.
            AddPorts(CreateDesignTimePorts(ports));
            AddProperties(CreateDesignTimeProperties(properties));
        }

        /// <summary>
        /// Assigned in ApplyInterfaceChanges, which the constructor always calls; the view wraps
        /// _portDescriptorSets, so sets added or cleared later show through without reassignment.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<SerialPortDescriptorSet> PortDescriptorSets { get; private set; }

        /// <summary>
        /// On any per-type count difference, removes every held set's ports and properties and
        /// builds one new set per interface; when all counts match, nothing is removed or added.
        /// </summary>
        private void ApplyInterfaceChanges(IList<IBusInterface> interfaces)
        {
            // One entry per interface, duplicates kept, in list order; its positions give the set
            // numbers.
            var types = new List<string>(interfaces.Count);
            // Number of interfaces per type name. Example: [RS485, RS232, RS232] gives two
            // entries, with counts 1 and 2.
            var counts = new Dictionary<string, int>();
            for (int i = 0; i < interfaces.Count; i++)
            {
                types.Add(interfaces[i].Type.Name);

                if (!counts.ContainsKey(interfaces[i].Type.Name))
                {
                    counts.Add(interfaces[i].Type.Name, 0);
                }
                counts[interfaces[i].Type.Name]++;
            }

            // Compares the number of distinct types with the number of types in the current sets.
            bool equals = counts.Count == _portDescriptorSetByType.Count;

            // Checks every type in the incoming list, repeats included; the first mismatch stops
            // the loop.
            if (equals)
            {
                for (int i = 0; i < types.Count; i++)
                {
                    var type = types[i];
                    List<SerialPortDescriptorSet> descriptorSets;
                    // A type missing from the dictionary forces a rebuild.
                    if (_portDescriptorSetByType.TryGetValue(type, out descriptorSets))
                    {
                        var propsCnt = counts[type];
                        var descrCnt = descriptorSets.Count;
                        // Example: held sets RS232 x1 and RS485 x1 with incoming [RS232, RS232,
                        // RS485]; both sides have two types, but RS232 count 2 differs from 1, so
                        // a rebuild follows.
                        equals = propsCnt == descrCnt;
                    }
                    else
                    {
                        equals = false;
                    }

                    if (!equals)
                        break;
                }
            }

            var portsToRemove = new List<IDesignTimePort>();
            var propsToRemove = new List<IDesignTimeBlockProperty>();

            var portDescriptorsToAdd = new List<IPortDescriptor>();
            var propDescriptorsToAdd = new List<BlockPropertyDescriptor>();

            // A rebuild replaces everything, even sets whose type kept its count, and numbering
            // restarts at 1.
            if (!equals)
            {
                // Collects the ports and properties of every held set, including sets recreated by
                // OnPreBlockLoading.
                foreach (string portName in _portDescriptorSetByType.Keys)
                {
                    var descrSets = _portDescriptorSetByType[portName];

                    for (int i = 0; i < descrSets.Count; i++)
                    {
                        SerialPortDescriptorSet descSet = descrSets[i];
                        portsToRemove.Add(GetPort(descSet.MessageInPort));
                        portsToRemove.Add(GetPort(descSet.MessageOutPort));

                        propsToRemove.Add(GetProperty(descSet.EncodingIn));
                        propsToRemove.Add(GetProperty(descSet.EncodingOut));
                        propsToRemove.Add(GetProperty(descSet.SearchString));
                        propsToRemove.Add(GetProperty(descSet.SeparatorString));
                        propsToRemove.Add(GetProperty(descSet.ReceivedBytesThreshold));
                        propsToRemove.Add(GetProperty(descSet.ReceiveTimeout));
                    }
                }

                // Old ports and properties are removed before the new ones are added at the end of
                // the method, since a rebuild can reuse the same identifiers, such as index 1 of
                // the same type.
                RemovePorts(portsToRemove);
                RemoveProperties(propsToRemove);

                // Both collections are emptied together so they stay in step before being refilled
                // below.
                _portDescriptorSetByType.Clear();
                _portDescriptorSets.Clear();

                //Add new properties and ports
                for (int i = 0; i < types.Count; i++)
                {
                    // The index i runs over all interfaces, not per type, so numbers run 1..n
                    // across types. Example: [RS485, RS232, RS232] gives RS485 1, RS232 2 and
                    // RS232 3.
                    string type = types[i];
                    List<SerialPortDescriptorSet> listOfDescrSets;
                    if (!_portDescriptorSetByType.TryGetValue(type, out listOfDescrSets))
                    {
                        listOfDescrSets = new List<SerialPortDescriptorSet>();
                        _portDescriptorSetByType.Add(type, listOfDescrSets);
                    }

                    // The two port identifiers carry both number and type, while the six settings'
                    // identifiers carry only the number; defaults are ASCII encodings, an empty
                    // search string, a separator of backslash and n as two literal characters, a
                    // 500 ms timeout and a 512-byte threshold.
                    var descrSet = new SerialPortDescriptorSet
                    {

                        PortType = type,

                        MessageInPort = new StringPortDescriptor(SerialPortBlock.GetDataInportIdentifier(i + 1, type), SerialPortBlock.GetDataInportName(i + 1, type), PortDirection.In, AllowedPortModes.Passive, "Send " + (i + 1) + " (" + type + ")"),
                        MessageOutPort = new StringPortDescriptor(SerialPortBlock.GetDataOutportIdentifier(i + 1, type), SerialPortBlock.GetDataOutportName(i + 1, type), PortDirection.Out, AllowedPortModes.Active, "Receive " + (i + 1) + " (" + type + ")"),
                        EncodingIn = new EnumBlockPropertyDescriptor<StringEncoding>(SerialPortBlock.GetEncodingInIdentifier(i + 1), "EncodingName", StringEncoding.ASCII, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Defines the encoding of the input messages for port " + (i + 1), "Send " + (i + 1) + " (" + type + ")"),
                        EncodingOut = new EnumBlockPropertyDescriptor<StringEncoding>(SerialPortBlock.GetEncodingOutIdentifier(i + 1), "EncodingName", StringEncoding.ASCII, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Defines the encoding of the output messages for port " + (i + 1), "Receive " + (i + 1) + " (" + type + ")"),
                        SearchString = new StringBlockPropertyDescriptor(SerialPortBlock.GetSearchStringNameIdentifier(i + 1), "Search String", string.Empty, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The string to search for in the input data for port" + (i + 1), "Receive " + (i + 1) + " (" + type + ")"),
                        SeparatorString = new StringBlockPropertyDescriptor(SerialPortBlock.GetSeparatorStringNameIdentifier(i + 1), "Separator String", @"\n", WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The string used to separate messages.", "Receive " + (i + 1) + " (" + type + ")"),
                        ReceiveTimeout = new Int64BlockPropertyDescriptor(SerialPortBlock.GetReceiveTimeoutNameIdentifier(i + 1), "Receive Timeout", 500, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "When the specified timeout in ms elapsed, the message will be processed latest.", "Receive " + (i + 1) + " (" + type + ")"),
                        ReceivedBytesThreshold = new Int64BlockPropertyDescriptor(SerialPortBlock.GetReceivedBytesThresholdNameIdentifier(i + 1), "Received Bytes Threshold", 512, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "When the specified number of bytes has been received, the message will be processed latest.", "Receive " + (i + 1) + " (" + type + ")")
                    };

                    _portDescriptorSets.Add(descrSet);
                    listOfDescrSets.Add(descrSet);

                    // Add range attributes
                    descrSet.ReceivedBytesThreshold.AddAttributes(new BlockPropertyValueRangeAttribute(1L, long.MaxValue));
                    // The threshold range above starts at 1 and this timeout range at 0, so a zero
                    // timeout is accepted but a zero threshold is not.
                    descrSet.ReceiveTimeout.AddAttributes(new BlockPropertyValueRangeAttribute(0L, long.MaxValue));

                    // Queued for one batch add after the loop.
                    portDescriptorsToAdd.Add(descrSet.MessageInPort);
                    portDescriptorsToAdd.Add(descrSet.MessageOutPort);
                    propDescriptorsToAdd.Add(descrSet.EncodingIn);
                    propDescriptorsToAdd.Add(descrSet.EncodingOut);
                    propDescriptorsToAdd.Add(descrSet.SearchString);
                    propDescriptorsToAdd.Add(descrSet.SeparatorString);
                    propDescriptorsToAdd.Add(descrSet.ReceivedBytesThreshold);
                    propDescriptorsToAdd.Add(descrSet.ReceiveTimeout);
                }
            }
            // Reassigned on every call, rebuild or not; the view always reflects the current list.
            PortDescriptorSets = _portDescriptorSets.AsReadOnly();

            // Runs even when nothing was rebuilt, then with empty lists.
            AddPorts(CreateDesignTimePorts(portDescriptorsToAdd));
            AddProperties(CreateDesignTimeProperties(propDescriptorsToAdd));
        }
    }
}
