/*
 * Declares the generic sequencer control block type, whose ports address sequences by string id
 * rather than being bound to one target. The static constructor creates every descriptor and adds
 * the resume attribute to the grand master output. It then builds the BlockType from an array that
 * also includes the shared enable ports. Field names and descriptor identifiers differ:
 * StartSequence is created as StartById and OpacityIn as GrandMasterIn, so each descriptor carries
 * the string argument, not the field name.
 */
namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    using Torverex.Content.Model;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.Descriptors;
    using System;

    /// <summary>
    /// Represents a block that allows controlling multiple sequences at once
    /// </summary>
    internal static class SequencerControlBlock
    {
        public static readonly IBlockType Type;

        public static readonly StringPortDescriptor StartSequence;
        public static readonly StringPortDescriptor PauseSequence;
        public static readonly StringPortDescriptor ResumeSequence;
        public static readonly StringPortDescriptor StopSequence;
        public static readonly StringPortDescriptor FinishSequence;
        public static readonly EventInPortDescriptor StopAllSequences;

        public static readonly StringPortDescriptor SequenceStarted;
        public static readonly StringPortDescriptor SequencePaused;
        public static readonly StringPortDescriptor SequenceResumed;
        public static readonly StringPortDescriptor SequenceStopped;
        public static readonly StringPortDescriptor SequenceCompleted;

        public static readonly DoublePortDescriptor OpacityIn;
        public static readonly DoublePortDescriptor OpacityOut;

        static SequencerControlBlock()
        {
            // Each command input takes a string id and only allows the passive mode.
            StartSequence = new StringPortDescriptor("StartById", "Start by Id", PortDirection.In, AllowedPortModes.Passive);
            PauseSequence = new StringPortDescriptor("PauseById", "Pause by Id", PortDirection.In, AllowedPortModes.Passive);
            ResumeSequence = new StringPortDescriptor("ResumeById", "Resume by Id", PortDirection.In, AllowedPortModes.Passive);
            StopSequence = new StringPortDescriptor("StopById", "Stop by Id", PortDirection.In, AllowedPortModes.Passive);
            FinishSequence = new StringPortDescriptor("FinishById", "Finish by Id", PortDirection.In, AllowedPortModes.Passive);
            // Stop All is a plain event with no id, unlike the other commands.
            StopAllSequences = new EventInPortDescriptor("StopAll", "Stop All");

            // The five Last outputs are string ports that only allow the active mode.
            SequenceStarted = new StringPortDescriptor("LastStarted", "Last Started", PortDirection.Out, AllowedPortModes.Active);
            SequencePaused = new StringPortDescriptor("LastPaused", "Last Paused", PortDirection.Out, AllowedPortModes.Active);
            SequenceResumed = new StringPortDescriptor("LastResumed", "Last Resumed", PortDirection.Out, AllowedPortModes.Active);
            SequenceStopped = new StringPortDescriptor("LastStopped", "Last Stopped", PortDirection.Out, AllowedPortModes.Active);
            SequenceCompleted = new StringPortDescriptor("LastCompleted", "Last Completed", PortDirection.Out, AllowedPortModes.Active);

            // A double input and output pair; only the output gets the PushPortValue
            // resume-after-pause behavior.
            OpacityIn = new DoublePortDescriptor("GrandMasterIn", "Grand Master In", PortDirection.In, AllowedPortModes.Passive);
            OpacityOut = new DoublePortDescriptor("GrandMasterOut", "Grand Master Out", PortDirection.Out, AllowedPortModes.Active);
            OpacityOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));

            // The enable ports shared with DeactivatableBlock come first, followed by the
            // commands, the notifications and the grand master pair. The array sets the order in
            // which the block type receives its ports.
            IPortDescriptor[] portDescriptors = new IPortDescriptor[]
                                                {
                                                    DeactivatableBlock.Enable,
                                                    DeactivatableBlock.IsEnabled,

                                                    StartSequence,
                                                    PauseSequence,
                                                    ResumeSequence,
                                                    StopSequence,
                                                    FinishSequence,
                                                    StopAllSequences,
                                                    SequenceStarted,
                                                    SequencePaused,
                                                    SequenceResumed,
                                                    SequenceStopped,
                                                    SequenceCompleted,
                                                    OpacityIn,
                                                    OpacityOut,
                                                };

            // Type is assigned last, after every descriptor exists. Its display name is reused by
            // the design-time factory's hierarchy element.
            Type = new BlockType("SequencerControlBlock",
                                 "Generic Control Sequence",
                                 false,
                                 portDescriptors,
                                 null,
                                 null);
        }
    }
}
