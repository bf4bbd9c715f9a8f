/*
 * Declares the shared content classes that color effects are built on: three per-dimension
 * color-effect roots, render and transform variants for each dimension, and a blend-mode class.
 * Each entry pairs a fixed identifier string with a display name and a browser glyph. The render
 * and transform variants also receive the color-effect root of their dimension, plus
 * RenderEffect.Class or TransformEffect.Class. The property types in ColorEffectPropertyTypes and
 * the concrete effects read these fields, so these identifiers are what tie their definitions
 * together.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects
{
    using Torverex.Content.Model;
    using Torverex.OldRenderEngine.Resources;

    /// <summary>
    /// Static field initializers run in declaration order, so each root such as ColorEffect1D has
    /// to stay above the render and transform fields that pass it. Moving a root below its users
    /// would hand them a null instead of the class.
    /// </summary>
    public static class ColorEffectContentClasses
    {
        #region Content classes

        /// <summary>
        /// Base class for 1D color effects.
        /// </summary>
        public static ContentClass ColorEffect1D = new ContentClass(
            "{A0BCB28E-97FB-45E7-8D16-6B032540DFE5}",
            "Color Effect 1D",
            ObjectBrowserGlyphs.ColorEffect1D);

        /// <summary>
        /// Base class for 2D color effects.
        /// </summary>
        public static ContentClass ColorEffect2D = new ContentClass(
            "{178535C6-F3F1-457D-9245-D21426D03A6F}",
            "Color Effect 2D",
            ObjectBrowserGlyphs.ColorEffect2D);

        /// <summary>
        /// Base class for 3D color effects.
        /// </summary>
        public static ContentClass ColorEffect3D = new ContentClass(
            "{0E23C0C6-4B1A-4013-99E1-F3B42E0587E2}",
            "Color Effect 3D",
            ObjectBrowserGlyphs.ColorEffect3D);

        /// <summary>
        /// 1D render effect
        /// </summary>
        public static ContentClass RenderEffect1D = new ContentClass(
            "{7796BAA2-104E-46C5-A8C5-0E1CC0792C58}",
            "Render Effect 1D",
            ObjectBrowserGlyphs.RenderEffect1D,
            ColorEffect1D,
            RenderEffect.Class);

        /// <summary>
        /// 2D render effect
        /// </summary>
        public static ContentClass RenderEffect2D = new ContentClass(
            "{2EC9EB35-9F17-4B62-B6C4-F913E2DD8B3B}",
            "Render Effect 2D",
            ObjectBrowserGlyphs.RenderEffect2D,
            ColorEffect2D,
            RenderEffect.Class);

        /// <summary>
        /// 3D render effect
        /// </summary>
        public static ContentClass RenderEffect3D = new ContentClass(
            "{1515CB60-ED8D-4C1E-95E6-4BE010020CE4}",
            "Render Effect 3D",
            ObjectBrowserGlyphs.RenderEffect3D,
            ColorEffect3D,
            RenderEffect.Class);

        /// <summary>
        /// 1D transform effect
        /// </summary>
        public static ContentClass TransformEffect1D = new ContentClass(
            "{824DDE11-C626-480F-A016-755787E30A53}",
            "Transform Effect 1D",
            ObjectBrowserGlyphs.TransformEffect1D,
            ColorEffect1D,
            TransformEffect.Class);

        /// <summary>
        /// 2D transform effect
        /// </summary>
        public static ContentClass TransformEffect2D = new ContentClass(
            "{3EE841C6-2998-4D43-AFC7-0A57B9C042A2}",
            "Transform Effect 2D",
            ObjectBrowserGlyphs.TransformEffect2D,
            ColorEffect2D,
            TransformEffect.Class);

        /// <summary>
        /// 3D transform effect
        /// </summary>
        public static ContentClass TransformEffect3D = new ContentClass(
            "{AE64CEC8-7B31-41D6-B89C-30EA1E54A4E6}",
            "Transform Effect 3D",
            ObjectBrowserGlyphs.TransformEffect3D,
            ColorEffect3D,
            TransformEffect.Class);

        /// <summary>
        /// Unlike the dimensional variants, this class receives only TransformEffect.Class after
        /// its glyph and no color-effect root. BlendedColorEffect uses it, through
        /// ColorEffectPropertyTypes.BlendMode, for all three of its dimensions.
        /// </summary>
        public static ContentClass BlendMode = new ContentClass(
            "{2C0BDFF5-CF77-46B7-A376-6C2967931322}",
            "Intensity Blend Method",
            ObjectBrowserGlyphs.BlendIntensities,
            TransformEffect.Class);

        #endregion
    }
}
