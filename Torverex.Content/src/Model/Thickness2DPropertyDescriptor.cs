namespace Torverex.Content.Model
{
	using System;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// A class that describes a <see cref="Thickness2D"/> property.
	/// </summary>
	[Serializable]
	public sealed class Thickness2DPropertyDescriptor : ValueTypePropertyDescriptor<Thickness2D>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Thickness2DPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Thickness2DPropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, Thickness2D initialValue = default(Thickness2D), String description = null, String category = null) : base(identifier, displayName, Thickness2DProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Thickness2DPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Thickness2DPropertyDescriptor(String name, ContentObjectPropertyAccess access, Thickness2D initialValue = default(Thickness2D), String description = null, String category = null) : base(name, Thickness2DProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}
}
