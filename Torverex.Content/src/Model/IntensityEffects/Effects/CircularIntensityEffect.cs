/*
 * Defines the circular intensity effect as a 2D render effect, built through CircularEffect, whose
 * effect slot takes a 1D render effect. The static constructor fills Class first, since
 * CircularEffect.CreateType needs that finished class to make Type.
 */
using System;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class CircularIntensityEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        static CircularIntensityEffect()
        {
			Class = CircularEffect.CreateClass(
                name: "CircularIntensityEffect",
                identifier: "CircularIntensityEffect",
                description: ContentClassDescriptions.CircularIntensityEffect,
                baseClass: IntensityEffectContentClasses.RenderEffect2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect1D
            );
			
            Type = CircularEffect.CreateType(       
                name: "CircularIntensityEffect",
                identifier: "CircularIntensityEffect", 
                contentClass: Class
       		);
        }
	}
}
