/*
 * Wraps each RGBW render and transform class in object-reference property types, both single and
 * collection, and derives each type's identifier from its class's Identifier.
 * RgbwEffectContentClasses is initialized no later than the first read of its fields here. Because
 * those fields are not readonly, each type keeps the ContentClass instance the field held at that
 * moment.
 */
using Torverex.Content.Model;
namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects
{
    public static class RgbwEffectPropertyTypes
    {
        /// <summary>
        /// Single-reference types reuse the class identifier unchanged, so RenderEffect1D has the
        /// identifier Torverex.RgbwEffects.RenderEffect1D, the same as its class.
        /// </summary>
        public static readonly ObjectRefPropertyType RenderEffect1D = new ObjectRefPropertyType(RgbwEffectContentClasses.RenderEffect1D.Identifier, RgbwEffectContentClasses.RenderEffect1D);
        public static readonly ObjectRefPropertyType RenderEffect2D = new ObjectRefPropertyType(RgbwEffectContentClasses.RenderEffect2D.Identifier, RgbwEffectContentClasses.RenderEffect2D);
        public static readonly ObjectRefPropertyType RenderEffect3D = new ObjectRefPropertyType(RgbwEffectContentClasses.RenderEffect3D.Identifier, RgbwEffectContentClasses.RenderEffect3D);
        /// <summary>
        /// Transform types mirror the render types but point at TransformEffect1D through
        /// TransformEffect3D.
        /// </summary>
        public static readonly ObjectRefPropertyType TransformEffect1D = new ObjectRefPropertyType(RgbwEffectContentClasses.TransformEffect1D.Identifier, RgbwEffectContentClasses.TransformEffect1D);
        public static readonly ObjectRefPropertyType TransformEffect2D = new ObjectRefPropertyType(RgbwEffectContentClasses.TransformEffect2D.Identifier, RgbwEffectContentClasses.TransformEffect2D);
        public static readonly ObjectRefPropertyType TransformEffect3D = new ObjectRefPropertyType(RgbwEffectContentClasses.TransformEffect3D.Identifier, RgbwEffectContentClasses.TransformEffect3D);
        /// <summary>
        /// Collection types append ".Collection" to the class identifier to stay distinct from the
        /// single-reference type, e.g. "Torverex.RgbwEffects.RenderEffect1D.Collection".
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType RenderEffect1DCollection = new ObjectRefCollectionPropertyType(RgbwEffectContentClasses.RenderEffect1D.Identifier + ".Collection", RgbwEffectContentClasses.RenderEffect1D);
        public static readonly ObjectRefCollectionPropertyType RenderEffect2DCollection = new ObjectRefCollectionPropertyType(RgbwEffectContentClasses.RenderEffect2D.Identifier + ".Collection", RgbwEffectContentClasses.RenderEffect2D);
        public static readonly ObjectRefCollectionPropertyType RenderEffect3DCollection = new ObjectRefCollectionPropertyType(RgbwEffectContentClasses.RenderEffect3D.Identifier + ".Collection", RgbwEffectContentClasses.RenderEffect3D);
        /// <summary>
        /// The collection type and the single type for a class share the referenced ContentClass.
        /// They differ only in identifier and in being ObjectRefCollectionPropertyType.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType TransformEffect1DCollection = new ObjectRefCollectionPropertyType(RgbwEffectContentClasses.TransformEffect1D.Identifier + ".Collection", RgbwEffectContentClasses.TransformEffect1D);
        public static readonly ObjectRefCollectionPropertyType TransformEffect2DCollection = new ObjectRefCollectionPropertyType(RgbwEffectContentClasses.TransformEffect2D.Identifier + ".Collection", RgbwEffectContentClasses.TransformEffect2D);
        public static readonly ObjectRefCollectionPropertyType TransformEffect3DCollection = new ObjectRefCollectionPropertyType(RgbwEffectContentClasses.TransformEffect3D.Identifier + ".Collection", RgbwEffectContentClasses.TransformEffect3D);
        /// <summary>
        /// BlendMode has only a single-reference type; no .Collection variant is declared for it.
        /// </summary>
        public static readonly ObjectRefPropertyType BlendMode = new ObjectRefPropertyType(RgbwEffectContentClasses.BlendMode.Identifier, RgbwEffectContentClasses.BlendMode);
    }
}
