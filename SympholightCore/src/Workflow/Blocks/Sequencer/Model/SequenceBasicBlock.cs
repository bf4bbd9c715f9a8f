/*
 * Declares the port layout of the block type "SequenceBasicBlock", shown as "Control Sequence".
 * Its static constructor builds five event inputs for start, pause, resume, stop and finish, and
 * five matching event outputs. It also builds a passive opacity input and active opacity and
 * playback-state outputs, then wraps all thirteen descriptors in one shared BlockType. Because the
 * descriptors are static readonly singletons, other code can get a block's ports by passing these
 * exact instances.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    internal static class SequenceBasicBlock
    {
        public static readonly IBlockType Type;

        public static readonly EventInPortDescriptor StartSequence;
        public static readonly EventInPortDescriptor PauseSequence;
        public static readonly EventInPortDescriptor ResumeSequence;
        public static readonly EventInPortDescriptor StopSequence;
        public static readonly EventInPortDescriptor FinishSequence;
        
        public static readonly EventOutPortDescriptor SequenceStarted;
        public static readonly EventOutPortDescriptor SequencePaused;
        public static readonly EventOutPortDescriptor SequenceResumed;
        public static readonly EventOutPortDescriptor SequenceStopped;
        public static readonly EventOutPortDescriptor SequenceCompleted;
        
        public static readonly DoublePortDescriptor OpacityIn;
        public static readonly DoublePortDescriptor OpacityOut;
        public static readonly Int64PortDescriptor SequencePlaybackState;

        static SequenceBasicBlock()
        {
            // Each event descriptor takes a name, a display label and a null third argument, and
            // the name and label are identical for all ten event ports.
            StartSequence = new EventInPortDescriptor("Start", "Start", null);
            PauseSequence = new EventInPortDescriptor("Pause", "Pause", null);
            ResumeSequence = new EventInPortDescriptor("Resume", "Resume", null);
            StopSequence = new EventInPortDescriptor("Stop", "Stop", null);
            FinishSequence = new EventInPortDescriptor("Finish", "Finish", null);

            SequenceStarted = new EventOutPortDescriptor("Started", "Started", null);
            SequencePaused = new EventOutPortDescriptor("Paused", "Paused", null);
            SequenceResumed = new EventOutPortDescriptor("Resumed", "Resumed", null);
            SequenceStopped = new EventOutPortDescriptor("Stopped", "Stopped", null);
            SequenceCompleted = new EventOutPortDescriptor("Completed", "Completed", null);

            OpacityIn = new DoublePortDescriptor("OpacityIn", "Opacity In", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);
            OpacityOut = new DoublePortDescriptor("OpacityOut", "Opacity Out", PortDirection.Out, AllowedPortModes.Active, null, 1, 1);
            SequencePlaybackState = new Int64PortDescriptor("PlaybackState", "Playback State", PortDirection.Out, AllowedPortModes.Active, null, 1, 1);

            // OpacityOut is the only descriptor given an extra attribute, a
            // ResumeAfterPauseBehavior of PushPortValue. The attribute is attached to the same
            // instance that goes into the port list below.
            OpacityOut.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));

            // Ports are grouped as event inputs, then event outputs, then data ports, and
            // BlockType receives them in this array order.
            IPortDescriptor[] ports =
            {
                StartSequence,
                PauseSequence,
                ResumeSequence,
                StopSequence,
                FinishSequence,

                SequenceStarted,
                SequencePaused,
                SequenceResumed,
                SequenceStopped,
                SequenceCompleted,

                OpacityIn,
                OpacityOut,
                SequencePlaybackState
            };

            Type = new BlockType("SequenceBasicBlock", "Control Sequence", false, ports);
        }
    }
}
