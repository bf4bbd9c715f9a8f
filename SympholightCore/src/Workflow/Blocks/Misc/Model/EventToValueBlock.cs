/*
 * Describes the Event To Value block type and the naming scheme for its numbered parts. The static
 * constructor builds the input-count and output-type descriptors and the Type, which holds the
 * shared enable ports. The Create helpers give identifiers to the per-index value properties and
 * input ports, and IsValuePropertiesPrefix, IsInputPortPrefix and GetIdFromIdentifier read those
 * names back, so both sides must keep one format.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class EventToValueBlock
    {
        #region Fields

        /// <summary>
        /// Separates the prefix from the index. GetIdFromIdentifier splits at the last occurrence,
        /// so the index text must not contain this character.
        /// </summary>
        private const char IdSplitter = '_';
        public const string PropertiesCategory = "Settings";
        public const string ValuePropertiesCategory = "Output Values";
        internal const string OutputPortIdentifier = "Output";

        private static readonly string _valuePropertyIdentifierPrefix;
        private static readonly string _inputPortIdentifierPrefix;

        public static readonly IBlockType Type;

        public static readonly Int64BlockPropertyDescriptor InputCountProperty;
        public static readonly StringBlockPropertyDescriptor OutputDataTypesProperty;

        #endregion Fields


        #region Construction / Destruction

        static EventToValueBlock()
        {
            _valuePropertyIdentifierPrefix = "Value_";
            _inputPortIdentifierPrefix = "Input_";

            // Defaults to 3 inputs. The 1 to 32 range is attached at the end of the static
            // constructor.
            InputCountProperty = new Int64BlockPropertyDescriptor(
                "InputCount",
                "Number of Inputs",
                3L,
                WorkflowPropertyAccess.DesignTimeOnly,
                "The number of event inputs to create.",
                PropertiesCategory,
                Array.Empty<IBlockDataType>());

            // Stores a data type name and defaults to BoolDataType's name.
            OutputDataTypesProperty = new StringBlockPropertyDescriptor(
                "OutputType",
                "Data Type",
                BoolDataType.Instance.Name,
                WorkflowPropertyAccess.DesignTimeOnly,
                "The output data type.",
                PropertiesCategory,
                Array.Empty<IBlockDataType>());

            var ports = new IPortDescriptor[]
            {
                DeactivatableBlock.Enable,
                DeactivatableBlock.IsEnabled
            };

            var properties = new BlockPropertyDescriptor[]
            {
                OutputDataTypesProperty
            };


            Type = new BlockType(
                "EventToValue",
                "Event To Value",
                false,
                ports,
                properties,
                null);

            InputCountProperty.AddAttributes(new BlockPropertyValueRangeAttribute(1L, 32L));
        }

        #endregion Construction / Destruction


        /// <summary>
        /// Builds a new descriptor on each call and returns its design-time instance bound to
        /// owner. The index is zero-based but the name is one-based: index 0 with no suffix gives
        /// "Value__0" and "Value 1". A given suffix replaces the number.
        /// </summary>
        internal static IDesignTimeBlockProperty CreateStringValueProperty(int index, IDesignTimeBlock owner, string initialValue, string nameSuffix = null)
        {
            if (nameSuffix == null)
                nameSuffix = " " + (index + 1);

            return new StringBlockPropertyDescriptor(
                    CreateValuePropertyIdentifier(index),
                    "Value" + nameSuffix,
                    initialValue,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "Specifies the value used as output if the corresponding input event is fired.",
                    ValuePropertiesCategory,
                    Array.Empty<IBlockDataType>()).CreateDesignTimeInstance(owner);
        }
        /// <summary>
        /// Uses the same identifier and name rules as CreateStringValueProperty, but the descriptor
        /// holds a double.
        /// </summary>
        internal static IDesignTimeBlockProperty CreateNumberValueProperty(int index, IDesignTimeBlock owner, double initialValue, string nameSuffix = null)
        {
            if (nameSuffix == null)
                nameSuffix = " " + (index + 1);

            return new DoubleBlockPropertyDescriptor(
                    CreateValuePropertyIdentifier(index),
                    "Value" + nameSuffix,
                    initialValue,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "Specifies the value used as output if the corresponding input event is fired.",
                    ValuePropertiesCategory,
                    Array.Empty<IBlockDataType>()).CreateDesignTimeInstance(owner);
        }

        /// <summary>
        /// This is an ordinal, case-sensitive prefix test. A null or empty identifier returns false
        /// instead of throwing.
        /// </summary>
        internal static bool IsValuePropertiesPrefix(string identifier)
        {
            return !string.IsNullOrEmpty(identifier) && identifier.StartsWith(_valuePropertyIdentifierPrefix, StringComparison.Ordinal);
        }

        internal static bool IsInputPortPrefix(string identifier)
        {
            return !string.IsNullOrEmpty(identifier) && identifier.StartsWith(_inputPortIdentifierPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Walks backward from the end, putting each character in front of the text gathered so
        /// far, until it reaches the last '_' or the start, then parses the result. "Input__12"
        /// gives 12. "Output" has no separator, so the whole word is tried, fails to parse, and -1
        /// is returned, as for null or empty input.
        /// </summary>
        internal static int GetIdFromIdentifier(string identifier)
        {
            if (!string.IsNullOrEmpty(identifier))
            {
                int val;
                var idString = string.Empty;
                for (var i = identifier.Length - 1; i >= 0; i--)
                {
                    if (identifier[i] == IdSplitter)
                        break;

                    idString = identifier[i] + idString;
                }
                if (int.TryParse(idString, out val))
                    return val;
            }

            return -1;
        }

        /// <summary>
        /// The prefix's own underscore plus the separator make a double underscore: id 5 yields
        /// "Value__5", which GetIdFromIdentifier turns back into 5.
        /// </summary>
        internal static string CreateValuePropertyIdentifier(int id)
        {
            return _valuePropertyIdentifierPrefix + IdSplitter + id;
        }

        internal static string CreateInputPortIdentifier(int id)
        {
            return _inputPortIdentifierPrefix + IdSplitter + id;
        }
    }
}
