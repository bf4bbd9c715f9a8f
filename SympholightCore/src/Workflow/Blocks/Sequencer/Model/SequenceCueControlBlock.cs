/*
 * Defines the port layout and block type for the cue control block as static descriptors that
 * other code compares against by identity. The static constructor builds every descriptor first
 * and only then wraps them in the BlockType, so Type always sees fully initialized ports. Three
 * inputs request cue moves, two events report cue completion and change, and one output carries
 * the current cue.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using IPortDescriptor = SympholightCore.Workflow.Model.Descriptors.IPortDescriptor;
    using Int64PortDescriptor = SympholightCore.Workflow.Model.Descriptors.Int64PortDescriptor;
    using EventInPortDescriptor = SympholightCore.Workflow.Model.Descriptors.EventInPortDescriptor;
    using EventOutPortDescriptor = SympholightCore.Workflow.Model.Descriptors.EventOutPortDescriptor;
    using PortDirection = SympholightCore.Workflow.Model.PortDirection;
    using AllowedPortModes = SympholightCore.Workflow.Model.AllowedPortModes;
    using IBlockType = SympholightCore.Workflow.Model.IBlockType;
    using BlockType = SympholightCore.Workflow.Model.BlockType;
    using ResumeAfterPauseBehaviorPortAttribute = SympholightCore.Workflow.Model.ResumeAfterPauseBehaviorPortAttribute;
    using ResumeAfterPauseBehavior = SympholightCore.Workflow.Model.ResumeAfterPauseBehavior;

    /// <summary>
    /// Represents a block that allows controlling cues of sequences
    /// </summary>
    internal static class SequenceCueControlBlock
    {
        public static readonly IBlockType Type;
        public static readonly EventInPortDescriptor GoToNextCue;
        public static readonly EventInPortDescriptor GoToPrevCue;
        public static readonly Int64PortDescriptor GoToCue;
        public static readonly EventOutPortDescriptor CueCompleted;
        public static readonly EventOutPortDescriptor CueChanged;
        public static readonly Int64PortDescriptor CurrentCue;

        static SequenceCueControlBlock()
        {
            GoToNextCue = new EventInPortDescriptor("GoToNextCue", "Next Cue");
            GoToPrevCue = new EventInPortDescriptor("GoToPrevCue", "Previous Cue");

            // Only the passive mode is allowed for this numeric input, unlike CurrentCue, which
            // allows both modes.
            GoToCue = new Int64PortDescriptor("GoToCue", "Go to cue", PortDirection.In, AllowedPortModes.Passive);

            CueCompleted = new EventOutPortDescriptor("CueCompleted", "Cue completed");
            CueChanged = new EventOutPortDescriptor("CueChanged", "Cue changed");

            CurrentCue = new Int64PortDescriptor("CurrentCue", "Current cue", PortDirection.Out, AllowedPortModes.Both);
            // Tagged with the PushPortValue resume-after-pause behavior, the same attribute given
            // to the trigger point hit count and the grand master output.
            CurrentCue.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));

            // The array fixes the order in which the block type receives its ports: event inputs,
            // the cue number input, event outputs, then the current cue output.
            IPortDescriptor[] portDescriptors = new IPortDescriptor[]
                                                {
                                                    GoToNextCue,
                                                    GoToPrevCue,
                                                    GoToCue,
                                                    CueCompleted,
                                                    CueChanged,
                                                    CurrentCue,
                                                };

            // Built with the same false and two null arguments as the other block types in this
            // namespace.
            Type = new BlockType("SequenceCueControlBlock",
                                 "Control Cue ",
                                 false,
                                 portDescriptors,
                                 null,
                                 null);
        }
    }
}
