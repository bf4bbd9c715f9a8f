using Torverex.Model.Automation.Scheduler;
using Torverex.Sympholight.PublicApi.Automation.Scheduler.Actions.Internal;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Torverex.Sympholight.PublicApi.Automation.Scheduler
{
    /// <summary>
    /// Information about a <see cref="SchedulerEvent"/>.
    /// </summary>
    class SchedulerEventInfo : SchedulerEventInfoOutput
    {
        /// <summary>
        /// Kept parameterless so the JSON serializer can build the object on deserialization;
        /// BeginActions and EndActions stay null until a payload or the other constructor sets
        /// them.
        /// </summary>
        public SchedulerEventInfo()
        {
            // Serializer needs a default constructor
        }

        /// <summary>
        /// Creates a new <see cref="SchedulerEventInfo"/> instance based on a <see cref="SchedulerEvent"/> object.
        /// </summary>
        /// <param name="schedulerEvent"><see cref="SchedulerEvent"/> object.</param>
        public SchedulerEventInfo(SchedulerEvent schedulerEvent)
            : base(schedulerEvent)
        {
            // Only the dictionary values are kept, so the keys are dropped and the list follows
            // the dictionary's enumeration order, which is not guaranteed to be insertion order.
            BeginActions = schedulerEvent.BeginActions.Values.Select(ActionsFactory.ConvertToMainActionInfo).ToList();
            // Built the same way as BeginActions; an event with no end actions yields an empty
            // list, not null.
            EndActions = schedulerEvent.EndActions.Values.Select(ActionsFactory.ConvertToMainActionInfo).ToList();
        }

        /// <summary>
        /// Collection of <see cref="MainActionInfo"/> objects to be executed when the event begins.
        /// </summary>
        [JsonConverter(typeof(MainActionConverter))] // Used for serialize/deserialize the interface properly
        public ICollection<MainActionInfo> BeginActions { get; set; }

        /// <summary>
        /// Collection of <see cref="MainActionInfo"/> objects to be executed when the event ends.
        /// </summary>
        [JsonConverter(typeof(MainActionConverter))] // Used for serialize/deserialize the interface properly
        public ICollection<MainActionInfo> EndActions { get; set; }

        /// <summary>
        /// Position of the event.
        /// </summary>
        public int Position { get; set; }
    }
}
