/*
 * Declares the port layout of the block type registered as "SequenceAdvancedBlock" and shown as
 * "Adjust Sequence". A static constructor builds five passive input descriptors, four Int64 and
 * one bool, and hands them to one shared BlockType. Every user of this class therefore sees the
 * same descriptor instances.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Sequencer.Model
{
    internal static class SequenceAdvancedBlock
    {
        public static readonly IBlockType Type;

        public static readonly Int64PortDescriptor TimeCodeIn;
        public static readonly Int64PortDescriptor MutexGroupIn;
        public static readonly Int64PortDescriptor PriorityIn;
        public static readonly BoolPortDescriptor LoopIn;
        public static readonly Int64PortDescriptor StartPosition;

        static SequenceAdvancedBlock()
        {
            // Each descriptor is created once per process. Because it is static readonly, the same
            // instance can be passed wherever a port of this block type is looked up.
            TimeCodeIn = new Int64PortDescriptor("Timecode", "Play Position [ms]", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);
            MutexGroupIn = new Int64PortDescriptor("MutexGroupIn", "Mutex Group", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);
            PriorityIn = new Int64PortDescriptor("PriorityIn", "Priority", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);
            LoopIn = new BoolPortDescriptor("Loop", "Loop", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);
            StartPosition = new Int64PortDescriptor("StartPosition", "Start Position [ms]", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);

            IPortDescriptor[] ports =
            {
                TimeCodeIn,
                MutexGroupIn,
                PriorityIn,
                LoopIn,
                StartPosition
            };

            Type = new BlockType("SequenceAdvancedBlock", "Adjust Sequence", false, ports);
        }
    }
}
