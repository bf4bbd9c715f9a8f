/*
 * Defines the "State To Event" block type: one passive bool input, two outbound events named True
 * and False, and a FireOnChanged property that defaults to false. The design-time block adds
 * nothing to the base class, so a new block starts with the descriptor's default of false.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class BoolToEventBlock
    {
        public static readonly IBlockType Type;

        public static readonly BoolPortDescriptor BoolInputPort;
        public static readonly EventOutPortDescriptor TrueOutputEvent;
        public static readonly EventOutPortDescriptor FalseOutputEvent;
        public static readonly BoolBlockPropertyDescriptor FireOnChangedProperty;
        
        static BoolToEventBlock()
        {
            // The port is passive, unlike the active output ports of the astronomic blocks.
            BoolInputPort = new BoolPortDescriptor("Input", "Input", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);
            TrueOutputEvent = new EventOutPortDescriptor("True", "True", null);
            FalseOutputEvent = new EventOutPortDescriptor("False", "False", null);
            // This descriptor is readable at runtime but does not use FullAccess like the
            // astronomic properties.
            FireOnChangedProperty = new BoolBlockPropertyDescriptor("FireOnChanged", "Fire Only On Change", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Specifies whether the events are fired every time a bool value was received or only on bool state changes (e.g. if a value changes from True to False).");

            IPortDescriptor[] p =
                {
                    BoolInputPort,
                    TrueOutputEvent,
                    FalseOutputEvent
                };

            BlockPropertyDescriptor[] d =
                {
                    FireOnChangedProperty
                };

            // The stored identifier "BoolChanged" differs from the display name "State To Event".
            Type = new BlockType("BoolChanged", "State To Event", false, p, d);
        }
    }
    internal sealed class BoolToEventDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// No property values are set here, so FireOnChanged keeps its descriptor default.
        /// </summary>
        public BoolToEventDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, BoolToEventBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
        }
    }
}
