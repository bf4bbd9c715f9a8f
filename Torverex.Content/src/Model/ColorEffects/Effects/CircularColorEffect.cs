/*
 * Registers the circular color effect: a 2D render effect class, built through
 * CircularEffect.CreateClass, whose input slot takes a 1D render effect, plus one content object
 * type that shares the Circular identifier.
 */
using System;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.ColorEffects.Effects
{
	public static class CircularColorEffect
	{
		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		static CircularColorEffect()
		{
			Class = CircularEffect.CreateClass(
				"Circular",
				"Circular Color Effect",
				ObjectIcons.Circular,
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect1D);

			Type = CircularEffect.CreateType("Circular", "Circular Color Effect", Class);
		}
	}
}
