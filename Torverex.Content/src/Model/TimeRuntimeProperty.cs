/*
 * Holds a long time value for a runtime content object; TimePropertyType creates it from the
 * descriptor's initial value.
 */
using System.Diagnostics;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class TimeRuntimeProperty : RuntimeProperty<long>
{
    public TimeRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<long, long> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
