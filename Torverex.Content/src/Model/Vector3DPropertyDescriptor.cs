/*
 * Describes a property that holds a Vector3D, with the value type fixed to Vector3DProperty.Type.
 * One constructor takes a separate identifier and display name, and the other takes a single name.
 */
using System;

using Torverex.Scripting.Compatibility;


namespace Torverex.Content.Model
{
    public sealed class Vector3DPropertyDescriptor : ValueTypePropertyDescriptor<Vector3D>
    {
        /// <summary>
        /// The default initial value is the default Vector3D struct, with every field zero.
        /// </summary>
        public Vector3DPropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, Vector3D initialValue = new Vector3D(), String description = null, String category = null)
            : base(identifier, displayName, Vector3DProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// Description and category default to null.
        /// </summary>
        public Vector3DPropertyDescriptor(String name, ContentObjectPropertyAccess access, Vector3D initialValue = new Vector3D(), String description = null, String category = null)
            : base(name, Vector3DProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
