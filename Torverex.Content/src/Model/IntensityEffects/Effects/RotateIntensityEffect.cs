using System;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class RotateIntensityEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        static RotateIntensityEffect()
        {
			// Rotate transforms a 2D effect within a 2D surface.
			Class = RotateEffect.CreateClass(
                name: "RotateIntensityEffect",
                identifier: "RotateIntensityEffect",
                description: ContentClassDescriptions.RotateIntensityEffect,
                baseClass: IntensityEffectContentClasses.RenderEffect2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect2D
            );
			
            Type = RotateEffect.CreateType(       
                name: "RotateIntensityEffect",
                identifier: "RotateIntensityEffect", 
                contentClass: Class
       		);
        }
	}
}
