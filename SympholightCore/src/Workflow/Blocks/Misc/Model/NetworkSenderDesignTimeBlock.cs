/*
 * Keeps the network sender block's input ports in step with two comma-separated string properties:
 * configured port keys, each prefixed "d:" (data) or "e:" (event), and optional groups. When
 * either property changes, the block turns the keys (or every group-key pair) into id/display-text
 * tuples. It then rebuilds its whole port list from the ports it keeps, the ports it reuses and
 * the ports it creates, and applies that list with SetPorts.
 */
using Torverex.Base.Utils;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Design-time block whose data and event inputs come from its configured port and group
    /// properties rather than from fixed descriptors in its block type.
    /// </summary>
    internal sealed class NetworkSenderDesignTimeBlock : DesignTimeBlock
    {
        public NetworkSenderDesignTimeBlock(
            IDesignTimeWorkflowModel owner,
            double posX,
            double posY,
            Guid tabView,
            Guid blockId,
            WorkflowScheduleModes scheduleMode,
            Guid scheduleInstance)
                : base(owner,
                    NetworkSenderBlock.Type,
                    posX,
                    posY,
                    tabView,
                    blockId,
                    scheduleMode,
                    scheduleInstance,
                    80)
        {
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // The base handling runs first, so both property values read below are already
            // current.
            base.OnPropertyChanged(property);

            // Only these two properties affect the port set; any other property change leaves the
            // ports untouched.
            if (property.Descriptor == NetworkSenderBlock.ConfiguredPorts
                || property.Descriptor == NetworkSenderBlock.ConfiguredGroups)
            {
                var selectedPorts = GetPropertyValue<string, string>(NetworkSenderBlock.ConfiguredPorts);
                var selectedGroups = GetPropertyValue<string, string>(NetworkSenderBlock.ConfiguredGroups);
                // Empty entries are dropped, so a trailing comma or ",," adds no blank port, and
                // an empty string gives no keys.
                var splittedPorts = selectedPorts.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var tuples = new List<Tuple<string, string>>();

                if (string.IsNullOrEmpty(selectedGroups))
                {
                    // Without groups each key keeps its own id, and its text is the key after the
                    // two-character prefix passed through Base64.Decode; key "d:K" gives id "d:K"
                    // with the decoded "K" as text.
                    tuples.AddRange(splittedPorts.Select(id => new Tuple<string, string>(id, Base64.Decode(id.Substring(2), Encoding.UTF8))));
                }
                else
                {
                    var splittedGroups = selectedGroups.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var grp in splittedGroups)
                    {
                        // The group loop is the outer loop, so 2 groups and 3 keys give 6 tuples
                        // ordered group by group.
                        foreach (var key in splittedPorts)
                        {
                            // With groups, only keys starting with "d:" or "e:" are used; other
                            // keys produce no port.
                            if (key.StartsWith("d:", StringComparison.Ordinal) || key.StartsWith("e:", StringComparison.Ordinal))
                            {
                                var groupDisplayName = Base64.Decode(grp, Encoding.UTF8);
                                var keyDisplayName = Base64.Decode(key.Substring(2), Encoding.UTF8);
                                // The group goes between prefix and key: group "G" with key "e:K"
                                // gives id "e:G:K" and text "<decoded G> <decoded K>".
                                tuples.Add(new Tuple<string, string>(key.Substring(0, 2) + grp + ":" + key.Substring(2), groupDisplayName + " " + keyDisplayName));
                            }
                        }
                    }
                }

                // Ports that are neither dynamic data inputs nor event inputs are carried over
                // unchanged; generated inputs start out dropped and come back only if the loop
                // below reuses them.
                var ports = new List<IDesignTimePort>(Ports.Where(port => !(port is DynamicDesignTimeDataPort) && !(port is DesignTimeEventInPort)));

                foreach (var (id, text) in tuples)
                {
                    if (id.StartsWith("d:", StringComparison.Ordinal))
                    {
                        // The port id is the tuple id without its "d:" or "e:" prefix, e.g. "G:K"
                        // or "K".
                        var internId = id.Substring(2);

                        // An existing data port with this id is reused, so that port object stays
                        // in the rebuilt list.
                        if (GetPort(internId) is DesignTimeDataPort port)
                        {
                            ports.Add(port);
                        }
                        else
                        {
                            // A new data input is passive and accepts the primitive data types,
                            // listed in the reverse of AllPrimitiveDataTypes.List.
                            var dataInPortDescriptors = new List<IPortDescriptor>
                            {
                                new DynamicPortDescriptor(internId, text, PortDirection.In, AllowedPortModes.Passive, null, 1, 1, AllPrimitiveDataTypes.List.Reverse().ToArray())
                            };
                            ports.AddRange(CreateDesignTimePorts(dataInPortDescriptors));
                        }
                    }
                    else if (id.StartsWith("e:", StringComparison.Ordinal))
                    {
                        var internId = id.Substring(2);

                        // Event inputs follow the same rule: reuse the port with this id if one
                        // exists, otherwise create one from an EventInPortDescriptor.
                        if (GetPort(internId) is DesignTimeEventInPort port)
                        {
                            ports.Add(port);
                        }
                        else
                        {
                            var eventInPortDescriptors = new List<IPortDescriptor>
                            {
                                new EventInPortDescriptor(internId, text)
                            };
                            ports.AddRange(CreateDesignTimePorts(eventInPortDescriptors));
                        }
                    }
                }
                
                // The rebuilt list replaces the block's ports; ids no longer present in the
                // properties are not in it.
                SetPorts(ports);
            }
        }
    }
}
