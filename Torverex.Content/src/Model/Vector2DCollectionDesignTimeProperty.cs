/*
 * Holds a collection of Vector2D values for a design-time content object and turns each element
 * into text and back as "x;y" in the invariant culture. The base collection property calls the two
 * overrides per element; a false return marks a value that could not be converted.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Torverex.Scripting.Compatibility;
using log4net;

namespace Torverex.Content.Model;

[DebuggerDisplay("{ToString()}")]
internal sealed class Vector2DCollectionDesignTimeProperty :
	CollectionDesignTimeProperty<Vector2D>
{
	internal Vector2DCollectionDesignTimeProperty(
		DesignTimeContentObject owner,
		ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector2D>, CollectionPropertyValue<Vector2D>> description)
		: base(owner, description)
	{
	}

	/// <summary>
	/// Invariant culture keeps the decimal point a dot, so (1.5, -2) becomes "1.5;-2" on any
	/// machine.
	/// </summary>
	protected override bool GetPersistentCollectionValue(Vector2D value, out string result)
	{
		result = value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture);
		return true;
	}

	protected override bool ReadPersistentCollectionValue(string value, out Vector2D result)
	{
		// Null or empty text yields no vector.
		if (string.IsNullOrEmpty(value))
		{
			result = default(Vector2D);
			return false;
		}

		string[] parts = value.Split(new char[] { ';' });
		// Exactly two fields are required; "1;2;3" and "1" both fail.
		if (parts.Length != 2)
		{
			result = default(Vector2D);
			return false;
		}

		double x;
		// The invariant group separator is a comma, so "1,000.5;2" parses x as 1000.5; exponents
		// such as "1e3" are also accepted.
		if (!double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x))
		{
			result = default(Vector2D);
			return false;
		}

		double y = 0.0;
		if (!double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y))
		{
			result = default(Vector2D);
			return false;
		}

		result = new Vector2D(x, y);
		return true;
	}
}
