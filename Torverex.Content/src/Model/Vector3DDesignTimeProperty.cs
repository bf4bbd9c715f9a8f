/*
 * Holds a single Vector3D value for a design-time content object; Vector3DPropertyType creates it
 * from the descriptor's initial value.
 */
using System.Diagnostics;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Vector3DDesignTimeProperty : DesignTimeProperty<Vector3D>
{
    internal Vector3DDesignTimeProperty(
        DesignTimeContentObject owner,
        ContentObjectPropertyDescriptor<Vector3D, Vector3D> description)
        : base(owner, description, description.InitialValue)
    {
    }
}
