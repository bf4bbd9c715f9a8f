/*
 * Defines the trigger point block type: one numeric output carrying a hit count and one event
 * output for reaching a trigger point. Both descriptors are built in the static constructor before
 * the BlockType that lists them, so Type never holds uninitialized ports.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using SympholightCore.Workflow.Model.Descriptors;
    using System;

    /// <summary>
    /// Represents a block that allows reaction to sequence trigger points
    /// </summary>
    internal static class SequenceTriggerPointReachedBlock
    {
        public static readonly SympholightCore.Workflow.Model.IBlockType Type;
        public static readonly Int64PortDescriptor TriggerPointHitCount;
        public static readonly EventOutPortDescriptor TriggerPointReached;

        static SequenceTriggerPointReachedBlock()
        {
            // The hit count output only allows the active mode, and it gets the PushPortValue
            // resume-after-pause behavior attached below.
            TriggerPointHitCount = new Int64PortDescriptor("TriggerPointHitCount", "Hit Count", SympholightCore.Workflow.Model.PortDirection.Out, SympholightCore.Workflow.Model.AllowedPortModes.Active);
            TriggerPointReached = new EventOutPortDescriptor("TriggerPointReached", "Trigger Point Reached");

            TriggerPointHitCount.AddAttributes(new SympholightCore.Workflow.Model.ResumeAfterPauseBehaviorPortAttribute(SympholightCore.Workflow.Model.ResumeAfterPauseBehavior.PushPortValue));

            // The hit count is listed before the event, fixing the port order the block type
            // receives.
            SympholightCore.Workflow.Model.Descriptors.IPortDescriptor[] portDescriptors = new SympholightCore.Workflow.Model.Descriptors.IPortDescriptor[]
                                                                                            {
                                                                                                TriggerPointHitCount,
                                                                                                TriggerPointReached,
                                                                                            };

            // The block has no input ports; it only reports.
            Type = new SympholightCore.Workflow.Model.BlockType("SequenceTriggerPointReachedBlock",
                                 "Trigger Point",
                                 false,
                                 portDescriptors,
                                 null,
                                 null);
        }
    }
}
