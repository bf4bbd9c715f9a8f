namespace Torverex.Content.Model
{
	using System;
	using Torverex.Base.Data.Serialization;

	/// <summary>
	/// A class that describes an <see cref="UInt64"/> property.
	/// </summary>
	[Serializable]
	internal sealed class ULongPropertyDescriptor : ValueTypePropertyDescriptor<UInt64>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ULongPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public ULongPropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, UInt64 initialValue = default(UInt64), String description = null, String category = null)
			: base(identifier, displayName, ULongProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ULongPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public ULongPropertyDescriptor(String name, ContentObjectPropertyAccess access, UInt64 initialValue = default(UInt64), String description = null, String category = null)
			: base(name, ULongProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}

	/// <summary>
	/// A class that describes an <see cref="UInt16"/> property.
	/// </summary>
	[Serializable]
	internal sealed class UShortPropertyDescriptor : ValueTypePropertyDescriptor<UInt16>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UShortPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public UShortPropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, UInt16 initialValue = default(UInt16), String description = null, String category = null)
			: base(identifier, displayName, UShortProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UShortPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public UShortPropertyDescriptor(String name, ContentObjectPropertyAccess access, UInt16 initialValue = default(UInt16), String description = null, String category = null)
			: base(name, UShortProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}
}
