/*
 * Declares the subtraction block type, with an enable port, the shared input-one port and a result
 * port. It also carries the shared input-count property, so the number of operands can change at
 * design time. The code name is "SubstractionBlock" and the display name is "Subtraction".
 */
namespace SympholightCore.Workflow.Blocks.Mathematics.Model
{
    using SympholightCore.Workflow.Model;

    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Model.Descriptors;

    using SympholightCore.Workflow.Blocks.Mathematics.Engine;

    internal static class SubstractionBlock
    {
        public static readonly IBlockType Type;

        static SubstractionBlock()
        {
            var blockPorts = new IPortDescriptor[]
                                 {
                                 DeactivatableBlock.Enable, CommonMathBlock.InputOnePort,
                                 CommonMathBlock.ResultOutPort
                                 };

            // Design-time blocks derived from CommonMathDesignTimeBlock resize their inputs when
            // this property changes; input one always stays as the first operand.
            var blockProperties = new BlockPropertyDescriptor[]
                                      {
                                          CommonMathBlock.InputCountProperty
                                      };

            Type = new EventTriggeredBlockType(
                "SubstractionBlock",
                "Subtraction",
                true,
                blockPorts,
                blockProperties);
        }
    }
}
