/*
 * Declares the static descriptors of a PID-style control block: a double sensor input, a double
 * output, a target value that can be a port or a property, and properties for output limits,
 * expert mode, responsiveness, step size and Kp/Ki/Kd gains, grouped into two categories. The
 * static constructor creates every descriptor and attaches value ranges and unqueued-input
 * attributes. It then builds the block type from the enable ports, the input and output, the
 * limit, expert, gain and step properties, and the target input.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class PidControllerBlock
    {
        /// <summary>
        /// Category names that group the properties in the property view; the limits and expert
        /// mode share one, the calculation values use the other.
        /// </summary>
        private const string CategoryBlockConfig = "Block Configuration";
        private const string CategoryCalculationSettings = "Calculation Settings";

        public static readonly IBlockType Type;

        /// <summary>
        /// Passive input named "SensorValue", shown as "Input Value".
        /// </summary>
        public static readonly DoublePortDescriptor InputPort;
        public static readonly DoublePortDescriptor OutputPort;
        /// <summary>
        /// Off by default.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor ExpertMode;

        /// <summary>
        /// Output limits default to 0 and 100.
        /// </summary>
        public static readonly DoubleBlockPropertyDescriptor MinOutputLevel;
        public static readonly DoubleBlockPropertyDescriptor MaxOutputLevel;
        /// <summary>
        /// Responsiveness and step both default to 1, the low end of the 1 to 100 range attached
        /// below.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor Gain;
        public static readonly Int64BlockPropertyDescriptor Attack;
        /// <summary>
        /// Gain defaults are Kp 1.0, Ki 0.0 and Kd 0.0.
        /// </summary>
        public static readonly DoubleBlockPropertyDescriptor GainProportional;
        public static readonly DoubleBlockPropertyDescriptor GainIntegral;
        public static readonly DoubleBlockPropertyDescriptor GainDerivative;

        public static readonly InterchangeableInputDescriptor TargetLightLevel;

        static PidControllerBlock()
        {
            // Input port
            InputPort = new DoublePortDescriptor
            (
                "SensorValue",
                "Input Value",
                PortDirection.In,
                AllowedPortModes.Passive
            );

            // Output port
            OutputPort = new DoublePortDescriptor
            (
                "LightLevel",
                "Output Value",
                PortDirection.Out,
                AllowedPortModes.Both
            );

            // Expert mode
            ExpertMode = new BoolBlockPropertyDescriptor
            (
                "ExpertMode",
                "Enable Expert Mode",
                false,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Toggles between simple and expert mode.",
                CategoryBlockConfig
            );

            // Min output level
            MinOutputLevel = new DoubleBlockPropertyDescriptor
            (
                "MinTargetValue",
                "Min. Output Value",
                0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Limit the output value to the given minimum value.",
                CategoryBlockConfig
            );

            // Max output level
            MaxOutputLevel = new DoubleBlockPropertyDescriptor
            (
                "MaxTargetValue",
                "Max. Output Value",
                100.0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Limit the output value to the given maximum value.",
                CategoryBlockConfig
            );

            // Gain
            Gain = new Int64BlockPropertyDescriptor
            (
                "Gain",
                "Responsiveness",
                1,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Describes how fast the control loop reacts. 1: slowest, 100: fastest",
                CategoryCalculationSettings
            );

            // Attack
            Attack = new Int64BlockPropertyDescriptor
            (
                "Attack",
                "Step",
                1,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Describes the size of the correction step. 1: low impact, 100: high risk of oversteering",
                CategoryCalculationSettings
            );

            // GainProportional
            GainProportional = new DoubleBlockPropertyDescriptor
            (
                "GainProportional",
                "Kp",
                1.0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The proportional gain used during calculation.",
                CategoryCalculationSettings
            );

            // GainIntegral
            GainIntegral = new DoubleBlockPropertyDescriptor
            (
                "GainIntegral",
                "Ki",
                0.0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The integral gain used during calculation.",
                CategoryCalculationSettings
            );

            // GainDerivative
            GainDerivative = new DoubleBlockPropertyDescriptor
            (
                "GainDerivative",
                "Kd",
                0.0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The derivative gain used during calculation.",
                CategoryCalculationSettings
            );


            // The target is an interchangeable input with a double port and a double property that
            // share an id; it defaults to 50 and starts as a property, not a port.
            TargetLightLevel = new InterchangeableInputDescriptor
                (
                    new DoublePortDescriptor("TargetLightLevel", "Target Value", PortDirection.In,
                        AllowedPortModes.Both),
                    new DoubleBlockPropertyDescriptor("TargetLightLevel", "Target Value", 50,
                        WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                        "Defines the desired target value."),
                    InterchangeableInputType.Property
                );

            // The input and the output both get PortInputValuesUnqueuedAttribute.
            InputPort.AddAttributes(new PortInputValuesUnqueuedAttribute());

            OutputPort.AddAttributes(new PortInputValuesUnqueuedAttribute());

            // The enable and is-enabled ports from DeactivatableBlock come before the input and
            // output.
            IPortDescriptor[] outputDescriptors =
                 {DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled, InputPort, OutputPort};

            BlockPropertyDescriptor[] propertyDescriptors =
                 {MinOutputLevel, MaxOutputLevel, ExpertMode, Gain, Attack};

            InterchangeableInputDescriptor[] interchangeableInputDescriptors =
                 {TargetLightLevel};

            // Responsiveness and step are limited to 1 through 100, matching the scale in their
            // descriptions.
            Gain.AddAttributes(new BlockPropertyValueRangeAttribute(1L, 100L));
            Attack.AddAttributes(new BlockPropertyValueRangeAttribute(1L, 100L));
            // Both limits must be at least 0; the upper bound is double.MaxValue, so the only
            // effective limit is that they cannot be negative.
            MinOutputLevel.AddAttributes(new BlockPropertyValueRangeAttribute(0.0, double.MaxValue));
            MaxOutputLevel.AddAttributes(new BlockPropertyValueRangeAttribute(0.0, double.MaxValue));

            // The target input goes in through interchangableInputs rather than the port list.
            Type = new BlockType(
                identifier: "PIDController",
                displayName: "Measure Compare Adjust (PID)",
                fetchAndPropagatePortValuesOnConnect: false,
                ports: outputDescriptors,
                properties: propertyDescriptors,
                interchangableInputs: interchangeableInputDescriptors);
        }
    }
}
