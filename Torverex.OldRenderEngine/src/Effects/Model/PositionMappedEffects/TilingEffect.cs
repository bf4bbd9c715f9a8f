/*
 * Declares the content-model schema for tiling effects, which has a root Class, shared Columns and
 * Rows descriptors and two factories. CreateClass derives a class with an Effect object reference
 * of the caller's type, marked inspectable and timeline represented, plus Columns and Rows. Both
 * are inspectable and declared with a range from 1 to int.MaxValue. CreateType checks that a class
 * descends from Class and then wraps it in TilingEffectDesignTimeType.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;

namespace Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects
{
    /// <summary>
    /// TilingEffect is an effect that tiles another effect in the specified number of rows and columns.
    /// </summary>
    public static class TilingEffect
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
            new ContentClass("Tiling", "Cue/RenderEngine/Effect/PositionMapped/TilingEffect", "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TilingEffect", null, null);

        /// <summary>
        /// Defaults to 2, inside the range of 1 to int.MaxValue that CreateClass attaches.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyColumns =
            new IntPropertyDescriptor("Columns", ContentObjectPropertyAccess.All, 2,
                "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TilingEffect.Columns", null);

        /// <summary>
        /// Defaults to 2 and gets the same range of 1 to int.MaxValue as Columns. A value of 0
        /// falls below that range.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyRows =
            new IntPropertyDescriptor("Rows", ContentObjectPropertyAccess.All, 2,
                "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TilingEffect.Rows", null);

        public static ContentClass CreateClass(string name, string identifier, string description,
                                               ContentClass baseClass,
                                               ObjectRefPropertyType effectPropertyType)
        {
            // The caller's baseClass goes next to Class. After Effect come Columns and Rows, each
            // given an inspectable attribute and a value range with a lower bound of 1.
            return new ContentClass(name, identifier, description, Class,
                baseClass,
                new ContentObjectPropertyDescriptor[]
                {
                    new ObjectRefPropertyDescriptor(PropertyNameEffect,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TilingEffect.Effect",
                        ContentObjectPropertyAccess.All,
                        effectPropertyType,
                        "Components.Effect.RenderEngine.Effect.PositionMappedEffects.TilingEffect.Effect", null)
                    .AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyTimelineRepresentedAttribute()),

                    PropertyColumns.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(1, int.MaxValue)),

                    PropertyRows.AddAttributes(new ContentObjectPropertyInspectableAttribute(),
                        new ContentObjectPropertyValueRangeAttribute(1, int.MaxValue)),
                });
        }

        public static ContentObjectType CreateType(string name, string identifier,
                                                   ContentClass contentClass)
        {
            // Throws ArgumentException when contentClass is not a kind of Class, before any
            // design-time type is constructed.
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("contentClass is not a kind of TilingEffect", "contentClass");
            }

            return new TilingEffectDesignTimeType(name, identifier, contentClass);
        }
    }
}
