/*
 * Declares the RGBW effect class hierarchy: one root class per dimension, plus render and
 * transform classes that combine a dimension root with RenderEffect.Class or
 * TransformEffect.Class. It also declares a BlendMode class built on TransformEffect.Class alone.
 * The roots come first because static initializers run in textual order and the later fields read
 * them.
 */
using Torverex.Content.Model;
namespace Torverex.OldRenderEngine.Effects.Model.RgbwEffects
{
    public static class RgbwEffectContentClasses
    {
        /// <summary>
        /// These fields are public static but not readonly, so any code that reads them later sees
        /// whatever value was last assigned.
        /// </summary>
        public static ContentClass RgbwEffect1D = new ContentClass("Torverex.RgbwEffects.RgbwEffect1D", "RgbwEffect1D", "Torverex.Model.RenderEffects.RgbwEffects", null, null);
        public static ContentClass RgbwEffect2D = new ContentClass("Torverex.RgbwEffects.RgbwEffect2D", "RgbwEffect2D", "Torverex.Model.RenderEffects.RgbwEffects", null, null);
        public static ContentClass RgbwEffect3D = new ContentClass("Torverex.RgbwEffects.RgbwEffect3D", "RgbwEffect3D", "Torverex.Model.RenderEffects.RgbwEffects", null, null);
        public static ContentClass RenderEffect1D = new ContentClass("Torverex.RgbwEffects.RenderEffect1D", "RenderEffect1D", "Torverex.Model.RenderEffects.RgbwEffects", RgbwEffect1D, RenderEffect.Class, null, null);
        public static ContentClass RenderEffect2D = new ContentClass("Torverex.RgbwEffects.RenderEffect2D", "RenderEffect2D", "Torverex.Model.RenderEffects.RgbwEffects", RgbwEffect2D, RenderEffect.Class, null, null);
        public static ContentClass RenderEffect3D = new ContentClass("Torverex.RgbwEffects.RenderEffect3D", "RenderEffect3D", "Torverex.Model.RenderEffects.RgbwEffects", RgbwEffect3D, RenderEffect.Class, null, null);
        /// <summary>
        /// For example, TransformEffect2D is built from RgbwEffect2D and TransformEffect.Class,
        /// followed by two null arguments.
        /// </summary>
        public static ContentClass TransformEffect1D = new ContentClass("Torverex.RgbwEffects.TransformEffect1D", "TransformEffect1D", "Torverex.Model.RenderEffects.RgbwEffects", RgbwEffect1D, TransformEffect.Class, null, null);
        public static ContentClass TransformEffect2D = new ContentClass("Torverex.RgbwEffects.TransformEffect2D", "TransformEffect2D", "Torverex.Model.RenderEffects.RgbwEffects", RgbwEffect2D, TransformEffect.Class, null, null);
        public static ContentClass TransformEffect3D = new ContentClass("Torverex.RgbwEffects.TransformEffect3D", "TransformEffect3D", "Torverex.Model.RenderEffects.RgbwEffects", RgbwEffect3D, TransformEffect.Class, null, null);
        /// <summary>
        /// BlendMode has no dimension root, only TransformEffect.Class.
        /// </summary>
        public static ContentClass BlendMode = new ContentClass("Torverex.RgbwEffects.BlendMode", "BlendMode", "Torverex.Model.RenderEffects.RgbwEffects", TransformEffect.Class, null, null);
    }
}
