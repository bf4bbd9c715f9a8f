namespace Torverex.Content.Model
{
	using System;

	/// <summary>
	/// A class that describes a string property.
	/// </summary>
	[Serializable]
	public sealed class StringPropertyDescriptor : ValueTypePropertyDescriptor<String>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public StringPropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, String initialValue = null, String description = null, String category = null) : base(identifier, displayName, StringProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public StringPropertyDescriptor(String name, ContentObjectPropertyAccess access, String initialValue = null, String description = null, String category = null) : base(name, StringProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}
}
