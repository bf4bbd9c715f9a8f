/*
 * Declares the multiplication block type, which has an enable port, the shared input-one port and
 * a result port. Unlike division, it also carries the shared input-count property, so the number
 * of factors can be changed at design time.
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using SympholightCore.Workflow.Model;

    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model.Descriptors;

    using SympholightCore.Workflow.Blocks.Mathematics.Engine;

    internal static class MultiplicationBlock
    {
        public static readonly IBlockType Type;

        static MultiplicationBlock()
        {
            var blockPorts = new IPortDescriptor[]
                                 {
                                 DeactivatableBlock.Enable, CommonMathBlock.InputOnePort,
                                 CommonMathBlock.ResultOutPort
                                 };

            // Design-time blocks derived from CommonMathDesignTimeBlock resize their
            // interchangeable inputs whenever this property changes. A count of 1 or more is
            // required.
            var blockProperties = new BlockPropertyDescriptor[]
                                      {
                                          CommonMathBlock.InputCountProperty
                                      };

            Type = new EventTriggeredBlockType(
                "MultiplicationBlock",
                "Multiplication",
                true,
                blockPorts,
                blockProperties);
        }
    }
}
