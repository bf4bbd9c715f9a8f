/*
 * Declares the content-model schema for circular position-mapped effects. CreateClass builds a
 * descendant of Class whose property list holds an Effect object reference, typed by the caller's
 * effectPropertyType and marked inspectable and timeline represented, plus the shared FillExterior
 * flag. CreateType accepts only classes that are a kind of Class and wraps them in
 * CircularEffectDesignTimeType. A class from CreateClass is therefore valid input for CreateType.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// CircularEffect is a circular distorted version of an efect.
    /// </summary>
    public static class CircularEffect
    {
        /// <summary>
        /// CreateClass uses this value as the name of the Effect reference property. Code that
        /// finds that property by name should use this field.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// Root circular class, built on PositionMappedEffect.Class. CreateType tests incoming
        /// classes against it.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("Circular", "Cue/RenderEngine/Effect/PositionMapped/CircularEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.CircularEffect", PositionMappedEffect.Class, null);

        /// <summary>
        /// Defaults to true. AddAttributes is called on this same static instance each time
        /// CreateClass runs.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFillExterior =
            new BoolPropertyDescriptor("FillExterior", ContentObjectPropertyAccess.All, true, "Components.Effect.RenderEngine.Effect.PositionMappedEffects.CircularEffect.FillExterior", null);

        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            return new ContentClass(name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.CircularEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.CircularEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyFillExterior.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                });
        }

        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // Classes not descended from Class are rejected with ArgumentException before any
            // design-time type is built.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of CircularEffect", "contentClass");
            }

            return new CircularEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
