using System;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class RectangleIntensityEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        static RectangleIntensityEffect()
        {
			// Rectangle maps a 1D render effect onto a 2D surface.
			Class = RectangleEffect.CreateClass(
                name: "RectangleIntensityEffect",
                identifier: "RectangleIntensityEffect",
                description: ContentClassDescriptions.RectangleIntensityEffect,
                baseClass: IntensityEffectContentClasses.RenderEffect2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect1D
            );
			
            Type = RectangleEffect.CreateType(       
                name: "RectangleIntensityEffect",
                identifier: "RectangleIntensityEffect", 
                contentClass: Class
       		);
        }
	}
}
