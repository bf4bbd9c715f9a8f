/*
 * Holds one shared property type per intensity effect content class. Each render and transform
 * effect class gets an object-reference type for a single effect and an object-reference
 * collection type for a list of them, and blend modes get a single-reference type. Every field is
 * created once in the static constructor and is read-only afterwards, so all content classes that
 * declare such a property share the same type instance.
 */
using Torverex.Content.Model.IntensityEffects;

namespace Torverex.Content.Model
{
    public static class IntensityEffectPropertyTypes
    {
        /// <summary>
        /// Reading IntensityEffectContentClasses here runs that class's own static initialization
        /// first, so its classes exist before they are wrapped. An exception here surfaces as a
        /// type initialization error on first use of any field in this class.
        /// </summary>
        static IntensityEffectPropertyTypes()
        {
            RenderEffect1D = new ObjectRefPropertyType("RenderEffect1D", IntensityEffectContentClasses.RenderEffect1D);
            RenderEffect2D = new ObjectRefPropertyType("RenderEffect2D", IntensityEffectContentClasses.RenderEffect2D);
            RenderEffect3D = new ObjectRefPropertyType("RenderEffect3D", IntensityEffectContentClasses.RenderEffect3D);

            TransformEffect1D = new ObjectRefPropertyType("TransformEffect1D", IntensityEffectContentClasses.TransformEffect1D);
            TransformEffect2D = new ObjectRefPropertyType("TransformEffect2D", IntensityEffectContentClasses.TransformEffect2D);
            TransformEffect3D = new ObjectRefPropertyType("TransformEffect3D", IntensityEffectContentClasses.TransformEffect3D);

            // Each collection type is built on the same content class as its single-reference
            // counterpart. For example, RenderEffect1DCollection and RenderEffect1D both use
            // IntensityEffectContentClasses.RenderEffect1D; only the name string differs.
            RenderEffect1DCollection = new ObjectRefCollectionPropertyType("RenderEffect1DCollection", IntensityEffectContentClasses.RenderEffect1D);
            RenderEffect2DCollection = new ObjectRefCollectionPropertyType("RenderEffect2DCollection", IntensityEffectContentClasses.RenderEffect2D);
            RenderEffect3DCollection = new ObjectRefCollectionPropertyType("RenderEffect3DCollection", IntensityEffectContentClasses.RenderEffect3D);

            TransformEffect1DCollection = new ObjectRefCollectionPropertyType("TransformEffect1DCollection", IntensityEffectContentClasses.TransformEffect1D);
            TransformEffect2DCollection = new ObjectRefCollectionPropertyType("TransformEffect2DCollection", IntensityEffectContentClasses.TransformEffect2D);
            TransformEffect3DCollection = new ObjectRefCollectionPropertyType("TransformEffect3DCollection", IntensityEffectContentClasses.TransformEffect3D);

            // BlendMode has a single-reference type only; no collection type is created for it.
            BlendMode = new ObjectRefPropertyType("BlendMode", IntensityEffectContentClasses.BlendMode);
        }

        public static readonly ObjectRefPropertyType RenderEffect1D;
        public static readonly ObjectRefPropertyType RenderEffect2D;
        public static readonly ObjectRefPropertyType RenderEffect3D;

        public static readonly ObjectRefPropertyType TransformEffect1D;
        public static readonly ObjectRefPropertyType TransformEffect2D;
        public static readonly ObjectRefPropertyType TransformEffect3D;

        public static readonly ObjectRefCollectionPropertyType RenderEffect1DCollection;
        public static readonly ObjectRefCollectionPropertyType RenderEffect2DCollection;
        public static readonly ObjectRefCollectionPropertyType RenderEffect3DCollection;

        public static readonly ObjectRefCollectionPropertyType TransformEffect1DCollection;
        public static readonly ObjectRefCollectionPropertyType TransformEffect2DCollection;
        public static readonly ObjectRefCollectionPropertyType TransformEffect3DCollection;

        public static readonly ObjectRefPropertyType BlendMode;
    }
}
