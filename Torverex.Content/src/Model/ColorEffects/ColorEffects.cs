/*
 * Defines the shared class hierarchy and reference property types for color effects in one, two
 * and three dimensions. ColorEffectContentClasses builds a Color Effect root for each dimension,
 * then render and transform classes that combine that root with the general RenderEffect.Class or
 * TransformEffect.Class. ColorEffectPropertyTypes wraps those classes as single-reference and
 * collection property types, which the concrete effects use for their input slots. Reading any
 * member of ColorEffectPropertyTypes runs the initializers of ColorEffectContentClasses first, so
 * the classes exist before they are wrapped.
 */
namespace Torverex.Content.Model.ColorEffects
{
	public static class ColorEffectContentClasses
	{
		/// <summary>
		/// The three dimension roots are built with no other classes passed in. Each render and
		/// transform class below is built on one of them.
		/// </summary>
		public static ContentClass ColorEffect1D = new ContentClass("ColorEffect1D", "Color Effect (1D)", ObjectIcons.RenderEffect1D);
		public static ContentClass ColorEffect2D = new ContentClass("ColorEffect2D", "Color Effect (2D)", ObjectIcons.RenderEffect2D);
		public static ContentClass ColorEffect3D = new ContentClass("ColorEffect3D", "Color Effect (3D)", ObjectIcons.RenderEffect3D);
		/// <summary>
		/// Field initializers run top to bottom, so the roots above must stay declared before these
		/// lines. If they were moved below, they would still be null when passed here.
		/// </summary>
		public static ContentClass RenderEffect1D = new ContentClass("RenderEffect1D", "Render Effect (1D)", ObjectIcons.RenderEffect1D, ColorEffect1D, RenderEffect.Class);
		public static ContentClass RenderEffect2D = new ContentClass("RenderEffect2D", "Render Effect (2D)", ObjectIcons.RenderEffect2D, ColorEffect2D, RenderEffect.Class);
		public static ContentClass RenderEffect3D = new ContentClass("RenderEffect3D", "Render Effect (3D)", ObjectIcons.RenderEffect3D, ColorEffect3D, RenderEffect.Class);
		public static ContentClass TransformEffect1D = new ContentClass("TransformEffect1D", "Transform Effect (1D)", ObjectIcons.TransformEffect1D, ColorEffect1D, TransformEffect.Class);
		public static ContentClass TransformEffect2D = new ContentClass("TransformEffect2D", "Transform Effect (2D)", ObjectIcons.TransformEffect2D, ColorEffect2D, TransformEffect.Class);
		public static ContentClass TransformEffect3D = new ContentClass("TransformEffect3D", "Transform Effect (3D)", ObjectIcons.TransformEffect3D, ColorEffect3D, TransformEffect.Class);
		/// <summary>
		/// Blend Mode is built only on TransformEffect.Class and has no dimension, so this one
		/// class serves 1D, 2D and 3D alike.
		/// </summary>
		public static ContentClass BlendMode = new ContentClass("Blend", "Blend Mode", ObjectIcons.BlendMode, TransformEffect.Class);
	}

	public static class ColorEffectPropertyTypes
	{
		public static readonly ObjectRefPropertyType RenderEffect1D = new ObjectRefPropertyType("RenderEffect1D", ColorEffectContentClasses.RenderEffect1D);
		public static readonly ObjectRefPropertyType RenderEffect2D = new ObjectRefPropertyType("RenderEffect2D", ColorEffectContentClasses.RenderEffect2D);
		public static readonly ObjectRefPropertyType RenderEffect3D = new ObjectRefPropertyType("RenderEffect3D", ColorEffectContentClasses.RenderEffect3D);
		public static readonly ObjectRefPropertyType TransformEffect1D = new ObjectRefPropertyType("TransformEffect1D", ColorEffectContentClasses.TransformEffect1D);
		public static readonly ObjectRefPropertyType TransformEffect2D = new ObjectRefPropertyType("TransformEffect2D", ColorEffectContentClasses.TransformEffect2D);
		public static readonly ObjectRefPropertyType TransformEffect3D = new ObjectRefPropertyType("TransformEffect3D", ColorEffectContentClasses.TransformEffect3D);
		/// <summary>
		/// The collection variants point at the same classes as the single references above. They
		/// serve slots that hold a list of effects rather than one.
		/// </summary>
		public static readonly ObjectRefCollectionPropertyType RenderEffect1DCollection = new ObjectRefCollectionPropertyType("RenderEffect1DCollection", ColorEffectContentClasses.RenderEffect1D);
		public static readonly ObjectRefCollectionPropertyType RenderEffect2DCollection = new ObjectRefCollectionPropertyType("RenderEffect2DCollection", ColorEffectContentClasses.RenderEffect2D);
		public static readonly ObjectRefCollectionPropertyType RenderEffect3DCollection = new ObjectRefCollectionPropertyType("RenderEffect3DCollection", ColorEffectContentClasses.RenderEffect3D);
		public static readonly ObjectRefCollectionPropertyType TransformEffect1DCollection = new ObjectRefCollectionPropertyType("TransformEffect1DCollection", ColorEffectContentClasses.TransformEffect1D);
		public static readonly ObjectRefCollectionPropertyType TransformEffect2DCollection = new ObjectRefCollectionPropertyType("TransformEffect2DCollection", ColorEffectContentClasses.TransformEffect2D);
		public static readonly ObjectRefCollectionPropertyType TransformEffect3DCollection = new ObjectRefCollectionPropertyType("TransformEffect3DCollection", ColorEffectContentClasses.TransformEffect3D);
		/// <summary>
		/// BlendMode is the only property type here with no dimension and no collection variant.
		/// </summary>
		public static readonly ObjectRefPropertyType BlendMode = new ObjectRefPropertyType("Blend", ColorEffectContentClasses.BlendMode);
	}
}
