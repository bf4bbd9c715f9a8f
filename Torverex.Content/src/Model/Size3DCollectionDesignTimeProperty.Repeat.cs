/*
 * Converts each Size3D entry of a design-time collection property to and from one persisted
 * string. The string has three semicolon-separated fields in X, Y, Z order, and the invariant
 * culture is used for both writing and reading.
 */
using System.Globalization;

namespace Torverex.Content.Model
{
	internal sealed class Size3DCollectionDesignTimeProperty : CollectionDesignTimeProperty<global::Torverex.Scripting.Compatibility.Size3D>
	{
		internal Size3DCollectionDesignTimeProperty(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size3D>, CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size3D>> description)
			: base(owner, description)
		{
		}

		protected override bool GetPersistentCollectionValue(global::Torverex.Scripting.Compatibility.Size3D value, out string result)
		{
			// Example: X 1, Y 2.5 and Z 3 are written as "1;2.5;3".
			result = value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture) + ";" + value.Z.ToString(CultureInfo.InvariantCulture);
			return true;
		}

		protected override bool ReadPersistentCollectionValue(string value, out global::Torverex.Scripting.Compatibility.Size3D result)
		{
			if (string.IsNullOrEmpty(value))
			{
				result = default(global::Torverex.Scripting.Compatibility.Size3D);
				return false;
			}

			var parts = value.Split(';');
			// Exactly three fields are required; "1;2" or "1;2;3;4" return the default Size3D and
			// false.
			if (parts.Length != 3)
			{
				result = default(global::Torverex.Scripting.Compatibility.Size3D);
				return false;
			}

			double width;
			double height = 0;
			double depth = 0;
			// The three fields are passed to the constructor in the order they were written. Any
			// field that fails to parse rejects the whole entry.
			if (double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out width)
				&& double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out height)
				&& double.TryParse(parts[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out depth))
			{
				result = new global::Torverex.Scripting.Compatibility.Size3D(width, height, depth);
				return true;
			}

			result = default(global::Torverex.Scripting.Compatibility.Size3D);
			return false;
		}
	}
}
