using System;
using System.Collections.Generic;
using System.Linq;
using Sympholight.Workflow.ViewModel;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Keeps the data ports of an MQTT block in line with its list of items: one port per item,
    /// named after its topic, of the data type of its value type.
    /// </summary>
    internal static class MqttDesignTimePorts
    {
        /// <summary>
        /// Adds the ports of new items, renames kept ones and removes the ports of items no longer
        /// listed (identified by the prefix). A port whose value type changed is made anew.
        /// </summary>
        public static void Update(DesignTimeBlock block, string prefix, PortDirection direction,
            IEnumerable<Tuple<string, MqttValueType, string>> items, Func<string, IDesignTimePort> findPort,
            Func<IList<IPortDescriptor>, List<IDesignTimePort>> createPorts, Action<IList<IDesignTimePort>> addPorts,
            Action<IList<IDesignTimePort>> removePorts)
        {
            var wanted = new Dictionary<string, Tuple<string, MqttValueType, string>>();
            foreach (var item in items)
            {
                if (!string.IsNullOrEmpty(item.Item1))
                {
                    wanted[prefix + item.Item1] = item;
                }
            }

            var toRemove = new List<IDesignTimePort>();
            foreach (var port in block.Ports.OfType<IDesignTimeDataPort>())
            {
                if (!port.Identifier.StartsWith(prefix, StringComparison.Ordinal))
                {
                    continue;
                }
                if (!wanted.TryGetValue(port.Identifier, out var item)
                    || port.CurrentDataType != MqttSenderBlock.GetDataType(item.Item2))
                {
                    toRemove.Add(port);
                }
            }
            if (toRemove.Count > 0)
            {
                removePorts(toRemove);
            }

            var descriptors = new List<IPortDescriptor>();
            foreach (var pair in wanted)
            {
                var existing = findPort(pair.Key);
                var displayName = string.IsNullOrEmpty(pair.Value.Item3) ? pair.Value.Item1 : pair.Value.Item3;
                if (existing != null)
                {
                    existing.DisplayName = displayName;
                    continue;
                }
                descriptors.Add(new DynamicPortDescriptor(pair.Key, displayName, direction, AllowedPortModes.Both, null,
                    MqttSenderBlock.GetDataType(pair.Value.Item2)));
            }
            if (descriptors.Count > 0)
            {
                addPorts(createPorts(descriptors));
            }
        }
    }

    /// <summary>
    /// Design-time MQTT send block: one input port per item of its list.
    /// </summary>
    public sealed class MqttSenderDesignTimeBlock : DesignTimeBlock
    {
        public MqttSenderDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, MqttSenderBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Descriptor == MqttSenderBlock.MqttValuesSetup)
            {
                var items = ((MqttSendBlockItemListModel)property.Value ?? new MqttSendBlockItemListModel())
                    .Select(i => Tuple.Create(i.Identifier, i.ValueType, i.Topic));
                MqttDesignTimePorts.Update(this, MqttSenderBlock.InputPortIdentifierPrefix, PortDirection.In, items,
                    FindPortByIdentifier, d => CreateDesignTimePorts(d), AddPorts, RemovePorts);
            }
        }
    }

    /// <summary>
    /// Design-time MQTT receive block: one output port per item of its list.
    /// </summary>
    public sealed class MqttReceiverDesignTimeBlock : DesignTimeBlock
    {
        public MqttReceiverDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, MqttReceiverBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Descriptor == MqttReceiverBlock.MqttValuesSetup)
            {
                var items = ((MqttReceiveBlockItemListModel)property.Value ?? new MqttReceiveBlockItemListModel())
                    .Select(i => Tuple.Create(i.Identifier, i.ValueType, i.Topic));
                MqttDesignTimePorts.Update(this, MqttReceiverBlock.OutputPortIdentifierPrefix, PortDirection.Out, items,
                    FindPortByIdentifier, d => CreateDesignTimePorts(d), AddPorts, RemovePorts);
            }
        }
    }

    /// <summary>
    /// Design-time factory for the experimental receive block; the single shared instance is
    /// exposed through Instance.
    /// </summary>
    public class MqttReceiverDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
            "Interface",
            "Receive MQTT (Experimental)",
            116,
            4,
            string.Empty,
            "The block receives values from the internal MQTT broker. This is a experimental feature which will be removed in future versions. Please do not use in productive environments.",
            true,
            true,
            false);

        public static MqttReceiverDesignTimeBlockFactory Instance = new MqttReceiverDesignTimeBlockFactory();

        private MqttReceiverDesignTimeBlockFactory()
            : base(MqttReceiverBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            return new MqttReceiverDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance);
        }
    }
}
