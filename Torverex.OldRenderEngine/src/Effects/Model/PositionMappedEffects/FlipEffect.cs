/*
 * Declares the content-model schema for flip effects. The schema has a root Class, two boolean
 * flag descriptors and two factories. CreateClass derives a class from Class that has three
 * properties: an Effect object reference of the caller's type, marked inspectable and timeline
 * represented, and the two inspectable flip flags. CreateType checks that a class descends from
 * Class and then wraps it in FlipEffectDesignTimeType.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// FlipEffect is a distorted version of an effect in which the input is flippped.
    /// </summary>
    public static class FlipEffect
    {
        /// <summary>
        /// This is the name CreateClass gives the Effect reference property.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// This root class gets null in the position where CircularEffect.Class gets
        /// PositionMappedEffect.Class.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("Flip", "Cue/RenderEngine/Effect/PositionMapped/FlipEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.FlipEffect", null, null);

        /// <summary>
        /// Defaults to false. AddAttributes is called on this shared static instance by every
        /// CreateClass call.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFlipHorizontally =
            new BoolPropertyDescriptor("FlipHorizontally", ContentObjectPropertyAccess.All, false,
                "Components.Effect.RenderEngine.Effect.PositionMappedEffects.FlipEffect.FlipHorizontally", null);

        /// <summary>
        /// Defaults to false, like FlipHorizontally. The two flags are separate descriptors.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFlipVertically =
            new BoolPropertyDescriptor("FlipVertically", ContentObjectPropertyAccess.All, false,
                "Components.Effect.RenderEngine.Effect.PositionMappedEffects.FlipEffect.FlipVertically", null);

        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            // The properties are listed as Effect, FlipHorizontally, FlipVertically. All three get
            // the inspectable attribute, and only Effect also gets the timeline attribute.
            return new ContentClass(name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.FlipEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.FlipEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyFlipHorizontally.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyFlipVertically.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                });
        }

        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // Any class outside the Class hierarchy is refused with ArgumentException, so
            // FlipEffectDesignTimeType only receives flip classes.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of FlipEffect", "contentClass");
            }

            return new FlipEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
