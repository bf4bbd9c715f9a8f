/*
 * Holds one ContentObjectType whose class is BlendMode; identifier and name come from the string
 * table.
 */
namespace Torverex.Content.Model.IntensityEffects.BlendMethods
{
	public static class OverlayIntensityBlendMethod
	{
		public static readonly ContentObjectType Type = new ContentObjectType(Resources.StringTable.Get(48906), Resources.StringTable.Get(59394), IntensityEffectContentClasses.BlendMode);
	}
}
