/*
 * Defines the flip intensity effect as a 2D render effect, built through FlipEffect, whose effect
 * slot takes another 2D render effect. The static constructor fills Class first, since
 * FlipEffect.CreateType needs that finished class to make Type.
 */
using System;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class FlipIntensityEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        static FlipIntensityEffect()
        {
			Class = FlipEffect.CreateClass(
                name: "FlipIntensityEffect",
                identifier: "FlipIntensityEffect",
                description: ContentClassDescriptions.FlipIntensityEffect,
                baseClass: IntensityEffectContentClasses.RenderEffect2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect2D
            );
			
            Type = FlipEffect.CreateType(       
                name: "FlipIntensityEffect",
                identifier: "FlipIntensityEffect", 
                contentClass: Class
       		);
        }
	}
}
