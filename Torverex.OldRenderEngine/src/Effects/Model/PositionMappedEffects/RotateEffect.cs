/*
 * Declares the content-model schema for rotate effects. The schema has a root Class, a shared
 * Angle descriptor and two factories. CreateClass builds a class derived from Class with an Effect
 * object reference of the caller's type, marked inspectable and timeline represented, and the
 * inspectable Angle. CreateType accepts only classes that are a kind of Class and wraps them in
 * RotateEffectDesignTimeType.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// RotateEffect is a rotated version of an effect.
    /// </summary>
    public static class RotateEffect
    {
        /// <summary>
        /// This is the name given to the Effect reference property in CreateClass.
        /// </summary>
        public static readonly string PropertyNameEffect = "Effect";
        /// <summary>
        /// This root class gets null in the position where CircularEffect.Class gets
        /// PositionMappedEffect.Class.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass("Rotate", "Cue/RenderEngine/Effect/PositionMapped/RotateEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RotateEffect", null, null);

        /// <summary>
        /// Defaults to Math.PI/4, about 0.785. It uses the single-name descriptor constructor,
        /// without a separate display name.
        /// </summary>
        public static readonly AnglePropertyDescriptor PropertyAngle =
            new AnglePropertyDescriptor("Angle",
                ContentObjectPropertyAccess.All, Math.PI/4, "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RotateEffect.Angle", null);

        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            // Angle gets only the inspectable attribute. Effect gets both the inspectable and the
            // timeline attributes.
            return new ContentClass(name, identifier, description,Class, baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RotateEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.RotateEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyAngle.AddAttributes(new ContentObjectPropertyInspectableAttribute()),
                });
        }

        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // Stops with ArgumentException for a class not derived from Class.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of RotateEffect", "contentClass");
            }

            return new RotateEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
