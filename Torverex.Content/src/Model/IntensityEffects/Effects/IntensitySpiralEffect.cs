using System;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class IntensitySpiralEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        static IntensitySpiralEffect()
        {
			// Spiral maps a 1D render effect onto a 2D surface.
			Class = SpiralEffect.CreateClass(
                name: "IntensitySpiralEffect",
                identifier: "IntensitySpiralEffect",
                description: ContentClassDescriptions.IntensitySpiralEffect,
                baseClass: IntensityEffectContentClasses.RenderEffect2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect1D
            );
			
            Type = SpiralEffect.CreateType(       
                name: "IntensitySpiralEffect",
                identifier: "IntensitySpiralEffect", 
                contentClass: Class
       		);
        }
	}
}
