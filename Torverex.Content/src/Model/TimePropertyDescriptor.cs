namespace Torverex.Content.Model
{
	using System;

	/// <summary>
	/// A class that describes a <see cref="Int64"/> property.
	/// </summary>
	[Serializable]
	public sealed class TimePropertyDescriptor : ValueTypePropertyDescriptor<Int64>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TimePropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public TimePropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, Int64 initialValue = default(Int64), String description = null, String category = null) : base(identifier, displayName, TimeProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TimePropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public TimePropertyDescriptor(String name, ContentObjectPropertyAccess access, Int64 initialValue = default(Int64), String description = null, String category = null) : base(name, TimeProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}
}
