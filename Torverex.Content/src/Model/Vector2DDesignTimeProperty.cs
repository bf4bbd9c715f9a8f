/*
 * Holds a single Vector2D value for a design-time content object, starting from the descriptor's
 * initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Vector2DDesignTimeProperty : DesignTimeProperty<Vector2D>
{
    internal Vector2DDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
