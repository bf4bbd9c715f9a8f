/*
 * Runtime DateTime property for time-of-day values that starts from the descriptor's initial
 * value.
 */
using System;

namespace Torverex.Content.Model
{
    sealed class DayTimeRuntimeProperty
        : RuntimeProperty<DateTime>
    {
        public DayTimeRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
