using System;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Static type definition of the switch-case block: a text input, one result port per case
    /// expression and output type, and default outputs for values that match no case.
    /// </summary>
    internal static class SwitchCaseBlock
    {
        /// <summary>
        /// Result port identifiers are this prefix, the output type, this delimiter and the case
        /// expression, e.g. "CaseBoolOut:Room 1".
        /// </summary>
        private const string ResultPortPrefix = "Case";
        private const char ResultPortDelimiter = ':';

        public static readonly IBlockType Type;

        public static readonly StringPortDescriptor InputPort;
        public static readonly BoolPortDescriptor DefaultBooleanPort;
        public static readonly EventOutPortDescriptor DefaultEventPort;

        /// <summary>
        /// The character that separates the entries of <see cref="IgnoredCases"/>.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor Seperator;

        /// <summary>
        /// Values that match no case but shall not drive the default outputs.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor IgnoredCases;

        /// <summary>
        /// Which default outputs the block shows.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<SwitchCaseOutputTypes> DefaultPortModeProperty;

        static SwitchCaseBlock()
        {
            InputPort = new StringPortDescriptor("Input", "Input", PortDirection.In, AllowedPortModes.Both, null, 1, 1);
            DefaultBooleanPort = new BoolPortDescriptor("DefaultBool", "Default", PortDirection.Out, AllowedPortModes.Both);
            DefaultEventPort = new EventOutPortDescriptor("DefaultEvent", "Default");

            Seperator = new StringBlockPropertyDescriptor("Seperator", "Seperator", " ", WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The character that separates the ignored cases.", null);
            IgnoredCases = new StringBlockPropertyDescriptor("IgnoredCases", "Ignored Cases", string.Empty, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Values that match no case and shall not trigger the default outputs.", null);
            DefaultPortModeProperty = new EnumBlockPropertyDescriptor<SwitchCaseOutputTypes>("DefaultPortMode", "Default Output", SwitchCaseOutputTypes.Both, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The outputs that signal a value which matches no case.", null);

            var ports = new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled, InputPort, DefaultBooleanPort, DefaultEventPort };
            var properties = new BlockPropertyDescriptor[] { Seperator, IgnoredCases, DefaultPortModeProperty };

            Type = new BlockType("SwitchCase", "Value to Event/State", true, ports, properties);
        }

        /// <summary>
        /// Gets the identifier of the result port of a case expression and output type.
        /// </summary>
        public static string GetResultPortIdentifier(string expression, SwitchCaseOutputTypes type)
        {
            return ResultPortPrefix + type + ResultPortDelimiter + expression;
        }

        /// <summary>
        /// Gets the case expression of a result port identifier.
        /// </summary>
        /// <returns><c>false</c> if the identifier is no result port identifier.</returns>
        public static bool GetExpressionFromIdentifier(string identifier, out string expression)
        {
            expression = null;
            SwitchCaseOutputTypes type;
            if (!TryParseIdentifier(identifier, out type, out expression))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the case expression of a result port identifier, or <c>null</c>.
        /// </summary>
        public static string GetExpressionFromIdentifier(string identifier)
        {
            string expression;
            GetExpressionFromIdentifier(identifier, out expression);
            return expression;
        }

        /// <summary>
        /// Gets the output type of a result port identifier, <see cref="SwitchCaseOutputTypes.None"/>
        /// if it is no result port identifier.
        /// </summary>
        public static SwitchCaseOutputTypes GetPortTypeFromIdentifier(string identifier)
        {
            SwitchCaseOutputTypes type;
            string expression;
            return TryParseIdentifier(identifier, out type, out expression) ? type : SwitchCaseOutputTypes.None;
        }

        /// <summary>
        /// Creates the descriptor of a result port: a bool port for <see cref="SwitchCaseOutputTypes.BoolOut"/>,
        /// an event port otherwise.
        /// </summary>
        public static IPortDescriptor GetResultPortDescriptor(string expression, SwitchCaseOutputTypes type, string displayName)
        {
            string identifier = GetResultPortIdentifier(expression, type);
            if (type == SwitchCaseOutputTypes.BoolOut)
            {
                return new BoolPortDescriptor(identifier, displayName, PortDirection.Out, AllowedPortModes.Both);
            }
            return new EventOutPortDescriptor(identifier, displayName);
        }

        /// <summary>
        /// Creates the descriptor of a result port from its identifier.
        /// </summary>
        public static IPortDescriptor GetResultPortDescriptorFromIdentifier(string identifier, string displayName)
        {
            SwitchCaseOutputTypes type;
            string expression;
            if (!TryParseIdentifier(identifier, out type, out expression))
            {
                throw new ArgumentException("Not a result port identifier: " + identifier, nameof(identifier));
            }
            return GetResultPortDescriptor(expression, type, displayName);
        }

        private static bool TryParseIdentifier(string identifier, out SwitchCaseOutputTypes type, out string expression)
        {
            type = SwitchCaseOutputTypes.None;
            expression = null;
            if (identifier == null || !identifier.StartsWith(ResultPortPrefix, StringComparison.Ordinal))
            {
                return false;
            }
            int delimiterIndex = identifier.IndexOf(ResultPortDelimiter);
            if (delimiterIndex < 0 ||
                !Enum.TryParse(identifier.Substring(ResultPortPrefix.Length, delimiterIndex - ResultPortPrefix.Length), out type))
            {
                type = SwitchCaseOutputTypes.None;
                return false;
            }
            expression = identifier.Substring(delimiterIndex + 1);
            return true;
        }
    }
}
