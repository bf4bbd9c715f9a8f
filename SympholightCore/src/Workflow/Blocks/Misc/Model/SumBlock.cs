using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	/// <summary>
	/// Type definition for the sum block, run on events, with one double result port and no
	/// summand ports of its own; the summand inputs are named "PortSummand" plus their index.
	/// </summary>
	internal static class SumBlock
	{
		public static readonly IBlockType Type;
		public static readonly DoublePortDescriptor SumPortOut;
		public static readonly StringBlockPropertyDescriptor PortOperators;

		// Identifier for ports 
		public const string PortSummandIdentifierPart = "PortSummand";

		static SumBlock()
		{
			SumPortOut = new DoublePortDescriptor("Sum", "Result", PortDirection.Out, AllowedPortModes.Both, null, 1, 1);
			// Operator string, one character per port; the default holds two operators.
			PortOperators = new StringBlockPropertyDescriptor("PortOperators", "Operator", "++", WorkflowPropertyAccess.DesignTimeRuntimeReadable, "This value specifies the operators to be applied to each port. Valid values are: +-.", null);

			var ports = new IPortDescriptor[] { SumPortOut };
			var properties = new BlockPropertyDescriptor[] { PortOperators };

			Type = new EventTriggeredBlockType("SumBlock", "Summation", true, ports, properties, null);
		}
	}
}
