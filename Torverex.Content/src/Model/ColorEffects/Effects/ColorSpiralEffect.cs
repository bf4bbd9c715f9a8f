/*
 * Registers the spiral color effect: a 2D render effect class from SpiralEffect.CreateClass that
 * takes a 1D render effect as input, and a content object type built on that class.
 */
using System;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.ColorEffects.Effects
{
	public static class ColorSpiralEffect
	{
		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		static ColorSpiralEffect()
		{
			Class = SpiralEffect.CreateClass(
				"Spiral",
				"Spiral Color Effect",
				ObjectIcons.Spiral,
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect1D);

			Type = SpiralEffect.CreateType("Spiral", "Spiral Color Effect", Class);
		}
	}
}
