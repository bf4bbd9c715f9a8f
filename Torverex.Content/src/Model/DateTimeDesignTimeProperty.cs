/*
 * Design-time DateTime property with a fixed text form.
 */
using System;

namespace Torverex.Content.Model
{
    sealed class DateTimeDesignTimeProperty
        : DesignTimeProperty<DateTime>
    {
        internal DateTimeDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
            : base(owner, description, description.InitialValue)
        {
        }

        public override string ToString()
        {
            // The "r" pattern is culture-invariant and appends GMT without converting the value,
            // so a local time prints as though it were UTC.
            return this.Value.ToString("r");
        }
    }
}
