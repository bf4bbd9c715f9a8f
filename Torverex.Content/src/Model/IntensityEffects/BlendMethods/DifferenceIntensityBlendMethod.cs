/*
 * One ContentObjectType in the BlendMode class; it adds no properties and no behaviour of its own.
 */
namespace Torverex.Content.Model.IntensityEffects.BlendMethods
{
	public static class DifferenceIntensityBlendMethod
	{
		public static readonly ContentObjectType Type = new ContentObjectType(Resources.StringTable.Get(48502), Resources.StringTable.Get(58931), IntensityEffectContentClasses.BlendMode);
	}
}
