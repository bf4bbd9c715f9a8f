using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Design-time string builder block whose input ports follow the placeholders of the format
    /// string.
    /// </summary>
    internal sealed class StringBuilderDesignTimeBlock : EventTriggeredDesignTimeBlock
    {
        private static readonly Regex _extractPortsRegex = new Regex(@"{(\d+)}");

        public StringBuilderDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, StringBuilderBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
            UpdateInputPorts();
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            if (property.Descriptor == StringBuilderBlock.PropertyFormatString)
            {
                UpdateInputPorts();
            }
        }

        /// <summary>
        /// Adds an input port for every placeholder number of the format string that has none, and
        /// removes the input ports whose number is no longer used.
        /// </summary>
        private void UpdateInputPorts()
        {
            string formatString = GetPropertyValue<string, string>(StringBuilderBlock.PropertyFormatString) ?? string.Empty;
            var usedIdentifiers = new Dictionary<string, int>();
            foreach (Match match in _extractPortsRegex.Matches(formatString))
            {
                int index;
                if (int.TryParse(match.Groups[1].Value, out index))
                {
                    usedIdentifiers[StringBuilderBlock.GetInputPortIdentifier(index)] = index;
                }
            }

            var inputPorts = Ports.Where(p => p.Direction == PortDirection.In && p.PortDescriptor is DynamicPortDescriptor).ToList();
            var obsoletePorts = inputPorts.Where(p => !usedIdentifiers.ContainsKey(p.PortDescriptor.Identifier)).ToList();
            if (obsoletePorts.Count > 0)
            {
                RemovePorts(obsoletePorts);
            }

            var newDescriptors = usedIdentifiers
                .Where(u => inputPorts.All(p => p.PortDescriptor.Identifier != u.Key))
                .OrderBy(u => u.Value)
                .Select(u => (IPortDescriptor)StringBuilderBlock.CreateInputPortDescriptor(u.Value))
                .ToList();
            if (newDescriptors.Count > 0)
            {
                AddPorts(CreateDesignTimePorts(newDescriptors));
            }
        }
    }

    /// <summary>
    /// Creates string builder design-time blocks.
    /// </summary>
    internal sealed class StringBuilderDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Process", "String Builder", 70, 12, string.Empty,
            "Use this block to build a text out of a format and the values of its inputs, e.g. \"Level {0}\".");

        private StringBuilderDesignTimeBlockFactory() : base(StringBuilderBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks => false;

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new StringBuilderDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
        }

        /// <summary>
        /// The singleton instance of this block factory class
        /// </summary>
        public static StringBuilderDesignTimeBlockFactory Instance = new StringBuilderDesignTimeBlockFactory();
    }
}
