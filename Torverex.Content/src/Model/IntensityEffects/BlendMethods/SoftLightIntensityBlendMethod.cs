/*
 * One object type under IntensityEffectContentClasses.BlendMode, with identifier and name read
 * from the string table.
 */
namespace Torverex.Content.Model.IntensityEffects.BlendMethods
{
	public static class SoftLightIntensityBlendMethod
	{
		public static readonly ContentObjectType Type = new ContentObjectType(Resources.StringTable.Get(49136), Resources.StringTable.Get(59492), IntensityEffectContentClasses.BlendMode);
	}
}
