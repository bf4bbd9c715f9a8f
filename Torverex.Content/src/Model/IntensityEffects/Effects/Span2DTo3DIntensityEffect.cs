/*
 * Builds, through Span2DTo3DEffect, a 3D intensity class taking
 * IntensityEffectPropertyTypes.RenderEffect2D as property type, then its object type.
 */
using static Torverex.Content.Resources;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class Span2DTo3DIntensityEffect
	{
		public static readonly ContentClass Class;

		public static readonly ContentObjectType Type;

		static Span2DTo3DIntensityEffect()
		{
			// Class is assigned first because CreateType receives it.
			Class = Span2DTo3DEffect.CreateClass(StringTable.Get(57557), StringTable.Get(57574), ClassDescriptions.MY, IntensityEffectContentClasses.RenderEffect3D, IntensityEffectPropertyTypes.RenderEffect2D);

			Type = Span2DTo3DEffect.CreateType(StringTable.Get(57557), StringTable.Get(57625), Class);
		}
	}
}
