/*
 * Keeps a ProPhotoGradient at design time and persists it as two parallel string lists, Keys for
 * stop positions and Values for colors, paired by index. Loading rebuilds the gradient and falls
 * back to null instead of failing.
 */
using System.Collections.Generic;
using System.Globalization;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	internal sealed class ProPhotoGradientDesignTimeProperty : DesignTimeProperty<ProPhotoGradient>
	{
		internal ProPhotoGradientDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<ProPhotoGradient, ProPhotoGradient> description)
			: base(owner, description, description.InitialValue)
		{
		}

		public override bool SavePersistentValue(IPersistentContentObjectProperty target)
		{
			ProPhotoGradient gradient = this.Value;
			if (gradient != null)
			{
				ProPhotoColor[] colors;
				float[] percent;
				gradient.CopyTo(out colors, out percent);

				// New lists replace whatever the target held, so no entries from an earlier save
				// remain.
				target.Keys = new List<string>();

				target.Values = new List<string>();

				for (int i = 0; i < percent.Length; i++)
				{
					// Invariant text keeps the format fixed, e.g. 0.5f becomes "0.5" on any
					// machine, which matches the invariant parse on load.
					target.Keys.Add(percent[i].ToString(CultureInfo.InvariantCulture));
				}

				for (int j = 0; j < colors.Length; j++)
				{
					target.Values.Add(colors[j].ToString(CultureInfo.InvariantCulture));
				}

				// Both lists are written even when their lengths differ. That case returns false,
				// and loading such lists would give null.
				return percent.Length == colors.Length;
			}

			return true;
		}

		public override bool LoadPersistentValue(IPersistentContentObjectProperty source, out bool needsValueResolve)
		{
			needsValueResolve = false;

			// Lists that cannot be paired give a null value but still return true, as do the parse
			// failures below.
			if (source.Keys == null || source.Values == null || source.Keys.Count != source.Values.Count)
			{
				this.Value = null;
				return true;
			}

			List<float> percent = new List<float>();
			List<ProPhotoColor> colors = new List<ProPhotoColor>();

			for (int i = 0; i < source.Keys.Count; i++)
			{
				float key;
				if (!float.TryParse(source.Keys[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out key))
				{
					this.Value = null;
					return true;
				}

				percent.Add(key);
			}

			for (int j = 0; j < source.Values.Count; j++)
			{
				ProPhotoColor color;
				if (!ProPhotoColor.TryParse(source.Values[j], CultureInfo.InvariantCulture, out color))
				{
					this.Value = null;
					return true;
				}

				colors.Add(color);
			}

			this.Value = new ProPhotoGradient(colors.ToArray(), percent.ToArray());
			return true;
		}
	}
}
