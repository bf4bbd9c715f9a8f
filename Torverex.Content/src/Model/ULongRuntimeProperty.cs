/*
 * Holds a ulong value for a runtime content object; ULongPropertyType creates it, starting from
 * the descriptor's initial value.
 */
using System.Diagnostics;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class ULongRuntimeProperty : RuntimeProperty<ulong>
{
    public ULongRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<ulong, ulong> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
