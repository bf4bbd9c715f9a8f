/*
 * Holds a ushort value for a design-time content object; UShortPropertyType creates it, starting
 * from the descriptor's initial value.
 */
using System.Diagnostics;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class UShortDesignTimeProperty : DesignTimeProperty<ushort>
{
    internal UShortDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<ushort, ushort> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
