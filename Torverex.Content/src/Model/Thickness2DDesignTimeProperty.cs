/*
 * Holds a Thickness2D value for a design-time content object; Thickness2DPropertyType creates it,
 * and it starts from the descriptor's initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Thickness2DDesignTimeProperty : DesignTimeProperty<Thickness2D>
{
    internal Thickness2DDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
