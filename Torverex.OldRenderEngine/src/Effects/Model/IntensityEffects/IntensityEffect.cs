/*
 * Sets up the shared vocabulary of the intensity effect model. IntensityEffectContentClasses
 * defines per-dimension root classes and derives render-effect and transform-effect classes from
 * them together with the generic RenderEffect and TransformEffect classes.
 * IntensityEffectPropertyTypes wraps those classes as single-reference and collection property
 * types, which the effect files pass into their factories. A gradient value type and its property
 * descriptor cover gradient-valued properties.
 */
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Torverex.Content.Model.Attributes;
using Torverex.OldRenderEngine.Effects.Model.PositionMappedEffects;

namespace Torverex.OldRenderEngine.Effects.Model.IntensityEffects
{
    /// <summary>
    /// Fields initialize in textual order, so the three IntensityEffect roots must stay above the
    /// render and transform classes that read them; moving a root lower would hand null to those
    /// constructors.
    /// </summary>
    public static class IntensityEffectContentClasses
    {
        /// <summary>
        /// The three roots are built with both trailing arguments null. Each render and transform
        /// class below names one of them, which keeps the 1D, 2D and 3D classes apart by dimension.
        /// </summary>
        public static ContentClass IntensityEffect1D = new ContentClass(ContentClassNames.IntensityEffect1D, ContentClassDisplayNames.IntensityEffect1D, ResBinder.cls_IntensityEffect1D, null, null);
        public static ContentClass IntensityEffect2D = new ContentClass(ContentClassNames.IntensityEffect2D, ContentClassDisplayNames.IntensityEffect2D, ResBinder.cls_IntensityEffect2D, null, null);
        public static ContentClass IntensityEffect3D = new ContentClass(ContentClassNames.IntensityEffect3D, ContentClassDisplayNames.IntensityEffect3D, ResBinder.cls_IntensityEffect3D, null, null);

        /// <summary>
        /// Each render-effect class combines its dimension root with RenderEffect.Class; for
        /// example, RenderEffect2D is built from both IntensityEffect2D and the general
        /// render-effect class.
        /// </summary>
        public static ContentClass RenderEffect1D = new ContentClass(ContentClassNames.RenderEffect1D, ContentClassDisplayNames.RenderEffect1D, ResBinder.cls_RenderEffect1D, IntensityEffect1D, RenderEffect.Class, null, null);
        public static ContentClass RenderEffect2D = new ContentClass(ContentClassNames.RenderEffect2D, ContentClassDisplayNames.RenderEffect2D, ResBinder.cls_RenderEffect2D, IntensityEffect2D, RenderEffect.Class, null, null);
        public static ContentClass RenderEffect3D = new ContentClass(ContentClassNames.RenderEffect3D, ContentClassDisplayNames.RenderEffect3D, ResBinder.cls_RenderEffect3D, IntensityEffect3D, RenderEffect.Class, null, null);


        /// <summary>
        /// Transform classes follow the same pattern with TransformEffect.Class, but their names
        /// come from the separate TransformEffect…ClassName and …DisplayName entries.
        /// </summary>
        public static ContentClass TransformEffect1D = new ContentClass(ContentClassNames.TransformEffect1DClassName, ContentClassDisplayNames.TransformEffect1DDisplayName, ResBinder.cls_TransformEffect1D, IntensityEffect1D, TransformEffect.Class, null, null);
        public static ContentClass TransformEffect2D = new ContentClass(ContentClassNames.TransformEffect2DClassName, ContentClassDisplayNames.TransformEffect2DDisplayName, ResBinder.cls_TransformEffect2D, IntensityEffect2D, TransformEffect.Class, null, null);
        public static ContentClass TransformEffect3D = new ContentClass(ContentClassNames.TransformEffect3DClassName, ContentClassDisplayNames.TransformEffect3DDisplayName, ResBinder.cls_TransformEffect3D, IntensityEffect3D, TransformEffect.Class, null, null);

        /// <summary>
        /// BlendMode takes only TransformEffect.Class and no dimension root, so a single blend-mode
        /// class is used by the 1D, 2D and 3D blended effects alike.
        /// </summary>
        public static ContentClass BlendMode = new ContentClass(ContentClassNames.BlendMode, ContentClassDisplayNames.BlendMode, ResBinder.cls_BlendMode, TransformEffect.Class, null, null);
    }

    /// <summary>
    /// Each property type wraps one content class under that class's name. As a separate static
    /// class, it initializes on first access and then reads IntensityEffectContentClasses, which
    /// triggers that class's initialization if it has not yet run.
    /// </summary>
    public static class IntensityEffectPropertyTypes
    {
        #region Object references

        public static readonly ObjectRefPropertyType RenderEffect1D = new ObjectRefPropertyType(ContentClassNames.RenderEffect1D,
                                                                                                IntensityEffectContentClasses.RenderEffect1D);

        public static readonly ObjectRefPropertyType RenderEffect2D = new ObjectRefPropertyType(ContentClassNames.RenderEffect2D,
                                                                                                IntensityEffectContentClasses.RenderEffect2D);

        public static readonly ObjectRefPropertyType RenderEffect3D = new ObjectRefPropertyType(ContentClassNames.RenderEffect3D,
                                                                                                IntensityEffectContentClasses.RenderEffect3D);

        public static readonly ObjectRefPropertyType TransformEffect1D = new ObjectRefPropertyType(ContentClassNames.TransformEffect1DClassName,
                                                                                                    IntensityEffectContentClasses.TransformEffect1D);

        public static readonly ObjectRefPropertyType TransformEffect2D = new ObjectRefPropertyType(ContentClassNames.TransformEffect2DClassName,
                                                                                                    IntensityEffectContentClasses.TransformEffect2D);

        public static readonly ObjectRefPropertyType TransformEffect3D = new ObjectRefPropertyType(ContentClassNames.TransformEffect3DClassName,
                                                                                                    IntensityEffectContentClasses.TransformEffect3D);

        #endregion

        #region Collection Type's

        /// <summary>
        /// Collection counterparts of the references above, one for each render and transform
        /// class, each registered under its own …Collection name.
        /// </summary>
        public static readonly ObjectRefCollectionPropertyType RenderEffect1DCollection = new ObjectRefCollectionPropertyType(ContentClassNames.RenderEffect1DCollection,
                                                                                                                                IntensityEffectContentClasses.RenderEffect1D);

        public static readonly ObjectRefCollectionPropertyType RenderEffect2DCollection = new ObjectRefCollectionPropertyType(ContentClassNames.RenderEffect2DCollection,
                                                                                                                                IntensityEffectContentClasses.RenderEffect2D);

        public static readonly ObjectRefCollectionPropertyType RenderEffect3DCollection = new ObjectRefCollectionPropertyType(ContentClassNames.RenderEffect3DCollection,
                                                                                                                                IntensityEffectContentClasses.RenderEffect3D);

        public static readonly ObjectRefCollectionPropertyType TransformEffect1DCollection = new ObjectRefCollectionPropertyType(ContentClassNames.TransformEffect1DCollection,
                                                                                                                                IntensityEffectContentClasses.TransformEffect1D);

        public static readonly ObjectRefCollectionPropertyType TransformEffect2DCollection = new ObjectRefCollectionPropertyType(ContentClassNames.TransformEffect2DCollection,
                                                                                                                                IntensityEffectContentClasses.TransformEffect2D);

        public static readonly ObjectRefCollectionPropertyType TransformEffect3DCollection = new ObjectRefCollectionPropertyType(ContentClassNames.TransformEffect3DCollection,
                                                                                                                                IntensityEffectContentClasses.TransformEffect3D);

        #endregion

        /// <summary>
        /// This single BlendMode reference is the one passed to all three blended intensity
        /// classes.
        /// </summary>
        public static readonly ObjectRefPropertyType BlendMode = new ObjectRefPropertyType(ContentClassNames.BlendMode,
                                                                                                IntensityEffectContentClasses.BlendMode);
    }


    /// <summary>
    /// Gives intensity gradients a local name for the shared
    /// RenderingPropertyTypes.IntensityGradient value type, which both descriptor constructors pass
    /// to their base.
    /// </summary>
    public static class IntensityGradientProperty
    {
        public static readonly ValueTypePropertyType<IntensityGradient> Type = RenderingPropertyTypes.IntensityGradient;
    }

    /// <summary>
    /// The two constructors differ only in naming: the first takes a separate identifier and
    /// display name, and the second takes a single name. Both default the initial value,
    /// description and category to null, and both pass access after the initial value to match the
    /// base parameter order.
    /// </summary>
    public sealed class IntensityGradientPropertyDescriptor : ValueTypePropertyDescriptor<IntensityGradient>
    {
        public IntensityGradientPropertyDescriptor(
            string identifier,
            string displayName,
            ContentObjectPropertyAccess access,
            IntensityGradient initialValue = null,
            string description = null,
            string category = null)
            : base(identifier, displayName, IntensityGradientProperty.Type, initialValue, access, description, category)
        {
        }

        public IntensityGradientPropertyDescriptor(
            string name,
            ContentObjectPropertyAccess access,
            IntensityGradient initialValue = null,
            string description = null,
            string category = null)
            : base(name, IntensityGradientProperty.Type, initialValue, access, description, category)
        {
        }
    }
}
