/*
 * Holds a Size3D value for a design-time content object; Size3DPropertyType creates it, and it
 * starts from the descriptor's initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Size3DDesignTimeProperty : DesignTimeProperty<Size3D>
{
    internal Size3DDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<Size3D, Size3D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
