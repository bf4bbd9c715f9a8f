using System;
using Torverex.Content.Model.PositionMappedEffects;

namespace Torverex.Content.Model.IntensityEffects.Effects
{
	public static class PolygonIntensityEffect
	{
		public static readonly ContentClass Class;

        public static readonly ContentObjectType Type;

        static PolygonIntensityEffect()
        {
			// Polygon maps a 1D render effect onto a 2D surface.
			Class = PolygonEffect.CreateClass(
                name: "PolygonIntensityEffect",
                identifier: "PolygonIntensityEffect",
                description: ContentClassDescriptions.PolygonIntensityEffect,
                baseClass: IntensityEffectContentClasses.RenderEffect2D,
                effectPropertyType: IntensityEffectPropertyTypes.RenderEffect1D
            );
			
            Type = PolygonEffect.CreateType(       
                name: "PolygonIntensityEffect",
                identifier: "PolygonIntensityEffect", 
                contentClass: Class
       		);
        }
	}
}
