/*
 * Exposes the shared float property type through one static field.
 */
namespace Torverex.Content.Model
{
	public static class FloatProperty
	{
		public static readonly ValueTypePropertyType<float> Type = FloatPropertyType.Instance;
	}
}
