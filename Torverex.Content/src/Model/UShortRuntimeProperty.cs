/*
 * Holds a ushort value for a runtime content object; UShortPropertyType creates it, starting from
 * the descriptor's initial value.
 */
using System.Diagnostics;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class UShortRuntimeProperty : RuntimeProperty<ushort>
{
    public UShortRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<ushort, ushort> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
