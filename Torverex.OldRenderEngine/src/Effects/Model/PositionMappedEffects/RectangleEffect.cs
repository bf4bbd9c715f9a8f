/*
 * Declares the content-model schema for rectangular position-mapped effects. The root Class is
 * built on PositionMappedEffect.Class, and the static Rotation and FillExterior descriptors are
 * shared by every derived class. CreateClass pairs an Effect object reference of the caller's
 * type, marked inspectable and timeline represented, with those two inspectable properties.
 * CreateType checks that the class descends from Class before returning a
 * RectangleEffectDesignTimeType.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// RectangleEffect is a rectangularly distorted version of an effect.
    /// </summary>
    public static class RectangleEffect
    {
        /// <summary>
        /// CreateClass uses this value as the name of the Effect reference property.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// Starts at 0. CreateClass attaches no value range to it.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyRotation =
            new AnglePropertyDescriptor("Rotation", "Rotation",
                                        ContentObjectPropertyAccess.All, 0, "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RectangleEffect.Rotation", null);

        /// <summary>
        /// Defaults to true. Like Rotation, it passes the same text as both identifier and display
        /// name.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFillExterior =
            new BoolPropertyDescriptor("FillExterior", "FillExterior",
                                        ContentObjectPropertyAccess.All, true, "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RectangleEffect.FillExterior", null);

        /// <summary>
        /// Root rectangle class, built on PositionMappedEffect.Class. CreateType tests against it.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("Rectangle", "Cue/RenderEngine/Effect/PositionMapped/RectangleEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RectangleEffect", PositionMappedEffect.Class, null);

        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            // The properties are listed as Effect, Rotation, FillExterior, and only Effect gets
            // the timeline attribute in addition to the inspectable one.
            return new ContentClass(name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RectangleEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RectangleEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyRotation.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyFillExterior.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                });
        }

        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // A class outside the Class hierarchy causes ArgumentException, so a
            // RectangleEffectDesignTimeType is only built for rectangle classes.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of RectangleEffect", "contentClass");
            }

            return new RectangleEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
