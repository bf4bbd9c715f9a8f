/*
 * Holds a time value, stored as a long, for a design-time content object, starting from the
 * descriptor's initial value.
 */
using System.Diagnostics;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class TimeDesignTimeProperty : DesignTimeProperty<long>
{
    internal TimeDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<long, long> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
