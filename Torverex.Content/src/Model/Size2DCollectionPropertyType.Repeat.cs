/*
 * Defines the single collection property type for Size2D values, named "2D Size Collection", which
 * is reached through Size2DCollectionProperty.Type. Its design-time factory builds a
 * Size2DCollectionDesignTimeProperty, which handles the "width;height" string form of each entry.
 */
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model
{
	internal sealed class Size2DCollectionPropertyType : CollectionPropertyType<global::Torverex.Scripting.Compatibility.Size2D>
	{
		private Size2DCollectionPropertyType(string name) : base(name)
		{
		}

		public static readonly Size2DCollectionPropertyType Instance = new Size2DCollectionPropertyType("2D Size Collection");

		protected override DesignTimeProperty<CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D>, CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size2D>> description)
		{
			return new Size2DCollectionDesignTimeProperty(owner, description);
		}
	}
}
