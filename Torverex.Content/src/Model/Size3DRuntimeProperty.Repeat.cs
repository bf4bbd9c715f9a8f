/*
 * Holds a Size3D value for a runtime content object; Size3DPropertyType creates it, and it starts
 * from the descriptor's initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Size3DRuntimeProperty : RuntimeProperty<Size3D>
{
    public Size3DRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<Size3D, Size3D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
