/*
 * Exposes one shared enum property type for RatioUsages values, created with the name
 * "RatioUsage".
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    public static class RatioUsagesType
    {
        public static readonly EnumPropertyType<RatioUsages> Type =
            new EnumPropertyType<RatioUsages>("RatioUsage");
    }
}
