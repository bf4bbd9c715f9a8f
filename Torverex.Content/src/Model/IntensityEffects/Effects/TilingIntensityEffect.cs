/*
 * Builds, through TilingEffect, a 2D intensity class taking
 * IntensityEffectPropertyTypes.RenderEffect2D as property type, then its object type.
 */
using static Torverex.Content.Resources;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class TilingIntensityEffect
	{
		public static readonly ContentClass Class;

		public static readonly ContentObjectType Type;

		static TilingIntensityEffect()
		{
			// Class is assigned first; the type below reuses its identifier and name.
			Class = TilingEffect.CreateClass(StringTable.Get(57786), StringTable.Get(57833), ClassDescriptions.AO, IntensityEffectContentClasses.RenderEffect2D, IntensityEffectPropertyTypes.RenderEffect2D);

			Type = TilingEffect.CreateType(StringTable.Get(57786), StringTable.Get(57833), Class);
		}
	}
}
