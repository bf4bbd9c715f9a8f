using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Represents the <see cref="IBlockType"/> for the inverter block.
    /// </summary>
    internal static class InverterBlock
    {
        /// <summary>
        /// BlockType
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Input port descriptor.
        /// </summary>
        public static readonly BoolPortDescriptor Input;

        /// <summary>
        /// Output port descriptor.
        /// </summary>
        public static readonly BoolPortDescriptor Output;

        /// <summary>
        /// The ports are built first because the block type below takes them as its port list.
        /// </summary>
        static InverterBlock()
        {
            // The input allows both port modes, so it can be wired either actively or passively.
            Input = new BoolPortDescriptor(
                "In",
                "In",
                PortDirection.In,
                AllowedPortModes.Both);
            Output = new BoolPortDescriptor(
                "Result",
                "Result",
                PortDirection.Out,
                AllowedPortModes.Both);

            // combine everything to our type
            Type = new BlockType(
                "NotOperator",
                "NOT",
                true,
                new IPortDescriptor[] { Input, Output }
            );
        }
    }
}
