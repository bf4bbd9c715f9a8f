using System;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    /// <summary>
    /// Definition of the <see cref="IBlockType"/> for "SummationBlock".
    /// </summary>
    internal static class SummationBlock
    {
        /// <summary>
        /// The block type.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Construct the one and only block type.
        /// </summary>
        static SummationBlock()
        {
            // Only the first input is a declared port; inputs two and up are addressed by the
            // names "Input2", "Input3" and so on at runtime.
            IPortDescriptor[] ports =
            {
                DeactivatableBlock.Enable,
                CommonMathBlock.InputOnePort,
                CommonMathBlock.ResultOutPort
            };

            BlockPropertyDescriptor[] properties =
            {
                CommonMathBlock.InputCountProperty
            };

            // Event-triggered type; InputCount (2 to 20) decides how many operands are read.
            Type = new EventTriggeredBlockType("SummationBlock", "Addition", true,
                ports, properties, null);
        }
    }
}
