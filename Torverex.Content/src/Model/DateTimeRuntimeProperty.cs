/*
 * Runtime DateTime property that starts from the descriptor's initial value and adds no behaviour.
 */
using System;

namespace Torverex.Content.Model
{
    sealed class DateTimeRuntimeProperty
        : RuntimeProperty<DateTime>
    {
        public DateTimeRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
            : base(owner, description, description.InitialValue)
        {
        }
    }
}
