/*
 * Declares the content-model schema for tangential position-mapped effects. The root Class is
 * built on PositionMappedEffect.Class. CreateClass derives a class with an Effect object reference
 * of the caller's type, marked inspectable and timeline represented, followed by the shared Cycles
 * value and FillExterior flag, both inspectable. CreateType accepts only classes derived from
 * Class and returns a TangentialEffectDesignTimeType for them.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// TangentialEffect is a tangential distorted version of an effect.
    /// </summary>
    public static class TangentialEffect
    {
        /// <summary>
        /// CreateClass uses this value as the name of the Effect reference property.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// Root tangential class, built on PositionMappedEffect.Class. CreateType checks against
        /// it.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("Tangential", "Cue/RenderEngine/Effect/PositionMapped/TangentialEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TangentialEffect", PositionMappedEffect.Class, null);

        /// <summary>
        /// Defaults to 0. No value range is attached to it in CreateClass.
        /// </summary>
        public static readonly DoublePropertyDescriptor PropertyCycles =
            new DoublePropertyDescriptor("Cycles",
                        ContentObjectPropertyAccess.All, 0,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TangentialEffect.Cycles", null);

        /// <summary>
        /// Defaults to true. This descriptor is separate from the SpiralEffect and PolygonEffect
        /// descriptors of the same names.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFillExterior =
            new BoolPropertyDescriptor("FillExterior", ContentObjectPropertyAccess.All, true,
                "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TangentialEffect.FillExterior", null);

        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            // The property array order is Effect, Cycles, FillExterior. Only Effect gets the
            // timeline attribute.
            return new ContentClass(name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TangentialEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TangentialEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyCycles.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyFillExterior.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                });
        }

        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // Rejects classes outside the Class hierarchy with ArgumentException, so
            // TangentialEffectDesignTimeType only receives tangential classes.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of TangentialEffect", "contentClass");
            }

            return new TangentialEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
