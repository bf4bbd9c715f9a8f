/*
 * Defines the astronomic condition block type: an enable port, an inbound Trigger event, an
 * outbound bool Result and all fifteen shared astronomic properties. The factory keeps the
 * configuration object and hands it to each design-time block it builds. Each new block then
 * copies the configuration's defaults into all fifteen properties, replacing the descriptor
 * defaults. The static constructor assigns Type, Trigger and Result together, so reading any of
 * them first runs it.
 */
using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Astronomy;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Holds only the static type description, and the design-time block and factory below read
    /// Type from it.
    /// </summary>
    public static class AstronomicConditionBlock
    {
        /// <summary>
        /// Assigned once in the static constructor, after the port and property arrays are
        /// complete.
        /// </summary>
        public static readonly IBlockType Type;

        public static readonly EventInPortDescriptor Trigger;
        public static readonly BoolPortDescriptor Result;

        static AstronomicConditionBlock()
        {
            // Trigger and Result are assigned inside the array initializer. The static fields and
            // the array entries are therefore the same descriptor objects.
            IPortDescriptor[] p =
            {
                DeactivatableBlock.Enable,
                Trigger = new EventInPortDescriptor("Trigger", "Trigger", null),
                Result = new BoolPortDescriptor("Result", "Result", PortDirection.Out, AllowedPortModes.Active, null, 1, 1)
            };

            // Lists the same fifteen descriptors, in the same order, as the trigger block.
            // Touching them here triggers AstronomicBlock's static constructor, so their
            // attributes are already attached.
            BlockPropertyDescriptor[] props =
            {
                AstronomicBlock.PropertyLocationLongitudeMinutes,
                AstronomicBlock.PropertyLocationLatitudeMinutes,
                AstronomicBlock.PropertyLocationLongitudeDegrees,
                AstronomicBlock.PropertyLocationLatitudeDegrees,                
                AstronomicBlock.PropertyAstronomicEvent,
                AstronomicBlock.PropertyTwilight,
                AstronomicBlock.PropertyTimeZoneStandardName,
                AstronomicBlock.PropertyTimeZoneDisplayName,
                AstronomicBlock.PropertyTimeZoneDaylightName,
                AstronomicBlock.PropertyLocationName,
                AstronomicBlock.PropertyLocationCountry,
                AstronomicBlock.PropertyLocationLatitudeSign,
                AstronomicBlock.PropertyLocationLongitudeSign,
                AstronomicBlock.PropertyTimeOffset,
                AstronomicBlock.PropertyLatestStartOffset
            };

            // The first string is the type's identifier, and the second is its display name.
            Type = new BlockType("AstronomicConditionBlock", "Astronomic Condition", false, p, props);
        }
    }
    /// <summary>
    /// A design-time block of the condition type whose properties start from configuration values.
    /// </summary>
    internal class AstronomicConditionDesignTimeBlock : DesignTimeBlock
    {
        public AstronomicConditionDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance, ISympholightConfigurationInternal configuration)
            : base(owner, AstronomicConditionBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // All fifteen properties are set here. Any property added to the props array without a
            // matching line here would keep its descriptor default.
            SetPropertyValue(AstronomicBlock.PropertyAstronomicEvent, configuration.DefaultAstronomicEvent);
            SetPropertyValue(AstronomicBlock.PropertyTwilight, configuration.DefaultAstronomicTwilight);
            SetPropertyValue(AstronomicBlock.PropertyLocationName, configuration.DefaultAstronomicLocationName);
            SetPropertyValue(AstronomicBlock.PropertyLocationCountry, configuration.DefaultAstronomicLocationCountry);
            SetPropertyValue(AstronomicBlock.PropertyLocationLatitudeDegrees, configuration.DefaultAstronomicLatitudeDegrees);
            SetPropertyValue(AstronomicBlock.PropertyLocationLatitudeMinutes, configuration.DefaultAstronomicLatitudeMinutes);
            SetPropertyValue(AstronomicBlock.PropertyLocationLatitudeSign, configuration.DefaultAstronomicLatitudeSign);
            SetPropertyValue(AstronomicBlock.PropertyLocationLongitudeDegrees, configuration.DefaultAstronomicLongitudeDegrees);
            SetPropertyValue(AstronomicBlock.PropertyLocationLongitudeMinutes, configuration.DefaultAstronomicLongitudeMinutes);
            SetPropertyValue(AstronomicBlock.PropertyLocationLongitudeSign, configuration.DefaultAstronomicLongitudeSign);
            SetPropertyValue(AstronomicBlock.PropertyTimeOffset, configuration.DefaultAstronomicTimeOffset);
            SetPropertyValue(AstronomicBlock.PropertyLatestStartOffset, configuration.DefaultAstronomicLatestStartOffset);
            SetPropertyValue(AstronomicBlock.PropertyTimeZoneStandardName, configuration.DefaultAstronomicTimeZoneStandardName);
            SetPropertyValue(AstronomicBlock.PropertyTimeZoneDisplayName, configuration.DefaultAstronomicTimeZoneDisplayName);
            SetPropertyValue(AstronomicBlock.PropertyTimeZoneDaylightName, configuration.DefaultAstronomicTimeZoneDayLightName);
        }
    }
    internal sealed class AstronomicConditionDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        /// <summary>
        /// Places the block under "Condition" with the given label and description text.
        /// </summary>
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement(
              "Condition",
              "Astronomic Condition",
              50,
              4,
              String.Empty,
              "Use this block to limit the execution of triggers based on astronomic conditions, e.g. only execute after dawn.",
              false,
              true,
              false);

        /// <summary>
        /// Shared by every block this factory creates. A change to the configuration's defaults
        /// affects blocks created after it.
        /// </summary>
        private readonly ISympholightConfigurationInternal _configuration;

        public AstronomicConditionDesignTimeBlockFactory(ISympholightConfigurationInternal configuration)
            : base(AstronomicConditionBlock.Type, _hierarchyElement)
        {
            _configuration = configuration;
        }

        public override bool CreatesInstanceBasedBlocks
        {
            // Always false, so the workflow model treats these blocks as not tied to an instance.
            get { return false; }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            // Passes the stored configuration through so the new block can fill in its defaults.
            return new AstronomicConditionDesignTimeBlock(owner, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, _configuration);
        }
    }
}
