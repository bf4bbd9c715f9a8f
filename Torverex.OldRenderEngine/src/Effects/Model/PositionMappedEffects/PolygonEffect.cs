/*
 * Declares the content-model schema for polygon position-mapped effects. The side-count, rotation
 * and fill descriptors are static and are shared by every class that CreateClass builds.
 * CreateClass lists an Effect object reference of the caller's type, marked inspectable and
 * timeline represented, followed by those three properties, all inspectable. SideCount is the only
 * one of them given a value range. CreateType accepts only classes derived from Class and returns
 * a PolygonEffectDesignTimeType for them.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// PolygonEffect is a polygon distorted version of an effect.
    /// </summary>
    public static class PolygonEffect
    {
        /// <summary>
        /// The Effect reference property is created under this name.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";

        /// <summary>
        /// Defaults to 3, the lower bound of the 3 to 100 range that CreateClass attaches.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertySideCount =
            new IntPropertyDescriptor("SideCount",
                        "SideCount",
                        ContentObjectPropertyAccess.All, 3, "Components.Effect.RenderEngine.Effect.PositionMappedEffects.PolygonEffect.SideCount", null);

        /// <summary>
        /// Starts at 0. CreateClass attaches no range attribute to it.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyRotation =
            new AnglePropertyDescriptor("Rotation",
                        "Rotation",
                        ContentObjectPropertyAccess.All, 0, "Components.Effect.RenderEngine.Effect.PositionMappedEffects.PolygonEffect.Rotation", null);

        /// <summary>
        /// Defaults to true. This descriptor is separate from the FillExterior descriptors declared
        /// by the other effect classes.
        /// </summary>
        public static readonly BoolPropertyDescriptor PropertyFillExterior =
            new BoolPropertyDescriptor("FillExterior",
                        "FillExterior",
                        ContentObjectPropertyAccess.All, true, "Components.Effect.RenderEngine.Effect.PositionMappedEffects.PolygonEffect.FillExterior", null);



        /// <summary>
        /// Root polygon class, built on PositionMappedEffect.Class.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("Polygon", "Cue/RenderEngine/Effect/PositionMapped/PolygonEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.PolygonEffect", PositionMappedEffect.Class, null);

        /// <summary>
        /// CreateClass creates a descendant class of PolygonEffect.
        /// </summary>
        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            // Passes Class together with the caller's baseClass. The property array holds Effect,
            // SideCount, Rotation and FillExterior, and only SideCount gets
            // ContentObjectPropertyValueRangeAttribute(3, 100).
            return new ContentClass(name, identifier, description, Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.PolygonEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.PolygonEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertySideCount.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(3, 100)),

                    PropertyRotation.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                    PropertyFillExterior.AddAttributes(new ContentObjectPropertyInspectableAttribute()),

                });
        }

        /// <summary>
        /// CreateType creates a type for the specified PolygonEffect class.
        /// </summary>
        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // Rejects any class that is not a kind of Class with ArgumentException naming the
            // contentClass parameter.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of PolygonEffect", "contentClass");
            }
            return new PolygonEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
