/*
 * Holds a ulong value for a design-time content object; ULongPropertyType creates it, starting
 * from the descriptor's initial value.
 */
using System.Diagnostics;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class ULongDesignTimeProperty : DesignTimeProperty<ulong>
{
    internal ULongDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<ulong, ulong> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
