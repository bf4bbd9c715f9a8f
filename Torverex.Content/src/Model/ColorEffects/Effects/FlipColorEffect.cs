/*
 * Registers the Y-axis flip color effect: a 2D render effect class from FlipEffect.CreateClass
 * whose input is a 2D render effect, plus its content object type.
 */
using System;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.ColorEffects.Effects
{
	public static class FlipColorEffect
	{
		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		static FlipColorEffect()
		{
			Class = FlipEffect.CreateClass(
				"Flip",
				"Y-Axis Flip Color Effect",
				ObjectIcons.Flip,
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect2D);

			Type = FlipEffect.CreateType("Flip", "Y-Axis Flip Color Effect", Class);
		}
	}
}
