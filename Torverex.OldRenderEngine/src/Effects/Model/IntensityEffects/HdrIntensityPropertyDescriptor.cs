/*
 * Declares HdrIntensity properties by supplying HdrIntensityProperty.Type itself, so callers pass
 * only the names, access, default value and optional text.
 */
using System;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects
{
    public sealed class HdrIntensityPropertyDescriptor : ValueTypePropertyDescriptor<HdrIntensity>
    {
        /// <summary>
        /// The base constructor takes the property type before initialValue and access after it, so
        /// the arguments are reordered here. initialValue falls back to default(HdrIntensity).
        /// </summary>
        public HdrIntensityPropertyDescriptor(string identifier, string displayName,
                                              ContentObjectPropertyAccess access,
                                              HdrIntensity initialValue = default(HdrIntensity), string description = null,
                                              string category = null)
            : base(identifier, displayName, HdrIntensityProperty.Type, initialValue, access, description, category)
        { }

        /// <summary>
        /// This single-name form forwards to the base overload that takes no separate display name.
        /// </summary>
        public HdrIntensityPropertyDescriptor(string name,
                                              ContentObjectPropertyAccess access,
                                              HdrIntensity initialValue = default(HdrIntensity), string description = null,
                                              string category = null)
            : base(name, HdrIntensityProperty.Type, initialValue, access, description, category)
        { }

    }
}
