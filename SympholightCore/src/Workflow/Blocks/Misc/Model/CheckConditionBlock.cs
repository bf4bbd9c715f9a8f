using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Determines the properties of blocks of type CheckCondition.
    /// </summary>
    internal static class CheckConditionBlock
    {
        /// <summary>
        /// Init <see cref="CheckConditionBlock"/> using this value as a title for run port.
        /// </summary>
        public const string RunPortDisplayName = "Perform Check";

        /// <summary>
        /// Type descriptor for <see cref="CheckConditionBlock"/> instances.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Bool port that indicates if the condition is met.
        /// </summary>
        public static readonly BoolPortDescriptor PortConditionMet;

        /// <summary>
        /// An input port for value A.
        /// </summary>
        public static readonly DynamicPortDescriptor ComparandA;

        /// <summary>
        /// An interchangeable input for value B.
        /// </summary>
        public static readonly InterchangeableInputDescriptor ComparandB;

        /// <summary>
        /// Used for selecting what kind of operator we want to use for comparing values A and B.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<CompareOperator> PropertyCompareOperator;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static CheckConditionBlock()
        {
            // The result is a single active output that reports whether A and B satisfy the chosen
            // operator.
            PortConditionMet = new BoolPortDescriptor("ConditionMet", "Is equal",
                PortDirection.Out, AllowedPortModes.Active, null, 1, 1);
            // Port A accepts any primitive data type. Its actual type follows B through the
            // design-time block, so the two comparands always share a type.
            ComparandA = new DynamicPortDescriptor("A", "A",
                PortDirection.In,
                AllowedPortModes.Both,
                null, 1, 1,
                AllPrimitiveDataTypes.List);
            // B can be either a port or a property editor. It starts as a port. Both variants use
            // the identifier "DynamicB", so switching between them keeps the same logical input.
            ComparandB = new InterchangeableInputDescriptor(
                new DynamicPortDescriptor("DynamicB", "B",
                    PortDirection.In, 
                    AllowedPortModes.Both,
                    null, 1, 1,
                    AllPrimitiveDataTypes.List),
                new DoubleBlockPropertyDescriptor("DynamicB", "B", 0.0,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "B", null, AllPrimitiveDataTypes.List),
                InterchangeableInputType.Port);
            // Equals is the default, so the operator shown in a new block's title is Equals.
            PropertyCompareOperator = new EnumBlockPropertyDescriptor<CompareOperator>(
                "Compare Operator", "Compare Operator",
                defaultValue: CompareOperator.Equals,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "The Operator the block needs to compare the 2 values.",
                category: null);

            // Only the descriptors listed here become part of the block type. B is registered on
            // its own, as an interchangeable input.
            var portDescriptors = new IPortDescriptor[] { PortConditionMet, ComparandA };
            var propertyDescriptors = new BlockPropertyDescriptor[] { PropertyCompareOperator };
            var inputDescriptors = new[] { ComparandB };

            // The attribute must be attached before the type is built below, so that
            // EventTriggeredBlockType sees the output port with it already in place.
            PortConditionMet.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // The run port comes from EventTriggeredBlockType. Its caption is RunPortDisplayName,
            // which the design-time block passes to its base.
            Type = new EventTriggeredBlockType(
                 "CheckCondition",
                 "Compare Condition",
                 true,
                 portDescriptors,
                 propertyDescriptors,
                 inputDescriptors);
        }
    }
}
