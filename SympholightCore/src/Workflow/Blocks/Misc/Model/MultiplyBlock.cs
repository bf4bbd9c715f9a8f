/*
 * Declares the event-triggered Multiplication block type, built once in the static constructor. It
 * has one double output port shown as Result and a PortOperators string property that defaults to
 * "**".
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal static class MultiplyBlock
	{
		public static readonly IBlockType Type;
		public static readonly DoublePortDescriptor MultiplyPortOut;
		public static readonly StringBlockPropertyDescriptor PortOperators;

		// Identifier for ports 
		public const string PortFactorIdentifierPart = "PortFactor";

		static MultiplyBlock()
		{
			MultiplyPortOut = new DoublePortDescriptor("Product", "Result", PortDirection.Out, AllowedPortModes.Both, null, 1, 1);
			PortOperators = new StringBlockPropertyDescriptor("PortOperators", "Operator", "**", WorkflowPropertyAccess.DesignTimeRuntimeReadable, "This value specifies the operators to be applied to each port. Valid values are: +-.", null);

			var ports = new IPortDescriptor[] { MultiplyPortOut };
			var properties = new BlockPropertyDescriptor[] { PortOperators };

			Type = new EventTriggeredBlockType("MultiplyBlock", "Multiplication", true, ports, properties, null);
		}
	}
}
