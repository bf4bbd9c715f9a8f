/*
 * Holds a single Vector3D value for a runtime content object; Vector3DPropertyType creates it from
 * the descriptor's initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Vector3DRuntimeProperty : RuntimeProperty<Vector3D>
{
    public Vector3DRuntimeProperty(
        RuntimeContentObject owner,
        ContentObjectPropertyDescriptor<Vector3D, Vector3D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
