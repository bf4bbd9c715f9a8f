/*
 * Holds a single Vector2D value for a runtime content object, starting from the descriptor's
 * initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Vector2DRuntimeProperty : RuntimeProperty<Vector2D>
{
    public Vector2DRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<Vector2D, Vector2D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
