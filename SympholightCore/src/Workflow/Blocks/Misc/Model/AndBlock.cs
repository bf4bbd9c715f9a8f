/*
 * Describes an AND logic block: one boolean output port plus two properties, an input-port count
 * defaulting to 2 and an output-invert flag defaulting to false, combined into one block type
 * built once.
 */
using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal static class AndBlock
	{
		/// <summary>
		/// Assigned only in the static constructor. Static field initializers run first, in textual
		/// order, so the ports and properties arrays built there never hold null descriptors.
		/// </summary>
		public static readonly IBlockType Type;

		public static readonly BoolPortDescriptor Output = new BoolPortDescriptor("Result", "Result", PortDirection.Out, AllowedPortModes.Both, null, 1, 1);

		/// <summary>
		/// The default of 2 matches the minimum that the design-time block enforces when this
		/// property changes.
		/// </summary>
		public static readonly Int64BlockPropertyDescriptor PropertyNumberOfInputPorts = new Int64BlockPropertyDescriptor(
			"PropertyNumberOfInputPorts", "Number Of Input Ports", 2L, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "The number of input ports.", null, Array.Empty<IBlockDataType>());

		public static readonly BoolBlockPropertyDescriptor PropertyInvertOutput = new BoolBlockPropertyDescriptor(
			"PropertyInvertOutput", "Invert Output", false, WorkflowPropertyAccess.DesignTimeRuntimeReadable, "If set to 'true' the output value will be inverted (NAND behavior)", null, Array.Empty<IBlockDataType>());

		static AndBlock()
		{
			IPortDescriptor[] ports = new IPortDescriptor[] { Output };
			BlockPropertyDescriptor[] properties = new BlockPropertyDescriptor[] { PropertyNumberOfInputPorts, PropertyInvertOutput };

			Type = new BlockType( "AndOperator", "AND", true, ports, properties, null );
		}
	}
}
