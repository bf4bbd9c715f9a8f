/*
 * Defines the time trigger block type: an enable input, an event output and a next-event output,
 * plus the shared schedule properties from TimeConfigurableBlock and one internal date-time
 * property. The static constructor attaches attributes to the descriptors and only then builds
 * Type from the two descriptor lists. As a result, Type is ready before any static member of the
 * class is first read.
 */
using System;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Sends events at specific dates and times.
    /// </summary>
    public static class TimeTriggerBlock
    {
        /// <summary>
        /// Type of the TimeTriggerBlock.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// Design time port triggering events.
        /// </summary>
        public static readonly EventOutPortDescriptor Trigger = new EventOutPortDescriptor
            (
            "Trigger", "Trigger", null
            );

        /// <summary>
        /// DesignTimeport showing the next event.
        /// </summary>
        public static readonly DataPortDescriptor NextEventDateTime = new ObjectPortDescriptor
            (
            "NextEventDateTime", "Next Event", PortDirection.Out, AllowedPortModes.Active, null
            );

        /// <summary>
        /// Internal property to store the next event time.
        /// </summary>
        public static readonly DateTimeBlockPropertyDescriptor InternalNextEventDateTime = new DateTimeBlockPropertyDescriptor
            (
            "InternalNextEventDateTime", "", new DateTime(1, 1, 1), WorkflowPropertyAccess.FullAccess, ""
            );

        /// <summary>
        /// Static constructor to configure the block.
        /// </summary>
        static TimeTriggerBlock()
        {
            // The order of ports in this array is the order handed to the BlockType.
            var portDescriptors = new IPortDescriptor[]
                {
                    DeactivatableBlock.Enable,
                    Trigger,
                    NextEventDateTime
                };

            // The schedule properties are shared descriptor instances from TimeConfigurableBlock;
            // InternalNextEventDateTime is the only property owned by this block.
            var propertyDescriptors = new BlockPropertyDescriptor[]
                {
                    TimeConfigurableBlock.PropertyPeriod,
                    TimeConfigurableBlock.PropertySpecificDate,
                    TimeConfigurableBlock.PropertyDayPeriod,
                    TimeConfigurableBlock.PropertyDayPeriodStart,
                    TimeConfigurableBlock.PropertyWeekPeriod,
                    TimeConfigurableBlock.PropertySpecificWeekdays,
                    TimeConfigurableBlock.PropertySpecificMonths,
                    TimeConfigurableBlock.PropertyMonthlyUsesSpecificDays,
                    TimeConfigurableBlock.PropertyMonthOrdinal,
                    TimeConfigurableBlock.PropertySpecificDays,
                    TimeConfigurableBlock.PropertyMonthSpecificWeekdays,
                    TimeConfigurableBlock.PropertyStartTime,
                    TimeConfigurableBlock.PropertyEndTime,
                    InternalNextEventDateTime
                };

            // These attributes go onto the static descriptor objects themselves. That happens
            // once, inside the static constructor, before Type is created from them.
            NextEventDateTime.AddAttributes(new PortInputValuesUnqueuedAttribute());
            NextEventDateTime.AddAttributes(new FetchAndPropagatePortValuesOnConnectAttribute());
            NextEventDateTime.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue));

            // The stored next event time is excluded from serialization and hidden from the
            // property grid. Its default falls in year 1, the same year the design-time block
            // treats as having no valid next event.
            InternalNextEventDateTime.AddAttributes(new BlockPropertyPropertyNotSerializableAttribute());
            InternalNextEventDateTime.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));

            Type = new BlockType("TimeTriggerBlock", "Time Trigger", false, portDescriptors, propertyDescriptors);
        }
    }
}
