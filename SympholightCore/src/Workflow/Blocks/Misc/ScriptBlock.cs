/*
 * Static description of the event-triggered Script block: it holds the identifiers, three property
 * descriptors and the block type that groups them. Class and Function are string properties chosen
 * in the "Target Class Function" category, and Timeout is an Int64 limit in milliseconds where 0
 * disables it. The static constructor has to build the descriptors before the block type, because
 * the type receives them as its property list.
 */
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

// ReSharper disable once CheckNamespace
namespace SympholightCore.Workflow.Blocks.Misc
{
	internal static class ScriptBlock
	{
		public const string RunPortDisplayName = "Run Script";
		public const string CategoryClassFunction = "Target Class Function";

		public const string PropertyIdentifierClass = "Class";
		public const string PropertyIdentifierFunction = "Function";
		public const string PropertyIdentifierTimeout = "Timeout";

		/// <summary>
		/// Identifier of the port that carries the invoked function's result.
		/// </summary>
		public const string PortIdentifierReturnValue = "ReturnValue";

		public static readonly IBlockType Type;

		public static readonly StringBlockPropertyDescriptor PropertyClass;
		public static readonly StringBlockPropertyDescriptor PropertyFunction;
		public static readonly Int64BlockPropertyDescriptor PropertyTimeout;

		static ScriptBlock()
		{
			PropertyClass = new StringBlockPropertyDescriptor(PropertyIdentifierClass, PropertyIdentifierClass, null, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
				"Select the desired class and then a function of that class to be invoked by this block. The class must be public and static.", CategoryClassFunction,
				new IBlockDataType[0]);

			PropertyFunction = new StringBlockPropertyDescriptor(PropertyIdentifierFunction, PropertyIdentifierFunction, null, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
				"Select the desired function to be invoked by this block. Available functions depend on the selected class. The function must be public and static.", CategoryClassFunction,
				new IBlockDataType[0]);

			PropertyTimeout = new Int64BlockPropertyDescriptor(PropertyIdentifierTimeout, PropertyIdentifierTimeout, 0, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
				"The maximum run time for one invocation in milliseconds. 0 means disabled.", "Script Settings", new IBlockDataType[0]);

			var blockPropertyDescriptors = new BlockPropertyDescriptor[]
			{
				PropertyClass, PropertyFunction, PropertyTimeout.AddAttributes(new BlockPropertyValueRangeAttribute(0L, (long) int.MaxValue))
			};

			// The type is created last, from the finished descriptor array that includes Timeout
			// with its range attribute attached.
			Type = new EventTriggeredBlockType("Script", "Script", false, true, null, blockPropertyDescriptors, null);
		}
	}
}
