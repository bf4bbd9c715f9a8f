/*
 * Holds a string value for a runtime content object; StringPropertyType creates it from the
 * descriptor's initial value.
 */
using System.Diagnostics;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class StringRuntimeProperty : RuntimeProperty<string>
{
    public StringRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<string, string> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
