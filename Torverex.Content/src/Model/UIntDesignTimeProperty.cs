/*
 * Holds a uint value for a design-time content object; UIntPropertyType creates it from the
 * descriptor's initial value.
 */
using System.Diagnostics;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class UIntDesignTimeProperty : DesignTimeProperty<uint>
{
    internal UIntDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<uint, uint> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
