using Torverex.Model.Automation.Scheduler;
using System;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler
{
    /// <summary>
    /// Information about a <see cref="SchedulerEvent"/> object responsed to clients.
    /// </summary>
    public class SchedulerEventInfoOutput : SchedulerEventInfoInput
    {
        /// <summary>
        /// Parameterless constructor for the serializer; Identifier stays Guid.Empty unless the
        /// payload sets it.
        /// </summary>
        public SchedulerEventInfoOutput() { }

        /// <summary>
        /// Creates a new <see cref="SchedulerEventInfoOutput"/> instance based on a <see cref="SchedulerEvent"/> object.
        /// </summary>
        /// <param name="schedulerEvent"><see cref="SchedulerEvent"/> used to create <see cref="SchedulerEventInfoOutput"/> object.</param>
        public SchedulerEventInfoOutput(SchedulerEvent schedulerEvent)
            : base(schedulerEvent)
        {
            // Guid.Parse throws FormatException on a malformed identifier and
            // ArgumentNullException on null, so building the response fails rather than sending a
            // wrong id.
            Identifier = Guid.Parse(schedulerEvent.Identifier);
        }

        /// <summary>
        /// Identifier of <see cref="SchedulerEvent"/> object.
        /// </summary>
        public Guid Identifier { get; set; }
    }
}
