/*
 * Declares the port and property descriptors of the DALI presence sensor block type and assembles
 * them into the shared BlockType in the static constructor. The block exposes a boolean presence
 * output, motion start and end events, and two properties that are readable at design time and
 * runtime and govern the retrigger timing.
 */
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
    static class DaliPresenceBlock
    {
        /// <summary>
        /// The two trailing numeric arguments are passed to BoolPortDescriptor as given.
        /// </summary>
        public static readonly BoolPortDescriptor IsPresence =
           new("IsPresence", "Is Presence",
               PortDirection.Out, AllowedPortModes.Active, null, 1, 1);
        public static readonly EventOutPortDescriptor MotionStart =
            new("MotionStart", "Motion Start", null);
        public static readonly EventOutPortDescriptor MotionEnd =
            new("MotionEnd", "Motion End", null);

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public static readonly BoolBlockPropertyDescriptor Retrigger =
            new("Retrigger", "Retrigger", true, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "If true triggers a Motion End event if no new Motion Start event occurs within the Presence Duration time.");

        /// <summary>
        /// The default duration is 120 seconds.
        /// </summary>
        public static readonly DoubleBlockPropertyDescriptor RetriggerInterval =
            new("RetriggerInterval", "Presence Duration [s]", 120, WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                "Defines the presence duration time in seconds after a Motion End event is send, if no new Motion Start event occurred");

        /// <summary>
        /// Static field initializers run before this body, so the descriptors are already set when
        /// placed in the arrays. Type is assigned here even though it is declared further down.
        /// </summary>
        static DaliPresenceBlock()
        {
            var params1 = new IPortDescriptor[]
                              {
                                  IsPresence,
                                  MotionStart,
                                  MotionEnd
                              };

            // The interval must be at least 0.001 seconds and has no upper bound, so zero or
            // negative durations fall outside the allowed range.
            RetriggerInterval.AddAttributes(new BlockPropertyValueRangeAttribute(0.001, double.PositiveInfinity));

            var params2 = new BlockPropertyDescriptor[]
                              {
                                  Retrigger, RetriggerInterval,
                              };


            // Ports and properties are fixed once here, and every presence block shares this
            // single Type.
            Type = new BlockType("DaliPir", "DALI Presence Sensor", false, params1, params2);
        }

        public static readonly IBlockType Type;
    }
}
