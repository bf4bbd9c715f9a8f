/*
 * Supports intensity gradient properties. The type singleton has no serializer. Instead, the
 * design-time property writes a gradient to a persisted property as two parallel string lists,
 * stop positions in Keys and intensities in Values, and rebuilds the gradient from them on load.
 * The runtime property offers no text form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
    public static class IntensityGradientProperty
    {
        public static readonly ValueTypePropertyType<IntensityGradient> Type =
            IntensityGradientPropertyType.Instance;
    }

    public sealed class IntensityGradientPropertyDescriptor : ValueTypePropertyDescriptor<IntensityGradient>
    {
        public IntensityGradientPropertyDescriptor(string identifier, string displayName, ContentObjectPropertyAccess access, IntensityGradient initialValue = null, string description = null, string category = null)
            : base(identifier, displayName, IntensityGradientProperty.Type, initialValue, access, description, category)
        {
        }

        public IntensityGradientPropertyDescriptor(string name, ContentObjectPropertyAccess access, IntensityGradient initialValue = null, string description = null, string category = null)
            : base(name, IntensityGradientProperty.Type, initialValue, access, description, category)
        {
        }
    }

    internal sealed class IntensityGradientPropertyType : ValueTypePropertyType<IntensityGradient>
    {
        /// <summary>
        /// No serializer is passed, so persistence rests on the save and load overrides of
        /// IntensityGradientDesignTimeProperty.
        /// </summary>
        private IntensityGradientPropertyType()
            : base(A.HC.K(26508), null)
        {
        }

        public static readonly IntensityGradientPropertyType Instance = new IntensityGradientPropertyType();

        protected override DesignTimeProperty<IntensityGradient> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description)
        {
            return new IntensityGradientDesignTimeProperty(owner, description);
        }

        protected override RuntimeProperty<IntensityGradient> CreateRuntimeInstance(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description)
        {
            return new IntensityGradientRuntimeProperty(owner, description);
        }
    }

    internal sealed class IntensityGradientDesignTimeProperty : DesignTimeProperty<IntensityGradient>
    {
        internal IntensityGradientDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description)
            : base(owner, description, description.InitialValue)
        {
        }

        /// <summary>
        /// A null gradient writes nothing and reports success. Otherwise both lists are replaced
        /// with fresh ones and filled in stop order using the invariant culture, so stops at 0 and
        /// 0.5 give Keys "0" and "0.5" whatever the machine's locale. The result is false only when
        /// CopyTo produced arrays of different lengths.
        /// </summary>
        public override bool SavePersistentValue(IPersistentContentObjectProperty target)
        {
            IntensityGradient gradient = this.Value;
            if (gradient != null)
            {
                HdrIntensity[] intensities;
                float[] positions;
                gradient.CopyTo(out intensities, out positions);
                target.Keys = new List<string>();
                target.Values = new List<string>();
                for (int i = 0; i < positions.Length; i++)
                {
                    target.Keys.Add(positions[i].ToString(CultureInfo.InvariantCulture));
                }

                for (int i = 0; i < intensities.Length; i++)
                {
                    target.Values.Add(intensities[i].ToString(CultureInfo.InvariantCulture));
                }

                return positions.Length == intensities.Length;
            }

            return true;
        }

        /// <summary>
        /// needsValueResolve is always false because the gradient is rebuilt entirely from the
        /// stored strings. Any malformed input, such as a missing list, differing list counts or
        /// one unparsable entry, sets the value to null and still returns true, so load never
        /// reports failure.
        /// </summary>
        public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
        {
            needsValueResolve = false;
            if (source.Keys == null || source.Values == null || source.Keys.Count != source.Values.Count)
            {
                this.Value = null;
                return true;
            }

            List<float> positions = new List<float>();
            List<HdrIntensity> intensities = new List<HdrIntensity>();
            for (int i = 0; i < source.Keys.Count; i++)
            {
                float position;
                // AllowThousands together with the invariant culture means a key such as "1,000.5"
                // parses as 1000.5.
                if (!float.TryParse(source.Keys[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out position))
                {
                    this.Value = null;
                    return true;
                }

                positions.Add(position);
            }

            for (int i = 0; i < source.Values.Count; i++)
            {
                HdrIntensity intensity;
                if (!HdrIntensity.TryParse(source.Values[i], CultureInfo.InvariantCulture, out intensity))
                {
                    this.Value = null;
                    return true;
                }

                intensities.Add(intensity);
            }

            // Intensities go first and positions second, the same order CopyTo hands them out in
            // SavePersistentValue, so a save and load round trip keeps each stop paired with its
            // intensity.
            this.Value = new IntensityGradient(intensities.ToArray(), positions.ToArray());
            return true;
        }
    }

    internal sealed class IntensityGradientRuntimeProperty : RuntimeProperty<IntensityGradient>
    {
        public IntensityGradientRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description)
            : base(owner, description, description.InitialValue)
        {
        }

        /// <summary>
        /// Null text here and a TryParse that always fails mean the runtime value cannot be shown
        /// or edited as text.
        /// </summary>
        public override string GetTextValue()
        {
            return null;
        }

        public override bool TryParse(string textValue)
        {
            return false;
        }
    }
}
