/*
 * Converts each Size2D entry of a design-time collection property to and from one persisted string
 * of the form "width;height". Both writing and reading use the invariant culture, so the text
 * means the same on every machine.
 */
using System.Globalization;

using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	internal sealed class Size2DCollectionDesignTimeProperty : CollectionDesignTimeProperty<global::Torverex.Scripting.Compatibility.Size2D>
	{
		internal Size2DCollectionDesignTimeProperty(
			DesignTimeContentObject owner,
			ContentObjectPropertyDescriptor<CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D>,
			CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D>> description)
			: base(owner, description)
		{
		}

		protected override bool GetPersistentCollectionValue(global::Torverex.Scripting.Compatibility.Size2D value, out string result)
		{
			// Example: width 1920.5 and height 1080 are written as "1920.5;1080".
			result = value.Width.ToString(CultureInfo.InvariantCulture) + ";" + value.Height.ToString(CultureInfo.InvariantCulture);
			return true;
		}

		protected override bool ReadPersistentCollectionValue(string value, out global::Torverex.Scripting.Compatibility.Size2D result)
		{
			if (string.IsNullOrEmpty(value))
			{
				result = default(global::Torverex.Scripting.Compatibility.Size2D);
				return false;
			}

			var parts = value.Split(';');
			// A value with more or fewer fields, such as "1;2;3", is rejected rather than partly
			// read.
			if (parts.Length != 2)
			{
				result = default(global::Torverex.Scripting.Compatibility.Size2D);
				return false;
			}

			double width;
			double height = 0;
			// AllowThousands accepts the invariant group separator, so "1,920.5;1080" also reads
			// as 1920.5 by 1080. A failed parse on either side yields the default Size2D and
			// false.
			if (double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out width)
			    && double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out height))
			{
				result = new global::Torverex.Scripting.Compatibility.Size2D(width, height);
				return true;
			}

			result = default(global::Torverex.Scripting.Compatibility.Size2D);
			return false;
		}
	}
}
