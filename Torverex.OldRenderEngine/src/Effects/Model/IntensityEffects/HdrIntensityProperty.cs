/*
 * Holds one shared ValueTypePropertyType instance for HdrIntensity. HdrIntensityPropertyDescriptor
 * passes this instance to its base constructor for every descriptor it creates.
 */
using System;
using System.ComponentModel.Design;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects
{
    public static class HdrIntensityProperty
    {
        public static readonly ValueTypePropertyType<HdrIntensity> Type = new ValueTypePropertyType<HdrIntensity>();
    }
}
