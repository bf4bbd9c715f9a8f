/*
 * Registers the clipping color effect: a 2D render effect class from ClippingEffect.CreateClass
 * whose input is itself a 2D render effect, and the content object type built from that class.
 */
using System;

using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.ColorEffects.Effects
{
	public static class ClippingColorEffect
	{
		public static readonly ContentClass Class;
		public static readonly ContentObjectType Type;

		static ClippingColorEffect()
		{
			Class = ClippingEffect.CreateClass(
				"Clipping",
				"Clipping Color Effect",
				ObjectIcons.Clipping,
				ColorEffectContentClasses.RenderEffect2D,
				ColorEffectPropertyTypes.RenderEffect2D);

			Type = ClippingEffect.CreateType("Clipping", "Clipping Color Effect", Class);
		}
	}
}
