namespace Torverex.Content.Model
{
	using System;
	using System.Globalization;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Provides the type of a <see cref="Vector2D"/> collection property.
	/// </summary>
	internal static class Vector2DSingleProperty
	{
		/// <summary>
		/// The type of a <see cref="Vector2D"/> collection property.
		/// </summary>
		public static readonly CollectionPropertyType<Vector2D> Type = Vector2DSinglePropertyType.Instance;
	}

	/// <summary>
	/// A class that describes a <see cref="Vector2D"/> collection property.
	/// </summary>
	internal sealed class Vector2DSinglePropertyDescriptor : ValueTypePropertyDescriptor<CollectionPropertyValue<Vector2D>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DSinglePropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Vector2DSinglePropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, CollectionPropertyValue<Vector2D> initialValue = null, String description = null, String category = null)
			: base(identifier, displayName, Vector2DSingleProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DSinglePropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Vector2DSinglePropertyDescriptor(String name, ContentObjectPropertyAccess access, CollectionPropertyValue<Vector2D> initialValue = null, String description = null, String category = null)
			: base(name, Vector2DSingleProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}

	/// <summary>
	/// The type class of a <see cref="Vector2D"/> property.
	/// </summary>
	internal sealed class Vector2DSinglePropertyType : CollectionPropertyType<Vector2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DSinglePropertyType"/> class.
		/// </summary>
		Vector2DSinglePropertyType() : base(Resources.Vector2DSinglePropertyTypeIdentifier) { }

		/// <summary>
		/// A reference onto the one existing instance of this class.
		/// </summary>
		public static readonly Vector2DSinglePropertyType Instance = new Vector2DSinglePropertyType();

		/// <summary>
		/// Creates an intance of a value type property that is used
		/// in design time state.
		/// </summary>
		/// <param name="owner">The owner, the property belongs to.</param>
		/// <param name="description">The property description.</param>
		/// <returns>The create design time property instance.</returns>
		protected override DesignTimeProperty<CollectionPropertyValue<Vector2D>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector2D>, CollectionPropertyValue<Vector2D>> description)
		{
			// Only a design time instance is created here; the runtime side comes from the
			// CollectionPropertyType base.
			return new Vector2DSinglePropertyDesignTime(owner, description);
		}
	}

	/// <summary>
	/// A design time <see cref="Vector2D"/> property.
	/// </summary>
	internal sealed class Vector2DSinglePropertyDesignTime : CollectionDesignTimeProperty<Vector2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DSinglePropertyDesignTime"/> class.
		/// </summary>
		/// <param name="owner">The owning content object.</param>
		/// <param name="description">The description for this design time property.</param>
		internal Vector2DSinglePropertyDesignTime(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector2D>, CollectionPropertyValue<Vector2D>> description)
			: base(owner, description)
		{
		}

		/// <summary>
		/// Each vector becomes "X;Y" in invariant culture, so a file written under a comma decimal
		/// culture still reads back; for example (1.5, -2) becomes "1.5;-2".
		/// </summary>
		protected override bool GetPersistentCollectionValue(Vector2D value, out String result)
		{
			// The semicolon separator must not appear inside a number; invariant formatting uses a
			// dot for decimals and adds no group separators.
			result = value.X.ToString(CultureInfo.InvariantCulture) + ";" + value.Y.ToString(CultureInfo.InvariantCulture);
			return true;
		}

		/// <summary>
		/// Reverses the "X;Y" format; returns false with a default vector for null, empty, wrongly
		/// split or unparsable text instead of throwing.
		/// </summary>
		protected override bool ReadPersistentCollectionValue(String value, out Vector2D result)
		{
			if (String.IsNullOrEmpty(value))
			{
				result = default(Vector2D);
				return false;
			}
			// Exactly two parts are required, so "1;2;3" or "1" is rejected rather than truncated
			// or padded.
			var parts = value.Split(';');
			if (parts.Length != 2)
			{
				result = default(Vector2D);
				return false;
			}

			// AllowThousands accepts a comma grouping such as "1,000.5"; parsing stops at the
			// first failing part, so y is set up front.
			double x, y = 0.0d;
			if (Double.TryParse(parts[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x)
				&& Double.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y))
			{
				result = new Vector2D(x, y);
				return true;
			}

			result = default(Vector2D);
			return false;
		}
	}

	/// <summary>
	/// A class that describes a <see cref="Vector2D"/> property.
	/// </summary>
	[Serializable]
	public sealed class Vector2DPropertyDescriptor : ValueTypePropertyDescriptor<Vector2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Vector2DPropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, Vector2D initialValue = default(Vector2D), String description = null, String category = null)
			: base(identifier, displayName, Vector2DProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector2DPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Vector2DPropertyDescriptor(String name, ContentObjectPropertyAccess access, Vector2D initialValue = default(Vector2D), String description = null, String category = null)
			: base(name, Vector2DProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}
}
