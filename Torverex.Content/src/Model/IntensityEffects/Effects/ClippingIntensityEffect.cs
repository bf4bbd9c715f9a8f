/*
 * Defines the clipping intensity effect as a 2D render effect, built through ClippingEffect, whose
 * effect slot takes another 2D render effect. The static constructor fills Class first, since
 * ClippingEffect.CreateType needs that finished class to make Type.
 */
using System;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class ClippingIntensityEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        static ClippingIntensityEffect()
        {
			Class = ClippingEffect.CreateClass(
                name: "ClippingIntensityEffect",
                identifier: "ClippingIntensityEffect",
                description: ContentClassDescriptions.ClippingIntensityEffect,
                baseClass: IntensityEffectContentClasses.RenderEffect2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect2D
            );
			
            Type = ClippingEffect.CreateType(       
                name: "ClippingIntensityEffect",
                identifier: "ClippingIntensityEffect", 
                contentClass: Class
       		);
        }
	}
}
