/*
 * Declares the division block type. It has an enable port, the shared input-one port and a result
 * port, and no input-count property, so its design-time block keeps the default two inputs.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.DataTypes;

    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model.Descriptors;
    using SympholightCore.Workflow.Blocks.Mathematics.Engine;

    internal static class DivisionBlock
    {
        public static readonly IBlockType Type;

        static DivisionBlock()
        {
            // The second divisor is not listed here. It comes from the interchangeable input the
            // shared base creates.
            var blockPorts = new IPortDescriptor[]
                                 {
                                 DeactivatableBlock.Enable, CommonMathBlock.InputOnePort,
                                 CommonMathBlock.ResultOutPort
                                 };

            Type = new EventTriggeredBlockType(
                "DivisionBlock",
                "Division",
                true,
                blockPorts);
        }
    }
}
