using System;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Describes an HDR intensity property (the value type descriptor for an HDR intensity).
    /// </summary>
    public sealed class HdrIntensityPropertyDescriptor : ValueTypePropertyDescriptor<HdrIntensity>
    {
        /// <summary>
        /// Creates a value type property descriptor for an HDR intensity whose identifier is
        /// specified by <paramref name="identifier"/>, whose display name is specified by <paramref name="displayName"/>, whose access is specified by <paramref name="access"/>,
        /// whose initial value is specified by <paramref name="initialValue"/> and whose description is specified by <paramref name="description"/> and whose category is specified by <paramref name="category"/>.
        /// </summary>
        public HdrIntensityPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, HdrIntensity initialValue = default (HdrIntensity), string description = null, string category = null)
            : base(identifier, displayName, HdrIntensityProperty.Type, initialValue, access, description, category)
        {
        }

        /// <summary>
        /// A temporary constructor acts like <c>HdrIntensityPropertyDescriptor(identifier, displayName)</c>.
        /// </summary>
        public HdrIntensityPropertyDescriptor(string name, ContentObjectPropertyAccess access, HdrIntensity initialValue = default(HdrIntensity), string description = null, string category = null)
            : base(name, HdrIntensityProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
