/*
 * Builds, through TangentialEffect, a 2D intensity class taking
 * IntensityEffectPropertyTypes.RenderEffect1D as property type, then its object type.
 */
using static Torverex.Content.Resources;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class TangentialIntensityEffect
	{
		public static readonly ContentClass Class;

		public static readonly ContentObjectType Type;

		static TangentialIntensityEffect()
		{
			// Class is assigned first; the type below reuses its identifier and name.
			Class = TangentialEffect.CreateClass(StringTable.Get(57680), StringTable.Get(57735), ClassDescriptions.LO, IntensityEffectContentClasses.RenderEffect2D, IntensityEffectPropertyTypes.RenderEffect1D);

			Type = TangentialEffect.CreateType(StringTable.Get(57680), StringTable.Get(57735), Class);
		}
	}
}
