namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (DescriptionTag); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class DescriptionTag
    {
        public static readonly string T_ColorToRgbwEffect1D = "Color To Rgbw Effect1 D";

        public static readonly string T_ColorToRgbwEffect2D = "Color To Rgbw Effect2 D";

        public static readonly string T_ColorToRgbwEffect3D = "Color To Rgbw Effect3 D";

        public static readonly string T_ColorToRgbwEffectClass = "Color To Rgbw Effect Class";

        public static readonly string T_ContentClassCategoryDescription_BlendMode = "Content Class Category Description Blend Mode";

        public static readonly string T_ContentClassCategoryDescription_BlendedRgbwEffect = "Content Class Category Description Blended Rgbw Effect";

        public static readonly string T_ContentClassCategoryDescription_ColorAndIntensityAsRgbwEffect1D = "Content Class Category Description Color And Intensity As Rgbw Effect1 D";

        public static readonly string T_ContentClassCategoryDescription_ColorAndIntensityAsRgbwEffect2D = "Content Class Category Description Color And Intensity As Rgbw Effect2 D";

        public static readonly string T_ContentClassCategoryDescription_ColorAndIntensityAsRgbwEffect3D = "Content Class Category Description Color And Intensity As Rgbw Effect3 D";

        public static readonly string T_ContentClassCategoryDescription_IntensityAsRgbwEffect = "Content Class Category Description Intensity As Rgbw Effect";

        public static readonly string T_ContentClassCategoryDescription_IntensityAsRgbwEffect1D = "Content Class Category Description Intensity As Rgbw Effect1 D";

        public static readonly string T_ContentClassCategoryDescription_IntensityAsRgbwEffect2D = "Content Class Category Description Intensity As Rgbw Effect2 D";

        public static readonly string T_ContentClassCategoryDescription_IntensityAsRgbwEffect3D = "Content Class Category Description Intensity As Rgbw Effect3 D";

        public static readonly string T_ContentClassCategoryDescription_RenderEffect1D = "Content Class Category Description Render Effect1 D";

        public static readonly string T_ContentClassCategoryDescription_RenderEffect2D = "Content Class Category Description Render Effect2 D";

        public static readonly string T_ContentClassCategoryDescription_RenderEffect3D = "Content Class Category Description Render Effect3 D";

        public static readonly string T_ContentClassCategoryDescription_RgbwEffect1D = "Content Class Category Description Rgbw Effect1 D";

        public static readonly string T_ContentClassCategoryDescription_RgbwEffect2D = "Content Class Category Description Rgbw Effect2 D";

        public static readonly string T_ContentClassCategoryDescription_RgbwEffect3D = "Content Class Category Description Rgbw Effect3 D";

        public static readonly string T_ContentClassCategoryDescription_TransformEffect1D = "Content Class Category Description Transform Effect1 D";

        public static readonly string T_ContentClassCategoryDescription_TransformEffect2D = "Content Class Category Description Transform Effect2 D";

        public static readonly string T_ContentClassCategoryDescription_TransformEffect3D = "Content Class Category Description Transform Effect3 D";

        public static readonly string T_ContentObjectPropertyDescription_ColorEffect = "Content Object Property Description Color Effect";

        public static readonly string T_ContentObjectPropertyDescription_Formulade = "Content Object Property Description Formulade";

        public static readonly string T_ContentObjectPropertyDescription_InputEffect = "Content Object Property Description Input Effect";

        public static readonly string T_ContentObjectPropertyDescription_IntensityEffect = "Content Object Property Description Intensity Effect";

        public static readonly string T_ContentObjectPropertyDescription_Offset = "Content Object Property Description Offset";

        public static readonly string T_ContentObjectPropertyDescription_WhiteChannelMethod = "Content Object Property Description White Channel Method";

        public static readonly string T_ContentObjectType_BlendedRgbw1DEffect = "Content Object Type Blended Rgbw1 DEffect";

        public static readonly string T_ContentObjectType_BlendedRgbw2DEffect = "Content Object Type Blended Rgbw2 DEffect";

        public static readonly string T_ContentObjectType_BlendedRgbw3DEffect = "Content Object Type Blended Rgbw3 DEffect";

        public static readonly string T_ContentObjectType_LayeredRgbw1DEffect = "Content Object Type Layered Rgbw1 DEffect";

        public static readonly string T_ContentObjectType_LayeredRgbw2DEffect = "Content Object Type Layered Rgbw2 DEffect";

        public static readonly string T_ContentObjectType_LayeredRgbw3DEffect = "Content Object Type Layered Rgbw3 DEffect";

        public static readonly string T_ContentObjectType_Rgbw1DEffectLayer = "Content Object Type Rgbw1 DEffect Layer";

        public static readonly string T_ContentObjectType_Rgbw2DEffectLayer = "Content Object Type Rgbw2 DEffect Layer";

        public static readonly string T_ContentObjectType_Rgbw3DEffectLayer = "Content Object Type Rgbw3 DEffect Layer";

        public static readonly string T_ContentObjectType_SolidRgbw1DEffect = "Content Object Type Solid Rgbw1 DEffect";

        public static readonly string T_ContentObjectType_SolidRgbw2DEffect = "Content Object Type Solid Rgbw2 DEffect";

        public static readonly string T_ContentObjectType_SolidRgbw3DEffect = "Content Object Type Solid Rgbw3 DEffect";

        public static readonly string T_ContentObjectType_Span1DTo2DRgbwEffect = "Content Object Type Span1 DTo2 DRgbw Effect";

        public static readonly string T_ContentObjectType_Span2DTo3DRgbwEffect = "Content Object Type Span2 DTo3 DRgbw Effect";
    }
}
