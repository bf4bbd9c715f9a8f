/*
 * Declares the content-model schema for spiral position-mapped effects. The root Class is built on
 * PositionMappedEffect.Class, and the Cycles and Radius double descriptors are static and shared
 * by every derived class. CreateClass combines an Effect object reference of the caller's type,
 * marked inspectable and timeline represented, with those two inspectable values. CreateType
 * refuses classes outside the Class hierarchy and wraps the rest in SpiralEffectDesignTimeType.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// SpiralEffect is a spiral distorted version of an effect.
    /// </summary>
    public static class SpiralEffect
    {
        /// <summary>
        /// This field is not readonly. CreateClass names its Effect property with the literal
        /// "Effect" instead of reading this field, so the two match only while this field keeps
        /// that value.
        /// </summary>
        public static string PropertyNameEffect = "Effect";

        /// <summary>
        /// Defaults to 0. CreateClass attaches no value range to it.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyCycles =
            new DoublePropertyDescriptor("Cycles",
                        ContentObjectPropertyAccess.All, 0,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.SpiralEffect.Cycles", null);

        /// <summary>
        /// Defaults to 1. Like Cycles, it has no range attribute.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyRadius =
            new DoublePropertyDescriptor("Radius",
                        ContentObjectPropertyAccess.All, 1,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.SpiralEffect.Radius", null);

        /// <summary>
        /// Root spiral class, built on PositionMappedEffect.Class.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("Spiral", "Cue/RenderEngine/Effect/PositionMapped/SpiralEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.SpiralEffect", PositionMappedEffect.Class, null);

        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            // The properties are listed as Effect, Cycles, Radius. Both double properties are
            // marked only inspectable.
            return new ContentClass(name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor("Effect",
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.SpiralEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.SpiralEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyCycles.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyRadius.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                });
        }

        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // Throws ArgumentException for a class that is not a kind of Class, before any
            // SpiralEffectDesignTimeType is created.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of SpiralEffect", "contentClass");
            }

            return new SpiralEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
