/*
 * Defines the 2D Vector Collection property type, whose design-time properties store each Vector2D
 * element as semicolon-separated text.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model;

internal sealed class Vector2DCollectionPropertyType : CollectionPropertyType<Vector2D>
{
	public static readonly Vector2DCollectionPropertyType Instance = new Vector2DCollectionPropertyType("2D Vector Collection");

	private Vector2DCollectionPropertyType(string name)
		: base(name)
	{
	}

	/// <summary>
	/// Only the design-time factory is overridden in this class.
	/// </summary>
	protected override DesignTimeProperty<CollectionPropertyValue<Vector2D>> CreateDesignTimeInstance(
		DesignTimeContentObject owner,
		ContentObjectPropertyDescriptor<CollectionPropertyValue<Vector2D>, CollectionPropertyValue<Vector2D>> description)
	{
		return new Vector2DCollectionDesignTimeProperty(owner, description);
	}
}
