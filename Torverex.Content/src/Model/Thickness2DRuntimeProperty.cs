/*
 * Holds a Thickness2D value for a runtime content object; Thickness2DPropertyType creates it, and
 * it starts from the descriptor's initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Thickness2DRuntimeProperty : RuntimeProperty<Thickness2D>
{
    public Thickness2DRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<Thickness2D, Thickness2D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
