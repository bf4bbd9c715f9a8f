/*
 * Defines the 3D Vector Collection property type, whose design-time properties store each Vector3D
 * element as semicolon-separated text.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Vector3DCollectionPropertyType : CollectionPropertyType<Vector3D>
{
	public static readonly Vector3DCollectionPropertyType Instance = new Vector3DCollectionPropertyType("3D Vector Collection");

	private Vector3DCollectionPropertyType(string name)
		: base(name)
	{
	}

	/// <summary>
	/// Only the design-time factory is overridden in this class.
	/// </summary>
	protected override DesignTimeProperty<CollectionPropertyValue<Vector3D>> CreateDesignTimeInstance(
		DesignTimeContentObject owner,
		ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector3D>, CollectionPropertyValue<Vector3D>> description)
	{
		return new Vector3DCollectionDesignTimeProperty(owner, description);
	}
}
