/*
 * Persists an IntensityGradient as two parallel string lists: Keys holds the stop positions and
 * Values holds the HdrIntensity at each stop. Both lists are written and read with the invariant
 * culture, so the stored text does not depend on the machine's locale. Loading rebuilds the
 * gradient from the two lists. A missing list, unequal counts or any parse failure leaves Value
 * null, and the load still reports success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	/// <summary>
	/// Description-Side container IntensityGradientProperty entity that holds an IntensityGradient value.
	/// </summary>
	internal sealed class IntensityGradientDesignTimeProperty : DesignTimeProperty<IntensityGradient>
	{
		internal IntensityGradientDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<IntensityGradient, IntensityGradient> description) 
				: base(owner, description, description.InitialValue)
		{
		}

		public override bool SavePersistentValue(IPersistentContentObjectProperty target)
		{
      IntensityGradient value = Value;

      if (value != null)
      {
        HdrIntensity[] hdrIntensities;
        float[] positions;
        // The arrays are written index by index, so stop i pairs Keys[i] with Values[i].
        value.CopyTo(out hdrIntensities, out positions);

        // New lists replace whatever the target held before, so no stops from an earlier save
        // survive.
        target.Keys   = new List<string>();
        target.Values = new List<string>();

        for (int i = 0; i < positions.Length; i++)
        {
          target.Keys.Add(positions[i].ToString(CultureInfo.InvariantCulture));
        }

        for (int i = 0; i < hdrIntensities.Length; i++)
        {
          target.Values.Add(hdrIntensities[i].ToString(CultureInfo.InvariantCulture));
        }

        // Fails only when the two arrays differ in length, which would leave the saved lists
        // unpaired. A null gradient writes nothing and returns true.
        return positions.Length == hdrIntensities.Length;
      }

	    return true;
		}

    public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
    {
      needsValueResolve = false;

      // Missing lists or unequal counts, such as 3 keys and 2 values, are read as an empty
      // gradient instead of an error.
      if (source.Keys == null || source.Values == null || source.Keys.Count != source.Values.Count)
      {
        Value = null; // no hdrIntensities on the current gradient
        return true;
      }

      var positions = new List<float>();
      var hdrIntensities = new List<HdrIntensity>();

      for (int i = 0; i < source.Keys.Count; i++)
      {
        float position;
        // Thousands separators are allowed, so with the invariant culture "1,000.5" parses as
        // 1000.5.
        if (!Single.TryParse(source.Keys[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out position))
        {
          Value = null;
          return true;
        }
        positions.Add(position);
      }

      for (int i = 0; i < source.Values.Count; i++)
      {
        HdrIntensity value;
        if (!HdrIntensity.TryParse(source.Values[i], CultureInfo.InvariantCulture, out value))
        {
          Value = null;
          return true;
        }
        hdrIntensities.Add(value);
      }

      Value = new IntensityGradient(hdrIntensities.ToArray(), positions.ToArray());
      return true;
    }
	}
}
