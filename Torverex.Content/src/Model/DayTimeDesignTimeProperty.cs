/*
 * Design-time DateTime property whose text shows only the time of day.
 */
using System;

namespace Torverex.Content.Model
{
    sealed class DayTimeDesignTimeProperty
        : DesignTimeProperty<DateTime>
    {
        internal DayTimeDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override string ToString()
        {
            // Uses a 24-hour clock and drops the date; FFFFFFF trims trailing zero digits, so
            // 09:05:30.5000000 prints as 09:05:30.5.
            return this.Value.ToString("HH:mm:ss.FFFFFFF");
        }
    }
}
