/*
 * Describes the Merger block type once, in the static constructor. It builds two property
 * descriptors, then registers them on a BlockType with an empty port list. Constant identifiers
 * and a display name for output ports are exposed alongside.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	internal static class MergerBlock
	{
		public static readonly IBlockType Type;

		static MergerBlock()
		{
			// Defaults to data ports and is accessible only at design time.
			PortType = new EnumBlockPropertyDescriptor<PortClass>("PortType",
				"Port Type", PortClass.DataPort, WorkflowPropertyAccess.DesignTimeOnly,
				"The type of the ports. Either event or data ports.");
			// Defaults to 2 input ports and, unlike PortType, stays readable at runtime.
			PropertyNumberOfInputPorts = new Int64BlockPropertyDescriptor("PropertyNumberOfInputPorts",
				"Number Of Input Ports", 2, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
				"The number of input ports.");
			var ports = new IPortDescriptor[]
			{
			};

			var properties = new BlockPropertyDescriptor[]
			{
				PortType,
				PropertyNumberOfInputPorts
			};

			// Built last because the properties array must already hold both descriptors. The
			// static constructor finishes before any static field of MergerBlock is read.
			Type = new BlockType("Merger", "Merger", false, ports,
				properties);
		}

		public const string DataOutPortIdentifier = "DataOutPort";
		public const string EventOutPortIdentifier = "EventOutPort";

		public const string OutPortName = "Result";

		public static readonly EnumBlockPropertyDescriptor<PortClass> PortType;
		public static readonly Int64BlockPropertyDescriptor PropertyNumberOfInputPorts;
	}
}
