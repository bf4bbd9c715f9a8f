/*
 * Declares the descriptors of the threshold block: an Int64 sensor input, two event outputs, four
 * configurable properties and a target level that a port or a property can supply. The static
 * constructor builds each descriptor, attaches value ranges and only then assembles the block
 * type. That type also takes the enable ports from DeactivatableBlock.
 */
using System;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    internal static class DaylightThresholdValueBlock
    {
        public static readonly IBlockType Type;
        public static readonly Int64PortDescriptor InputPort;
        /// <summary>
        /// Identifier "LightOn" is shown to users as "Underflow"; the delay descriptions tie this
        /// event to the underflow case.
        /// </summary>
        public static readonly EventOutPortDescriptor OutputLightOn;
        /// <summary>
        /// Identifier "LightOff" is shown to users as "Overflow".
        /// </summary>
        public static readonly EventOutPortDescriptor OutputLightOff;
        public static readonly EnumBlockPropertyDescriptor<DayLightInitialStates> InitialState;
        public static readonly Int64BlockPropertyDescriptor Tolerance;
        public static readonly Int64BlockPropertyDescriptor OnDelay;
        public static readonly Int64BlockPropertyDescriptor OffDelay;
        public static readonly InterchangeableInputDescriptor TargetLightLevel;

        static DaylightThresholdValueBlock()
        {
            InputPort = new Int64PortDescriptor(
                "SensorValue",
                "Input Value",
                PortDirection.In,
                AllowedPortModes.Passive,
                null,
                1,
                1);

            OutputLightOn = new EventOutPortDescriptor(
                "LightOn",
                "Underflow",
                null);

            OutputLightOff = new EventOutPortDescriptor(
                "LightOff",
                "Overflow",
                null);

            // Defaults to DayLightInitialStates.DoNothing; an empty data type array is passed
            // here, as for the other properties.
            InitialState = new EnumBlockPropertyDescriptor<DayLightInitialStates>(
                "InitialState",
                "Initial State",
                DayLightInitialStates.DoNothing,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Defines the behaviour after the project is loaded, and sets the initial state of the block",
                null,
                new IBlockDataType[0]);

            // All three numeric properties in this group default to 0; per their descriptions,
            // both delays are counted in seconds.
            Tolerance = new Int64BlockPropertyDescriptor(
                "Tolerance",
                "Tolerance",
                0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "All values within the tolerance around the target light level are ignored for changing the state",
                null,
                new IBlockDataType[0]);

            OnDelay = new Int64BlockPropertyDescriptor(
                "OnDelay",
                "Underflow Delay",
                0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Represents the delay between the input value received and the Underflow event is fired (in seconds)",
                null,
                new IBlockDataType[0]);

            OffDelay = new Int64BlockPropertyDescriptor(
                "OffDelay",
                "Overflow Delay",
                0,
                WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Represents the delay between the input value received and the Overflow event is fired (in seconds)",
                null,
                new IBlockDataType[0]);


            // Pairs a port and a property under the same identifier, with the property defaulting
            // to 50; unlike the passive sensor input, this port allows both modes, and
            // InterchangeableInputType.Property is passed as the input type.
            TargetLightLevel = new InterchangeableInputDescriptor(
                new Int64PortDescriptor(
                    "TargetLightLevel",
                    "Target Level",
                    PortDirection.In,
                    AllowedPortModes.Both,
                    null,
                    1,
                    1),
                new Int64BlockPropertyDescriptor(
                    "TargetLightLevel",
                    "Target Value",
                    50,
                    WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                    "Defines the desired value",
                    null,
                    new IBlockDataType[0]),
                    InterchangeableInputType.Property);


            // Each numeric property is limited to 0 through Int64.MaxValue, so negative
            // tolerances, delays or target values fall outside the range; for the target level the
            // range sits on the property side only, not on its port.
            Tolerance.AddAttributes(new BlockPropertyValueRangeAttribute(0L, long.MaxValue));
            OnDelay.AddAttributes(new BlockPropertyValueRangeAttribute(0L, long.MaxValue));
            OffDelay.AddAttributes(new BlockPropertyValueRangeAttribute(0L, long.MaxValue));
            TargetLightLevel.PropertyDescriptor.AddAttributes(new BlockPropertyValueRangeAttribute(0L, long.MaxValue));

            // Built last because it needs each descriptor above; the enable ports from
            // DeactivatableBlock come first in the port list, and the target level is passed
            // separately as an interchangeable input, not as a property.
            Type = new BlockType(
                "DaylightThresholdValue",
                "Threshold",
                false,
                new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled, InputPort, OutputLightOn, OutputLightOff },
                new BlockPropertyDescriptor[] { InitialState, Tolerance, OnDelay, OffDelay },
                new InterchangeableInputDescriptor[] { TargetLightLevel }
            );
        }
    }
}
