using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Static type definition of the moving average block: every trigger adds the input value and
    /// writes the average over either the last inputs or a covered time span.
    /// </summary>
    internal static class MovingAverageBlock
    {
        private const string CategoryCalculationSettings = "Calculation Settings";

        public static readonly IBlockType Type;

        public static readonly DoublePortDescriptor PortInputValue;
        public static readonly DoublePortDescriptor PortMovingAverage;

        public static readonly EnumBlockPropertyDescriptor<AverageCalculationMode> PropertyCalculationMode;
        public static readonly Int64BlockPropertyDescriptor PropertyIncludedInputValues;
        public static readonly DoubleBlockPropertyDescriptor PropertyCoveredTimespan;
        public static readonly BoolBlockPropertyDescriptor PropertyStartProcessingImmediately;
        public static readonly DoubleBlockPropertyDescriptor PropertyDefaultValue;

        static MovingAverageBlock()
        {
            PortInputValue = new DoublePortDescriptor("InputValue", "Input Value", PortDirection.In, AllowedPortModes.Passive, null, 1, 1);
            PortMovingAverage = new DoublePortDescriptor("MovingAverage", "Moving Average", PortDirection.Out, AllowedPortModes.Both);

            PropertyCalculationMode = new EnumBlockPropertyDescriptor<AverageCalculationMode>(
                "CalculationMode", "Calculation Mode", AverageCalculationMode.InputCount, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Average over a number of inputs or over a time span.", CategoryCalculationSettings);
            PropertyIncludedInputValues = new Int64BlockPropertyDescriptor(
                "IncludedInputValues", "Included Input Values", 10L, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The number of last input values the average is taken over (mode 'Input Count').", CategoryCalculationSettings);
            PropertyCoveredTimespan = new DoubleBlockPropertyDescriptor(
                "CoveredTimespan", "Covered Timespan (s)", 60d, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The time span in seconds the average is taken over (mode 'Time').", CategoryCalculationSettings);
            PropertyStartProcessingImmediately = new BoolBlockPropertyDescriptor(
                "StartProcessingImmediately", "Start Processing Immediately", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "If set to 'false' the average starts filled with the default value.", CategoryCalculationSettings);
            PropertyDefaultValue = new DoubleBlockPropertyDescriptor(
                "DefaultValue", "Default Value", 0d, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "The value the average starts with when processing does not start immediately.", CategoryCalculationSettings);

            var ports = new IPortDescriptor[] { PortInputValue, PortMovingAverage };
            var properties = new BlockPropertyDescriptor[]
            {
                PropertyCalculationMode,
                PropertyIncludedInputValues,
                PropertyCoveredTimespan,
                PropertyStartProcessingImmediately,
                PropertyDefaultValue
            };

            Type = new EventTriggeredBlockType("MovingAverage", "Moving Average", true, ports, properties);
        }
    }
}
