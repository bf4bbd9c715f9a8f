namespace Torverex.Content.Model
{
	using System;
	using System.Globalization;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Provides the type of a <see cref="Vector3D"/> collection property.
	/// </summary>
	internal static class Vector3DCollectionProperty
	{
		/// <summary>
		/// The type of a <see cref="Vector3D"/> collection property.
		/// </summary>
		public static readonly CollectionPropertyType<Vector3D> Type = Vector3DCollectionPropertyType.Instance;
	}

	/// <summary>
	/// The type class of a <see cref="Vector3D"/> property.
	/// </summary>
	internal sealed class Vector3DCollectionPropertyType : CollectionPropertyType<Vector3D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3DCollectionPropertyType"/> class.
		/// </summary>
		Vector3DCollectionPropertyType() : base(Resources.Vector3DCollectionPropertyTypeIdentifier) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly Vector3DCollectionPropertyType Instance = new Vector3DCollectionPropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<CollectionPropertyValue<Vector3D>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector3D>, CollectionPropertyValue<Vector3D>> description)
		{
			return new Vector3DCollectionPropertyDesignTime(owner, description);
		}
	}

	/// <summary>
	/// A design time <see cref="Vector3D"/> property.
	/// </summary>
	internal sealed class Vector3DCollectionPropertyDesignTime : CollectionDesignTimeProperty<Vector3D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3DCollectionPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal Vector3DCollectionPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector3D>, CollectionPropertyValue<Vector3D>> description)
			: base(owner, description)
		{
		}

		/// <summary>
		/// Gets the persistent string value of the given value.
		/// </summary>
		/// <param name="value">The value to persist as a string.</param>
		/// <param name="result">The resulting string value.</param>
		/// <returns>True if the conversion succeeded, false otherwise.</returns>
		protected override bool GetPersistentCollectionValue(Vector3D value, out String result)
		{
			// Each vector becomes "X;Y;Z" in invariant culture; for example (1, 2.5, -3) becomes
			// "1;2.5;-3", readable under any current culture.
			result = value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture) + ";" + value.Z.ToString(CultureInfo.InvariantCulture);
			return true;
		}

		/// <summary>
		/// Reads a collection item from its persistent string value.
		/// </summary>
		/// <param name="value">The value to read a <see cref="Vector3D"/> from.</param>
		/// <param name="result">The read <see cref="Vector3D"/>.</param>
		/// <returns>True if the value could be read, false otherwise.</returns>
		protected override bool ReadPersistentCollectionValue(String value, out Vector3D result)
		{
			// Null or empty text gives false and a default vector, so an empty entry never becomes
			// a zero vector that counts as read.
			if (String.IsNullOrEmpty(value))
			{
				result = default(Vector3D);
				return false;
			}
			var parts = value.Split(';');
			// Exactly three parts are required; a two part Vector2D entry such as "1;2" is
			// rejected here.
			if (parts.Length != 3)
			{
				result = default(Vector3D);
				return false;
			}

			// Only x is left unassigned because it is always written by the first TryParse; y and
			// z start at zero because the short circuit may skip their parse.
			double x, y = 0.0d, z = 0.0d;
			if (Double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x)
				&& Double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y)
				&& Double.TryParse(parts[2], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out z))
			{
				result = new Vector3D(x, y, z);
				return true;
			}

			// Any part that fails to parse discards the partly read values and reports failure
			// with a default vector.
			result = default(Vector3D);
			return false;
		}
	}

	/// <summary>
	/// A design time <see cref="Vector3D"/> property.
	/// </summary>
	internal sealed class Vector3DPropertyDesignTime : DesignTimeProperty<Vector3D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3DPropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal Vector3DPropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<Vector3D, Vector3D> description)
			: base(owner, description, description.InitialValue)
		{ }
	}
}
