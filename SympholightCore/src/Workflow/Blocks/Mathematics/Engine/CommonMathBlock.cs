using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Mathematics.Engine
{
	/// <summary>
	/// Suite of block data used by math blocks.
	/// </summary>
	internal static class CommonMathBlock
	{
		#region Properties

		/// <summary>
		/// Property for amount of possible inputs.
		/// </summary>
		public static readonly Int64BlockPropertyDescriptor InputCountProperty =
			new Int64BlockPropertyDescriptor("InputCount", "Input Count", 2, 
			WorkflowPropertyAccess.DesignTimeRuntimeReadable, "Count of available inputs", null);

		#endregion

		#region Ports

		/// <summary>
		/// Port for math input.
		/// </summary>
		public static readonly DoublePortDescriptor InputOnePort =
			new DoublePortDescriptor("InputOne", "Input 1", PortDirection.In);

		/// <summary>
		/// Port for math result output.
		/// </summary>
		public static readonly DoublePortDescriptor ResultOutPort =
			new DoublePortDescriptor("Result", "Result", PortDirection.Out);
		#endregion

		/// <summary>
		/// Construct the one and only block type.
		/// </summary>
		static CommonMathBlock()
		{
			// Custom tailored attributes
			InputCountProperty.AddAttributes(new BlockPropertyValueRangeAttribute(2L, 20L));
		}
	}
}
