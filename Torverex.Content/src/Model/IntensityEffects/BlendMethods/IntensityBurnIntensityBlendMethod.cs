/*
 * One object type under IntensityEffectContentClasses.BlendMode, with identifier and name read
 * from the string table.
 */
namespace Torverex.Content.Model.IntensityEffects.BlendMethods
{
	public static class IntensityBurnIntensityBlendMethod
	{
		public static readonly ContentObjectType Type = new ContentObjectType(Resources.StringTable.Get(59139), Resources.StringTable.Get(59148), IntensityEffectContentClasses.BlendMode);
	}
}
