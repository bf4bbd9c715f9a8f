/*
 * Declares the static descriptors of the periodic trigger block: an event output that fires on
 * each interval, the shared enable input, and properties for the interval in seconds and an
 * optional first event at start.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class PeriodicTriggerBlock
    {
        public static readonly IBlockType Type;

        public static readonly EventOutPortDescriptor Trigger;

        public static readonly DoubleBlockPropertyDescriptor Interval;
        public static readonly BoolBlockPropertyDescriptor FireInitialEvent;

        static PeriodicTriggerBlock()
        {
            Trigger = new EventOutPortDescriptor
            (
                "Trigger",
                "Trigger"
            );
            
            // Defaults to 1.0 second.
            Interval = new DoubleBlockPropertyDescriptor
                (
                    "Interval", "Interval", 1.0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    description: "The trigger interval in seconds. Value needs to be between 0.1 and 86400 seconds."
                );

            // Defaults to false, so by default the first event comes only after one full interval.
            FireInitialEvent = new BoolBlockPropertyDescriptor
                (
                    "FireInitialEvent", "Fire Initial Trigger Event", false,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    description: "Enable this to fire on start an initial start event without waiting for the first elapsed time."
                );

            // The enable port from DeactivatableBlock comes first, then the trigger output.
            IPortDescriptor[] outputDescriptors = {DeactivatableBlock.Enable, Trigger};
            BlockPropertyDescriptor[] propertyDescriptors = {Interval, FireInitialEvent};

            Type = new BlockType
                (
                    identifier: "PeriodicTriggerBlock",
                    displayName: "Periodic Trigger",
                    fetchAndPropagatePortValuesOnConnect: false,
                    ports: outputDescriptors,
                    properties: propertyDescriptors
                );

            // The interval is limited to 0.1 through 86400 seconds (60 × 60 × 24, one day), as its
            // description states.
            Interval.AddAttributes(new BlockPropertyValueRangeAttribute(0.1, 60 * 60 * 24.0));
        }
    }
}
