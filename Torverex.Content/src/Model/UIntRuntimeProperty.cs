/*
 * Holds a uint value for a runtime content object; UIntPropertyType creates it from the
 * descriptor's initial value.
 */
using System.Diagnostics;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class UIntRuntimeProperty : RuntimeProperty<uint>
{
    public UIntRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<uint, uint> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
