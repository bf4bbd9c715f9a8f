/*
 * Defines the static block type "LogText", shown as "Write Logbook". It has the Enable and
 * IsEnabled ports from DeactivatableBlock, a passive Message string input and a Notify property.
 * Context and Level are interchangeable inputs, each able to be fed by an active port or set as a
 * property.
 */
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Represents the <see cref="IBlockType" /> for the log text block.
    /// </summary>
    internal static class LogTextBlock
    {
        /// <summary>
        /// Block type.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Block can change context.
        /// </summary>
        public static readonly InterchangeableInputDescriptor Context;

        /// <summary>
        /// Block can change log level.
        /// </summary>
        public static readonly InterchangeableInputDescriptor Level;

        /// <summary>
        /// String port descriptor to actual log.
        /// </summary>
        public static readonly StringPortDescriptor Message;

        /// <summary>
        /// Property to notify the user via toast.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor Notify;

        /// <summary>
        /// The descriptors are built before Type because the BlockType constructor receives them.
        /// Built in the other order, it would receive null fields.
        /// </summary>
        static LogTextBlock()
        {
            // Context is either an active string port taking exactly one connection or a string
            // property defaulting to "Workflow". InterchangeableInputType.Property selects the
            // property as the initial form.
            Context = new InterchangeableInputDescriptor(
                new StringPortDescriptor(
                    "Context",
                    "Context",
                    PortDirection.In,
                    AllowedPortModes.Active,
                    minCount: 1,
                    maxCount: 1
                ),
                new StringBlockPropertyDescriptor(
                    "Context",
                    "Context",
                    "Workflow",
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The log context in which the message will be logged. E.g. Workflow"
                ),
                InterchangeableInputType.Property
            );

            // Level's port carries a string, while its property form is the LogLevel enum
            // defaulting to LogLevel.Message. The property form is the initial one.
            Level = new InterchangeableInputDescriptor(
                new StringPortDescriptor(
                    "Level",
                    "Level",
                    PortDirection.In,
                    AllowedPortModes.Active,
                    minCount: 1,
                    maxCount: 1
                ),
                new EnumBlockPropertyDescriptor<LogLevel>(
                    "Level",
                    "Level",
                    defaultValue: LogLevel.Message,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "The log level to use."
                ),
                InterchangeableInputType.Property
            );

            // Message is a passive input that requires exactly one connection.
            Message = new StringPortDescriptor(
                "Message",
                "Message",
                PortDirection.In,
                AllowedPortModes.Passive,
                minCount: 1,
                maxCount: 1
            );

            // Notify defaults to false. Its description tells users that the toast needs the Error
            // level.
            Notify = new BoolBlockPropertyDescriptor(
                "Notify",
                "Notify",
                defaultValue: false,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "If checked the Message will be displayed in a toast box. \nUse Error Level for this feature.",
                "Log Text Block"
            );

            // Context and Level are passed in the third array, the interchangeable inputs, not in
            // the port or property arrays.
            Type = new BlockType(
                "LogText",
                "Write Logbook",
                false,
                new IPortDescriptor[]
                {DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled, Message},
                new BlockPropertyDescriptor[] { Notify },
                new[] { Context, Level }
            );
        }
    }
}
