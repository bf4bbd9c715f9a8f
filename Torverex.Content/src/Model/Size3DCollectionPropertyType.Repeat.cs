/*
 * Defines the single collection property type for Size3D values, named "3D Size Collection", which
 * is reached through Size3DCollectionProperty.Type. Its design-time factory builds a
 * Size3DCollectionDesignTimeProperty, which reads and writes each entry as three
 * semicolon-separated numbers.
 */
namespace Torverex.Content.Model
{
	internal sealed class Size3DCollectionPropertyType : CollectionPropertyType<global::Torverex.Scripting.Compatibility.Size3D>
	{
		private Size3DCollectionPropertyType(string name) : base(name)
		{
		}

		public static readonly Size3DCollectionPropertyType Instance = new Size3DCollectionPropertyType("3D Size Collection");

		protected override DesignTimeProperty<CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size3D>> CreateDesignTimeInstance(DesignTimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size3D>, CollectionPropertyValue<global::Torverex.Scripting.Compatibility.Size3D>> description)
		{
			return new Size3DCollectionDesignTimeProperty(owner, description);
		}
	}
}
