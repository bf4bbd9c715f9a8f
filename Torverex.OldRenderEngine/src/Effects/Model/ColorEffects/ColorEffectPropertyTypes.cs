/*
 * Wraps the render, transform and blend-mode content classes from ColorEffectContentClasses in
 * reference property types. Effect definitions use these to declare a property that points at one
 * object of such a class, or at a collection of them. Every type is built from a class's Id
 * together with the class itself. Reading those fields runs the ColorEffectContentClasses
 * initializers first, so the classes already exist when these types are created.
 */
namespace Torverex.OldRenderEngine.Effects.Model.ColorEffects
{
    using Torverex.Content.Model;

    public static class ColorEffectPropertyTypes
    {
        #region Object reference types

        /// <summary>
        /// Single-reference types for render effects; the circular, spiral, clipping, flip, layered
        /// and blended color effects take these as the kind of effect they refer to.
        /// </summary>
        public static readonly ObjectRefPropertyType RenderEffect1D = new ObjectRefPropertyType(
            ColorEffectContentClasses.RenderEffect1D.Id,
            ColorEffectContentClasses.RenderEffect1D);

        public static readonly ObjectRefPropertyType RenderEffect2D = new ObjectRefPropertyType(
            ColorEffectContentClasses.RenderEffect2D.Id,
            ColorEffectContentClasses.RenderEffect2D);

        public static readonly ObjectRefPropertyType RenderEffect3D = new ObjectRefPropertyType(
            ColorEffectContentClasses.RenderEffect3D.Id,
            ColorEffectContentClasses.RenderEffect3D);

        /// <summary>
        /// Single-reference transform types; ColorEffectLayer passes one per dimension when it
        /// creates its layer classes.
        /// </summary>
        public static readonly ObjectRefPropertyType TransformEffect1D = new ObjectRefPropertyType(
            ColorEffectContentClasses.TransformEffect1D.Id,
            ColorEffectContentClasses.TransformEffect1D);

        public static readonly ObjectRefPropertyType TransformEffect2D = new ObjectRefPropertyType(
            ColorEffectContentClasses.TransformEffect2D.Id,
            ColorEffectContentClasses.TransformEffect2D);

        public static readonly ObjectRefPropertyType TransformEffect3D = new ObjectRefPropertyType(
            ColorEffectContentClasses.TransformEffect3D.Id,
            ColorEffectContentClasses.TransformEffect3D);

        /// <summary>
        /// Each collection variant reuses the very same Id as the matching single-reference type,
        /// so the two kinds differ by their type and not by identifier.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType RenderEffect1DCollection =
            new ObjectRefCollectionPropertyType(
                ColorEffectContentClasses.RenderEffect1D.Id,
                ColorEffectContentClasses.RenderEffect1D);

        public static readonly ObjectRefCollectionPropertyType RenderEffect2DCollection =
            new ObjectRefCollectionPropertyType(
                ColorEffectContentClasses.RenderEffect2D.Id,
                ColorEffectContentClasses.RenderEffect2D);

        public static readonly ObjectRefCollectionPropertyType RenderEffect3DCollection =
            new ObjectRefCollectionPropertyType(
                ColorEffectContentClasses.RenderEffect3D.Id,
                ColorEffectContentClasses.RenderEffect3D);

        public static readonly ObjectRefCollectionPropertyType TransformEffect1DCollection =
            new ObjectRefCollectionPropertyType(
                ColorEffectContentClasses.TransformEffect1D.Id,
                ColorEffectContentClasses.TransformEffect1D);

        public static readonly ObjectRefCollectionPropertyType TransformEffect2DCollection =
            new ObjectRefCollectionPropertyType(
                ColorEffectContentClasses.TransformEffect2D.Id,
                ColorEffectContentClasses.TransformEffect2D);

        public static readonly ObjectRefCollectionPropertyType TransformEffect3DCollection =
            new ObjectRefCollectionPropertyType(
                ColorEffectContentClasses.TransformEffect3D.Id,
                ColorEffectContentClasses.TransformEffect3D);

        /// <summary>
        /// The only entry without a collection variant; BlendedColorEffect passes it for each of
        /// its three dimensional classes.
        /// </summary>
        public static readonly ObjectRefPropertyType BlendMode = new ObjectRefPropertyType(
            ColorEffectContentClasses.BlendMode.Id,
            ColorEffectContentClasses.BlendMode);
        #endregion
    }
}
