/*
 * Defines the fixed shape of the state-condition block and builds its case inputs. The static
 * constructor creates the boolean Condition input and the object Result output and registers both
 * in the block type named SwitchCondition. CreateInputDescriptor makes each case input
 * interchangeable: it can be a port or a boolean-typed property descriptor, and both forms share
 * one identifier and display name from CreateInputIdentifier and CreateInputName.
 */
using System.Collections.Generic;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class SwitchConditionBlock
    {
        public static readonly IBlockType Type;
        public static readonly ObjectPortDescriptor Output;
        public static readonly BoolPortDescriptor Condition;

        static SwitchConditionBlock()
        {
            Output = new ObjectPortDescriptor("Result", "Result", PortDirection.Out, AllowedPortModes.Both, null, 1, 1);
            Condition = new BoolPortDescriptor("Condition", "Condition", PortDirection.In, AllowedPortModes.Both, null, 1, 1);
            Type = new BlockType(
                "SwitchCondition", // Name
                "State Condition",
                true,
                new IPortDescriptor[]
                {
                    Output, Condition
                },
                null,
                null);
        }

        /// <summary>
        /// The allowed data types are a new list copied from the primitive types plus DateTime, so
        /// adding DateTime leaves the shared list untouched. For name "True", the identifier is
        /// "InputTrue" and the display name is "Case True". Port is passed as the interchangeable
        /// input type.
        /// </summary>
        public static InterchangeableInputDescriptor CreateInputDescriptor(string name, AllowedPortModes inputPortMode)
        {
            string identifier = CreateInputIdentifier(name);
            string displayName = CreateInputName(name);

            List<IBlockDataType> dataTypes = new List<IBlockDataType>(AllPrimitiveDataTypes.List)
            {
                DateTimeDataType.Instance
            };

            InterchangeableInputDescriptor interchangeableInputDescriptor = new InterchangeableInputDescriptor(
                new ObjectPortDescriptor(
                    identifier,
                    displayName,
                    PortDirection.In,
                    inputPortMode,
                    null, // DataProxy
                    1,
                    1),
                new BoolBlockPropertyDescriptor(
                    identifier,
                    displayName,
                    false,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "Holds the value which is routed to the output when " + displayName + " occurs",
                    null, // dataProxy
                    dataTypes.ToArray()),
                InterchangeableInputType.Port);
            return interchangeableInputDescriptor;
        }

        /// <summary>
        /// Display name shared by a case input's port form and its property form.
        /// </summary>
        public static string CreateInputName(string name)
        {
            return "Case " + name;
        }

        /// <summary>
        /// Identifier shared by both content forms, so each case name must differ to keep
        /// identifiers distinct.
        /// </summary>
        public static string CreateInputIdentifier(string name)
        {
            return "Input" + name;
        }
    }
}
