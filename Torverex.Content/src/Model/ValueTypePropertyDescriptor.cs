namespace Torverex.Content.Model
{
	using System;

	/// <summary>
	/// A class that describes a value type property.
	/// </summary>
	/// <typeparam name="TValueType">The value type of the described property.</typeparam>
	/// <remarks>Value type properties do not distinguish between design time value type and runtime value type.
	/// Their value type is called value type.</remarks>
	[Serializable]
	public class ValueTypePropertyDescriptor<TValueType> : ContentObjectPropertyDescriptor<TValueType, TValueType>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ValueTypePropertyDescriptor&lt;TValueType&gt;"/> class.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="type">The type of the property.</param>
		/// <param name="initialValue">The initial value of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="description">The description.</param>
		/// <param name="category">The category.</param>
		public ValueTypePropertyDescriptor(String identifier, String displayName, ValueTypePropertyType<TValueType> type, TValueType initialValue, ContentObjectPropertyAccess access, String description = null, String category = null)
			: base(identifier, displayName, type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueTypePropertyDescriptor&lt;TValueType&gt;"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="type">The type of the property.</param>
		/// <param name="initialValue">The initial value of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="description">The description.</param>
		/// <param name="category">The category.</param>
		public ValueTypePropertyDescriptor(String name, ValueTypePropertyType<TValueType> type, TValueType initialValue, ContentObjectPropertyAccess access, String description = null, String category = null)
			: base(name, type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}
}
