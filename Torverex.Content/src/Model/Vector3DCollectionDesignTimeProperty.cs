/*
 * Holds a collection of Vector3D values for a design-time content object and converts each element
 * to and from "x;y;z" text in the invariant culture. The base collection property calls these
 * overrides per element; a false return marks text that is not a valid vector.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Vector3DCollectionDesignTimeProperty :
	CollectionDesignTimeProperty<Vector3D>
{
	internal Vector3DCollectionDesignTimeProperty(
		DesignTimeContentObject owner,
		ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector3D>, CollectionPropertyValue<Vector3D>> description)
		: base(owner, description)
	{
	}

	/// <summary>
	/// For example, (1, 2.5, -3) becomes "1;2.5;-3", with a dot as the decimal separator whatever
	/// the current culture.
	/// </summary>
	protected override bool GetPersistentCollectionValue(Vector3D value, out string result)
	{
		result =
			value.X.ToString(CultureInfo.InvariantCulture) + ";" +
			value.Y.ToString(CultureInfo.InvariantCulture) + ";" +
			value.Z.ToString(CultureInfo.InvariantCulture);
		return true;
	}

	protected override bool ReadPersistentCollectionValue(string value, out Vector3D result)
	{
		// Null or empty text is rejected before splitting.
		if (string.IsNullOrEmpty(value))
		{
			result = default(Vector3D);
			return false;
		}

		string[] parts = value.Split(new char[] { ';' });
		// Exactly three fields are needed; "1;2" fails and so does "1;2;3;4".
		if (parts.Length != 3)
		{
			result = default(Vector3D);
			return false;
		}

		double x;
		// With the invariant culture, AllowThousands lets "1,000" read as 1000 and Float allows
		// signs, exponents and surrounding spaces.
		if (!double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x))
		{
			result = default(Vector3D);
			return false;
		}

		double y = 0.0;
		if (!double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y))
		{
			result = default(Vector3D);
			return false;
		}

		double z = 0.0;
		// A bad third field fails the whole vector, leaving result as default(Vector3D).
		if (!double.TryParse(parts[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z))
		{
			result = default(Vector3D);
			return false;
		}

		result = new Vector3D(x, y, z);
		return true;
	}
}
