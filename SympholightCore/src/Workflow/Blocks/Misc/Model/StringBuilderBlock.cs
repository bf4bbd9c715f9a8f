using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Blocks;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Static type definition of the string builder block: the format string names its inputs as
    /// "{0}", "{1}", ...; the design-time block creates one input port per number used.
    /// </summary>
    internal static class StringBuilderBlock
    {
        /// <summary>
        /// Identifier prefix of the input ports; the number of the placeholder follows it.
        /// </summary>
        private const string InputPortIdentifierPart = "Input";

        public static readonly IBlockType Type;

        /// <summary>
        /// The built string.
        /// </summary>
        public static readonly StringPortDescriptor Output;

        /// <summary>
        /// The format string, e.g. "Level {0} in room {1}".
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyFormatString;

        /// <summary>
        /// The data types an input port takes.
        /// </summary>
        public static readonly IBlockDataType[] SupportedInputDataTypes =
        {
            StringBlockProperty.Type,
            Int64BlockProperty.Type,
            DoubleBlockProperty.Type,
            BoolBlockProperty.Type,
            DateTimeBlockProperty.Type
        };

        static StringBuilderBlock()
        {
            Output = new StringPortDescriptor("Output", "Result", PortDirection.Out, AllowedPortModes.Both);
            PropertyFormatString = new StringBlockPropertyDescriptor("FormatString", "Format", "{0}", WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The text to build; {0}, {1}, ... are replaced by the values of the input ports of the same number.", null);

            var ports = new IPortDescriptor[] { Output };
            var properties = new BlockPropertyDescriptor[] { PropertyFormatString };

            Type = new EventTriggeredBlockType("StringBuilder", "String Builder", true, ports, properties);
        }

        /// <summary>
        /// Gets the identifier of the input port of a placeholder number.
        /// </summary>
        /// <param name="index">The number of the placeholder in the format string.</param>
        /// <returns>The identifier of the input port.</returns>
        public static string GetInputPortIdentifier(int index)
        {
            return InputPortIdentifierPart + index;
        }

        /// <summary>
        /// Creates the descriptor of the input port of a placeholder number.
        /// </summary>
        /// <param name="index">The number of the placeholder in the format string.</param>
        /// <returns>The port descriptor.</returns>
        public static DynamicPortDescriptor CreateInputPortDescriptor(int index)
        {
            return new DynamicPortDescriptor(GetInputPortIdentifier(index), "{" + index + "}", PortDirection.In, AllowedPortModes.Both, null, 1, 1, SupportedInputDataTypes);
        }
    }
}
