/*
 * Builds, through Span1DTo2DEffect, a 2D intensity class taking
 * IntensityEffectPropertyTypes.RenderEffect1D as property type, then its object type.
 */
using static Torverex.Content.Resources;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class Span1DTo2DIntensityEffect
	{
		public static readonly ContentClass Class;

		public static readonly ContentObjectType Type;

		static Span1DTo2DIntensityEffect()
		{
			// Class is assigned first because CreateType receives it.
			Class = Span1DTo2DEffect.CreateClass(StringTable.Get(57434), StringTable.Get(57451), ClassDescriptions.HO, IntensityEffectContentClasses.RenderEffect2D, IntensityEffectPropertyTypes.RenderEffect1D);

			Type = Span1DTo2DEffect.CreateType(StringTable.Get(57434), StringTable.Get(57502), Class);
		}
	}
}
