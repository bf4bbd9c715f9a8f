/*
 * Exposes the shared font-family string property type through one static field.
 */
namespace Torverex.Content.Model
{
	public static class FontFamilyStringProperty
	{
		public static readonly ValueTypePropertyType<string> Type = FontFamilyStringPropertyType.Instance;
	}
}
