/*
 * Declares the Splitter block type. The type has no ports of its own and two properties: the class
 * of its ports, which defaults to data and can only be set at design time, and the number of
 * output ports, which defaults to 2 and can be read at run time. The port identifiers and the
 * input name are public constants for use outside this class.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class SplitterBlock
    {
        public const string DataInPortIdentifier = "DataInPort";
        public const string EventInPortIdentifier = "EventInPort";
        public const string InPortName = "In";

        public static readonly IBlockType Type;

        public static readonly EnumBlockPropertyDescriptor<PortClass> PortType;
        public static readonly Int64BlockPropertyDescriptor PropertyNumberOfOutputPorts;

        static SplitterBlock()
        {
            // Unlike the output count, this property is DesignTimeOnly, so it cannot be read at
            // run time.
            PortType = new EnumBlockPropertyDescriptor<PortClass>(
                "PortType",
                "Port Type",
                PortClass.DataPort,
                WorkflowPropertyAccess.DesignTimeOnly,
                "The type of the ports. Either event or data ports."
            );

            PropertyNumberOfOutputPorts = new Int64BlockPropertyDescriptor(
                "PropertyNumberOfOutputPorts",
                "Number Of Output Ports",
                2,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The number of output ports."
            );

            // The array is empty on purpose: the type itself declares no ports.
            IPortDescriptor[] portEntries = { };

            BlockPropertyDescriptor[] properties =
            {
                PortType,
                PropertyNumberOfOutputPorts
            };

            Type = new BlockType(
                "Splitter",
                "Splitter",
                false,
                portEntries,
                properties
            );
        }
    }
}
