/*
 * Defines a workflow block that outputs a color temperature and an intensity, and describes every
 * port and property it has. The static constructor runs once. It creates each descriptor, attaches
 * attributes such as a value range or hidden-in-property-grid, and only then bundles the
 * descriptors into the single BlockType held in Type. That bundle also includes the enable ports
 * of DeactivatableBlock and the location, time-zone and twilight properties of AstronomicBlock.
 * Each output follows one pattern: a minimum, a maximum, a line color and an array of time-value
 * pairs. The helper methods repeat that pattern for numbered extra outputs, building identifiers
 * from a prefix plus an index that ParseIndexFromDynamicIdentifier can read back.
 */
using System;
using System.Collections.Generic;
using Torverex.Scripting.Compatibility;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Holds no instance state. Every member is a static readonly descriptor set once in the static
    /// constructor, or a helper whose result depends only on its arguments.
    /// </summary>
    public static class HumanCentricLightingBlock
    {
        #region Type

        /// <summary>
        /// Assigned last in the static constructor, after every descriptor below exists, so the
        /// port and property lists it is built from contain no null entries.
        /// </summary>
        public static readonly IBlockType Type;

        #endregion

        #region Constants

        /// <summary>
        /// Prefix for dynamic output port identifiers. ParseIndexFromDynamicIdentifier reads the
        /// index after the last underscore, so the prefix must keep its trailing underscore as the
        /// separator.
        /// </summary>
        public const string DynamicOutPortBaseIdentifier = "DynamicOutPort_";

        #endregion

        #region Properties
        #region Execution

        /// <summary>
        /// Interval in seconds between output calculations. It is bounded to 0.1–86400 by the range
        /// attribute added in the static constructor.
        /// </summary>
        public static readonly DoubleBlockPropertyDescriptor PropertySchedulingInterval;

        #endregion

        #region Preview

        /// <summary>
        /// Preview properties. The three with full access (position, enable and player active) are
        /// also marked not serializable and as updated from runtime back to design time; the others
        /// are runtime-readable settings.
        /// </summary>
        public static readonly DoubleBlockPropertyDescriptor PropertyPositionLivePreview;
        public static readonly BoolBlockPropertyDescriptor PropertyEnableLivePreview;
        public static readonly BoolBlockPropertyDescriptor PropertyLivePreviewPlayerActive;
        public static readonly DoubleBlockPropertyDescriptor PropertyLivePreviewPlayerRoundtripTime;
        public static readonly DoubleBlockPropertyDescriptor PropertyLivePreviewExecutionIntervalTime;
        public static readonly BoolBlockPropertyDescriptor PropertyIsDaytimeLoop;
        /// <summary>
        /// Both preview times default to the local date on which the static constructor ran, at
        /// 20:00 for the end and 8:00 for the start.
        /// </summary>
        public static readonly DateTimeBlockPropertyDescriptor PropertyPreviewEndTime;
        public static readonly DateTimeBlockPropertyDescriptor PropertyPreviewStartTime;

        #endregion

        #region Sun Settings

        /// <summary>
        /// One show flag per sun event, each paired with the offset of the same event below. All
        /// are design-time only and hidden from the property grid.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor PropertyShowTwilightAmValueInDiagram;
        public static readonly BoolBlockPropertyDescriptor PropertyShowSunriseValueInDiagram;
        public static readonly BoolBlockPropertyDescriptor PropertyShowSunsetValueInDiagram;
        public static readonly BoolBlockPropertyDescriptor PropertyShowTwilightPmValueInDiagram;
        public static readonly Int64BlockPropertyDescriptor PropertyTwilightAmOffset;
        public static readonly Int64BlockPropertyDescriptor PropertySunriseOffset;
        public static readonly Int64BlockPropertyDescriptor PropertySunsetOffset;
        public static readonly Int64BlockPropertyDescriptor PropertyTwilightPmOffset;

        #endregion

        #region Color Temperatures

        /// <summary>
        /// Bounds for the color temperature output, stored as Int64 to match the Int64
        /// ColorTemperature port.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyMinColorTemperature;
        public static readonly Int64BlockPropertyDescriptor PropertyMaxColorTemperature;
        public static readonly ProPhotoColorBlockPropertyDescriptor PropertyColorTemperatureLineColor;
        /// <summary>
        /// Curve of time-value pairs for the color temperature. It starts as an empty array, so a
        /// newly created block has no curve points.
        /// </summary>
        public static readonly TimeValuePairArrayBlockPropertyDescriptor PropertyColorTemperatureValues;

        #endregion

        #region Intensity

        /// <summary>
        /// Bounds and curve for the intensity output, stored as doubles to match the Double
        /// Intensity port.
        /// </summary>
        public static readonly DoubleBlockPropertyDescriptor PropertyMinIntensity;
        public static readonly DoubleBlockPropertyDescriptor PropertyMaxIntensity;
        public static readonly TimeValuePairArrayBlockPropertyDescriptor PropertyIntensityValues;
        public static readonly ProPhotoColorBlockPropertyDescriptor PropertyIntensityLineColor;

        #endregion
        #endregion

        #region Ports
        #region Event In Ports

        /// <summary>
        /// Event inputs that start and stop the preview from within a workflow.
        /// </summary>
        public static readonly EventInPortDescriptor PreviewModeOn;
        public static readonly EventInPortDescriptor PreviewModeOff;

        #endregion

        #region Color Temperature

        /// <summary>
        /// Fixed outputs. Extra numbered outputs are not declared here; they come from
        /// CreateDynamicOutputPortDescriptor.
        /// </summary>
        public static readonly Int64PortDescriptor ColorTemperature;

        #endregion

        #region Intensity

        public static readonly DoublePortDescriptor Intensity;

        #endregion
        #endregion

        #region Static initialization

        /// <summary>
        /// Runs once, before first use of any member. Every descriptor must be assigned before the
        /// lists in the Type Creation region are built, because those arrays copy whatever the
        /// fields hold at that moment.
        /// </summary>
        static HumanCentricLightingBlock()
        {
            #region Common Properties

            #region Execution

            // The default of 60 seconds lies inside the range attached on the next statement.
            PropertySchedulingInterval = new DoubleBlockPropertyDescriptor(
                "SchedulingInterval",
                name: "Execution Interval",
                defaultValue: 60,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "The interval in seconds in which the block calculates its outputs. Minimum time is 0.1 seconds. Maximum is 86400 seconds which is the equivalent of one day.");
            // The upper bound 86400 is 24 × 60 × 60 seconds. Values outside 0.1–86400 fall outside
            // the declared range.
            PropertySchedulingInterval.AddAttributes(new BlockPropertyValueRangeAttribute(0.1, 86400d));

            #endregion

            #region Sun Settings

            // Each sun setting follows the same two steps: create the descriptor as design-time
            // only, then hide it from the property grid.
            PropertyShowTwilightAmValueInDiagram = new BoolBlockPropertyDescriptor(
                "ShowTwilightAmValueInDiagram",
                name: "Show Twilight AM Value In Diagram",
                defaultValue: true,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyShowTwilightAmValueInDiagram.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertyShowSunriseValueInDiagram = new BoolBlockPropertyDescriptor(
                "ShowSunriseValueInDiagram",
                name: "Show Sunrise Value In Diagram",
                defaultValue: true,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyShowSunriseValueInDiagram.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertyShowSunsetValueInDiagram = new BoolBlockPropertyDescriptor(
                "ShowSunsetValueInDiagram",
                name: "Show Sunset Value In Diagram",
                defaultValue: true,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyShowSunsetValueInDiagram.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertyShowTwilightPmValueInDiagram = new BoolBlockPropertyDescriptor(
                "ShowTwilightPmValueInDiagram",
                name: "Show Twilight PM Value In Diagram",
                defaultValue: true,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyShowTwilightPmValueInDiagram.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            // The four offsets default to 0 and are Int64 values. Their unit is not fixed by this
            // file.
            PropertyTwilightAmOffset = new Int64BlockPropertyDescriptor(
                "TwilightAmOffset",
                name: "Twilight AM Offset",
                defaultValue: 0,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyTwilightAmOffset.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertySunriseOffset = new Int64BlockPropertyDescriptor(
                "SunriseOffset",
                name: "Sunrise Offset",
                defaultValue: 0,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertySunriseOffset.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertySunsetOffset = new Int64BlockPropertyDescriptor(
                "SunsetOffset",
                name: "Sunset Offset",
                defaultValue: 0,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertySunsetOffset.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertyTwilightPmOffset = new Int64BlockPropertyDescriptor(
                "TwilightPmOffset",
                name: "Twilight PM Offset",
                defaultValue: 0,
                access: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyTwilightPmOffset.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            #endregion

            #region Color Temperature

            // Defaults are 2700 for the minimum and 6500 for the maximum. Both are
            // runtime-readable, so the block can use them while executing.
            PropertyMinColorTemperature = new Int64BlockPropertyDescriptor(
                "MinColorTemperature",
                name: "Min Color Temperature",
                defaultValue: 2700,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
            PropertyMinColorTemperature.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertyMaxColorTemperature = new Int64BlockPropertyDescriptor(
                "MaxColorTemperature",
                name: "Max Color Temperature",
                defaultValue: 6500,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
            PropertyMaxColorTemperature.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            // Line colors are design-time only, so they are not readable at runtime, unlike the
            // minimum, maximum and values arrays.
            PropertyColorTemperatureLineColor = new ProPhotoColorBlockPropertyDescriptor(
                "ColorTemperatureLineColor",
                displayName: "Color Temperature Line Color",
                initialValue: new ProPhotoColor(186, 0, 0),
                allowedAccess: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyColorTemperatureLineColor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            // Runtime-readable, so the curve is available while the block executes.
            PropertyColorTemperatureValues = new TimeValuePairArrayBlockPropertyDescriptor(
                "ColorTemperatureValues",
                displayName: "Color Temperature Values",
                initialValue: new TimeValuePair[0],
                allowedAccess: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
            PropertyColorTemperatureValues.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            #endregion

            #region Intensity

            PropertyMinIntensity = new DoubleBlockPropertyDescriptor(
                "MinIntensity",
                name: "Min Intensity",
                defaultValue: 0,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
            PropertyMinIntensity.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertyMaxIntensity = new DoubleBlockPropertyDescriptor(
                "MaxIntensity",
                name: "Max Intensity",
                defaultValue: 100,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
            PropertyMaxIntensity.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            // The identifier passed here is "ColorIntensityColor". Code that looks this property
            // up by string must use that identifier, not the field name.
            PropertyIntensityLineColor = new ProPhotoColorBlockPropertyDescriptor(
                "ColorIntensityColor",
                displayName: "Intenisty Line Color",
                initialValue: new ProPhotoColor(68, 144, 81),
                allowedAccess: WorkflowPropertyAccess.DesignTimeOnly);
            PropertyIntensityLineColor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            PropertyIntensityValues = new TimeValuePairArrayBlockPropertyDescriptor(
                "IntensityValues",
                displayName: "Intensity Values",
                initialValue: new TimeValuePair[0],
                allowedAccess: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
            PropertyIntensityValues.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));

            #endregion
            #endregion

            #region Preview Properties

            // Defaults to false, so no preview runs until this is switched on.
            PropertyEnableLivePreview = new BoolBlockPropertyDescriptor(
                "EnableLivePreview",
                name: "Enable Live Preview",
                defaultValue: false,
                access: WorkflowPropertyAccess.FullAccess,
                description: "Specifies whether the live preview of the current human centric lighting block configuration should be enabled or not."
            );
            // This attribute set is shared by the three full-access preview properties. It hides
            // them, keeps them out of serialization and marks them for runtime-to-design-time
            // updates.
            PropertyEnableLivePreview.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false),
                new BlockPropertyPropertyNotSerializableAttribute(),
                new BlockPropertyRuntimeToDesignTimeUpdateAttribute()
            );

            // The value is a timeline position, stated in its description as 0.0 to 1.0.
            PropertyPositionLivePreview = new DoubleBlockPropertyDescriptor(
                "PositionLivePreview",
                name: "Position Live Preview",
                defaultValue: 0,
                access: WorkflowPropertyAccess.FullAccess,
                description: "Specifies the position on the timeline which will be live previewed. Specified range 0.0 - 1.0"
            );
            PropertyPositionLivePreview.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false),
                new BlockPropertyPropertyNotSerializableAttribute(),
                new BlockPropertyRuntimeToDesignTimeUpdateAttribute()
            );

            // Carries the same three attributes as the enable and position properties above.
            PropertyLivePreviewPlayerActive = new BoolBlockPropertyDescriptor(
                "LivePreviewPlayerActive",
                name: "Live Preview Player Active",
                defaultValue: false,
                access: WorkflowPropertyAccess.FullAccess,
                description: "Specifies whether the player for the live preview is active."
            );
            PropertyLivePreviewPlayerActive.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false),
                new BlockPropertyPropertyNotSerializableAttribute(),
                new BlockPropertyRuntimeToDesignTimeUpdateAttribute()
            );

            // Default roundtrip of 10 for one player loop. Unlike the full-access preview
            // properties, this one is runtime-readable only.
            PropertyLivePreviewPlayerRoundtripTime = new DoubleBlockPropertyDescriptor(
                "LivePreviewPlayerRoundtripTime",
                name: "Live Preview Player Roundtrip Time",
                defaultValue: 10,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "Specifies the roundtrip time for one live preview player loop.");
            PropertyLivePreviewPlayerRoundtripTime.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false)
            );

            // The default of 0.2 is twice the stated minimum of 0.1 seconds.
            PropertyLivePreviewExecutionIntervalTime = new DoubleBlockPropertyDescriptor(
                "LivePreviewExecutionIntervalTime",
                name: "Live Preview execution interval time in seconds",
                defaultValue: 0.2d,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "Specifies the execution interval time in seconds.. Minimum time is 0.1 seconds.");
            PropertyLivePreviewExecutionIntervalTime.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false)
            );

            // When false (the default), the preview spans the whole day, according to the
            // property's own description.
            PropertyIsDaytimeLoop = new BoolBlockPropertyDescriptor(
                "IsDaytimeLoop",
                name: "Is Daytime Loop",
                defaultValue: false,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "Specifies whether the live preview should run between sunrise and sunset (true) or over the whole day (false).");
            PropertyIsDaytimeLoop.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false)
            );

            // DateTime.Now is read when the static constructor runs. The default therefore stays
            // fixed at 8:00 on that date for the life of the process.
            PropertyPreviewStartTime = new DateTimeBlockPropertyDescriptor(
                "PreviewStartTime",
                name: "Preview Start Time",
                defaultValue: new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 8, 0, 0),
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "Specifies the start time of the live preview daytime loop.");
            PropertyPreviewStartTime.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false)
            );

            // Uses the same date at 20:00, so the default preview window is 12 hours long.
            PropertyPreviewEndTime = new DateTimeBlockPropertyDescriptor(
                "PreviewEndTime",
                name: "Preview End Time",
                defaultValue: new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 20, 0, 0),
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                description: "Specifies the end time of the live preview daytime loop.");
            PropertyPreviewEndTime.AddAttributes(
                new BlockPropertyPropertyGridVisibleAttribute(visible: false)
            );

            #endregion

            #region In Ports

            // The first argument is the port identifier and the second is the label shown to
            // users.
            PreviewModeOn = new EventInPortDescriptor("PreviewModeOn", "Start Preview");
            PreviewModeOff = new EventInPortDescriptor("PreviewModeOff", "Stop Preview");

            #endregion

            #region Out Ports

            // AllowedPortModes.Both is the same setting the dynamic output helper uses, so fixed
            // and dynamic outputs are declared alike.
            ColorTemperature = new Int64PortDescriptor("ColorTemperature", "Color Temperature", PortDirection.Out, AllowedPortModes.Both);
            Intensity = new DoublePortDescriptor("Intensity", "Intensity", PortDirection.Out, AllowedPortModes.Both);

            #endregion

            #region Type Creation

            // Includes DeactivatableBlock's Enable and IsEnabled ports, so the block gets its
            // enable and disable ports alongside its own.
            IList<IPortDescriptor> ports = new IPortDescriptor[] { DeactivatableBlock.Enable, DeactivatableBlock.IsEnabled, ColorTemperature, Intensity, PreviewModeOn, PreviewModeOff };
            // Reuses the AstronomicBlock location, time-zone and twilight descriptor instances by
            // reference, next to this block's own properties.
            IList<BlockPropertyDescriptor> properties = new BlockPropertyDescriptor[] {
                PropertySchedulingInterval,PropertyEnableLivePreview, PropertyPositionLivePreview,
                PropertyShowTwilightAmValueInDiagram, PropertyShowSunriseValueInDiagram, PropertyShowSunsetValueInDiagram, PropertyShowTwilightPmValueInDiagram,
                PropertyTwilightAmOffset, PropertySunriseOffset, PropertySunsetOffset, PropertyTwilightPmOffset,
                PropertyMinColorTemperature, PropertyMaxColorTemperature, PropertyColorTemperatureLineColor, PropertyColorTemperatureValues,
                PropertyMinIntensity, PropertyMaxIntensity, PropertyIntensityLineColor, PropertyIntensityValues,
                PropertyLivePreviewPlayerRoundtripTime, PropertyLivePreviewExecutionIntervalTime, PropertyIsDaytimeLoop, PropertyLivePreviewPlayerActive,
                PropertyPreviewStartTime, PropertyPreviewEndTime,
                AstronomicBlock.PropertyLocationLongitudeMinutes, AstronomicBlock.PropertyLocationLatitudeMinutes,
                AstronomicBlock.PropertyLocationLongitudeDegrees, AstronomicBlock.PropertyLocationLatitudeDegrees,
                AstronomicBlock.PropertyTwilight, AstronomicBlock.PropertyTimeZoneStandardName, AstronomicBlock.PropertyTimeZoneDisplayName, AstronomicBlock.PropertyTimeZoneDaylightName,
                AstronomicBlock.PropertyLocationName, AstronomicBlock.PropertyLocationCountry,
                AstronomicBlock.PropertyLocationLatitudeSign, AstronomicBlock.PropertyLocationLongitudeSign
            };

            // The interchangeable-input list is passed as null explicitly.
            Type = new BlockType("HumanCentricLightingBlock", "Human Centric Lighting", false, ports, properties, null);

            #endregion
        }

        #endregion

        #region Helper

        /// <summary>
        /// For example, an index of 3 gives "DynamicOutPort_3". An index of -1 gives
        /// "DynamicOutPort_-1", which parses back to -1, the same value
        /// ParseIndexFromDynamicIdentifier returns on failure.
        /// </summary>
        public static string CreateDynamicOutPortIdentifier(int index)
        {
            return string.Format("{0}{1}", DynamicOutPortBaseIdentifier, index);
        }

        /// <summary>
        /// Uses the same index suffix as the port identifier, so index 3 gives "DynamicMinValue_3".
        /// Its settings can be matched to port 3 by parsing either string.
        /// </summary>
        public static string CreateDynamicMinValueIdentifier(int index)
        {
            return $"DynamicMinValue_{index}";
        }

        /// <summary>
        /// For example, index 3 gives "DynamicMaxValue_3".
        /// </summary>
        public static string CreateDynamicMaxValueIdentifier(int index)
        {
            return $"DynamicMaxValue_{index}";
        }

        /// <summary>
        /// For example, index 3 gives "DynamicLineColor_3".
        /// </summary>
        public static string CreateDynamicLineColorIdentifier(int index)
        {
            return $"DynamicLineColor_{index}";
        }

        /// <summary>
        /// For example, index 3 gives "DynamicValues_3".
        /// </summary>
        public static string CreateDynamicValuesIdentifier(int index)
        {
            return $"DynamicValues_{index}";
        }

        /// <summary>
        /// Builds a Double output port with the same direction and modes as the fixed Intensity
        /// port. Each call returns a new descriptor, even for an index already used.
        /// </summary>
        public static DoublePortDescriptor CreateDynamicOutputPortDescriptor(int index, string displayName)
        {
            return new DoublePortDescriptor(CreateDynamicOutPortIdentifier(index), displayName, PortDirection.Out, AllowedPortModes.Both);
        }

        /// <summary>
        /// Builds the descriptor through the shared private helper (runtime-readable), then hides
        /// it from the property grid, as is done for the fixed MinIntensity.
        /// </summary>
        public static DoubleBlockPropertyDescriptor CreateDynamicPortMinValuePropertyDescriptor(int index, string displayName, double initialValue)
        {
            DoubleBlockPropertyDescriptor propertyDescriptor = CreateDynamicPortValuePropertyDescriptor(CreateDynamicMinValueIdentifier(index), displayName, initialValue);
            propertyDescriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));
            return propertyDescriptor;
        }

        /// <summary>
        /// Works like the minimum variant but uses the "DynamicMaxValue_" identifier.
        /// </summary>
        public static DoubleBlockPropertyDescriptor CreateDynamicPortMaxValuePropertyDescriptor(int index, string displayName, double initialValue)
        {
            DoubleBlockPropertyDescriptor propertyDescriptor = CreateDynamicPortValuePropertyDescriptor(CreateDynamicMaxValueIdentifier(index), displayName, initialValue);
            propertyDescriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));
            return propertyDescriptor;
        }

        /// <summary>
        /// Design-time only, matching the access of the fixed line color properties.
        /// </summary>
        public static ProPhotoColorBlockPropertyDescriptor CreateDynamicLineColorPropertyDescriptor(int index, string displayName, ProPhotoColor initialValue)
        {
            ProPhotoColorBlockPropertyDescriptor propertyDescriptor = new ProPhotoColorBlockPropertyDescriptor(
                CreateDynamicLineColorIdentifier(index),
                displayName,
                initialValue,
                allowedAccess: WorkflowPropertyAccess.DesignTimeOnly);
            propertyDescriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));
            return propertyDescriptor;
        }

        /// <summary>
        /// Runtime-readable, matching the fixed values arrays, so the dynamic curve can be read
        /// during execution.
        /// </summary>
        public static TimeValuePairArrayBlockPropertyDescriptor CreateDynamicValuesPropertyDescriptor(int index, string displayName, TimeValuePair[] initialValue)
        {
            TimeValuePairArrayBlockPropertyDescriptor propertyDescriptor = new TimeValuePairArrayBlockPropertyDescriptor(
                CreateDynamicValuesIdentifier(index),
                displayName,
                initialValue,
                allowedAccess: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
            propertyDescriptor.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(visible: false));
            return propertyDescriptor;
        }

        /// <summary>
        /// Reads the integer after the last underscore of any identifier. "DynamicOutPort_3" has
        /// its underscore at position 14, so the text from 15 is "3" and the result is 3. The
        /// prefix is not checked, so every dynamic identifier above parses the same way. A null
        /// identifier throws.
        /// </summary>
        public static int ParseIndexFromDynamicIdentifier(string identifier)
        {
            // -1 is the failure result. Callers cannot tell it apart from an identifier that
            // really ends in "_-1".
            int parsedIndex = -1;
            // With no underscore, LastIndexOf returns -1, so separatorIndex becomes 0 and is
            // rejected by the first check.
            int separatorIndex = identifier.LastIndexOf("_", StringComparison.Ordinal) + 1;
            // A trailing underscore makes separatorIndex equal to the length, so "DynamicValues_"
            // returns -1 before any parse. Otherwise the suffix must parse as an int, and "X_abc"
            // fails that check.
            if (separatorIndex <= 0 || separatorIndex >= identifier.Length ||
                 !int.TryParse(identifier.Substring(separatorIndex), out parsedIndex))
            {
                // Needed because a failed int.TryParse writes 0 to parsedIndex, which would
                // otherwise be returned as a valid index.
                parsedIndex = -1;
            }

            return parsedIndex;
        }

        /// <summary>
        /// Shared by the min and max helpers. It sets runtime-readable access, and each caller adds
        /// the hidden attribute afterwards.
        /// </summary>
        private static DoubleBlockPropertyDescriptor CreateDynamicPortValuePropertyDescriptor(string identifier, string displayName, double initialValue)
        {
            return new DoubleBlockPropertyDescriptor(
                identifier,
                displayName,
                initialValue,
                access: WorkflowPropertyAccess.DesignTimeRuntimeReadable);
        }

        #endregion
    }
}
