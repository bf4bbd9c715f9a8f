/*
 * Exposes the shared bool property type and a descriptor for bool properties that starts at false
 * unless another initial value is given.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.Model
{
    public static class BoolProperty
    {
        public static readonly ValueTypePropertyType<bool> Type = BoolPropertyType.Instance;
    }

    public sealed class BoolPropertyDescriptor : ValueTypePropertyDescriptor<bool>
    {
        /// <summary>
        /// Takes a separate identifier and display name; the other constructor takes a single name
        /// and passes it to the base class.
        /// </summary>
        public BoolPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, bool initialValue = false, string description = null, string category = null)
            : base(identifier, displayName, BoolProperty.Type, initialValue, access, description, category)
        {
        }

        public BoolPropertyDescriptor(string name, ContentObjectPropertyAccess access, bool initialValue = false, string description = null, string category = null)
            : base(name, BoolProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
