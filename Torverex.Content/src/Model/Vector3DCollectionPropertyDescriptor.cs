namespace Torverex.Content.Model
{
	using System;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// A class that describes a <see cref="Vector3D"/> property.
	/// </summary>
	[Serializable]
	public sealed class Vector3DCollectionPropertyDescriptor : ValueTypePropertyDescriptor<CollectionPropertyValue<Vector3D>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3DCollectionPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="identifier">The string identifier of the property.</param>
		/// <param name="displayName">The display name of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Vector3DCollectionPropertyDescriptor(String identifier, String displayName, ContentObjectPropertyAccess access, CollectionPropertyValue<Vector3D> initialValue = null, String description = null, String category = null)
			: base(identifier, displayName, Vector3DCollectionProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Vector3DCollectionPropertyDescriptor"/> class.
		/// </summary>
		/// <param name="name">The string identifier of the property.</param>
		/// <param name="access">The access modifier of the property.</param>
		/// <param name="initialValue">The default value of this property.</param>
		/// <param name="description">The displayed description of this property.</param>
		/// <param name="category">The category of the property.</param>
		public Vector3DCollectionPropertyDescriptor(String name, ContentObjectPropertyAccess access, CollectionPropertyValue<Vector3D> initialValue = null, String description = null, String category = null)
			: base(name, Vector3DCollectionProperty.Type, initialValue, access, description, category)
		{
			// Nothing to do
		}
	}
}
