namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (ContentClassDescriptions); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ContentClassDescriptions
    {
        public static readonly string BlendMode = "Blend Mode";

        public static readonly string BlendedEffect1D = "Blended Effect1 D";

        public static readonly string BlendedEffect2D = "Blended Effect2 D";

        public static readonly string BlendedEffect3D = "Blended Effect3 D";

        public static readonly string BlendedIntensityEffect = "Blended Intensity Effect";

        public static readonly string CircularIntensityEffect = "Circular Intensity Effect";

        public static readonly string ClippingIntensityEffect = "Clipping Intensity Effect";

        public static readonly string FadeEffect = "Fade Effect";

        public static readonly string FadeEffect1D = "Fade Effect1 D";

        public static readonly string FadeEffect2D = "Fade Effect2 D";

        public static readonly string FadeEffect3D = "Fade Effect3 D";

        public static readonly string FlipIntensityEffect = "Flip Intensity Effect";

        public static readonly string IntensityEffect1D = "Intensity Effect1 D";

        public static readonly string IntensityEffect1DLayer = "Intensity Effect1 DLayer";

        public static readonly string IntensityEffect2D = "Intensity Effect2 D";

        public static readonly string IntensityEffect2DLayer = "Intensity Effect2 DLayer";

        public static readonly string IntensityEffect3D = "Intensity Effect3 D";

        public static readonly string IntensityEffect3DLayer = "Intensity Effect3 DLayer";

        public static readonly string IntensityGradientEffect = "Intensity Gradient Effect";

        public static readonly string IntensitySpiralEffect = "Intensity Spiral Effect";

        public static readonly string LayeredEffect1D = "Layered Effect1 D";

        public static readonly string LayeredEffect2D = "Layered Effect2 D";

        public static readonly string LayeredEffect3D = "Layered Effect3 D";

        public static readonly string PolygonIntensityEffect = "Polygon Intensity Effect";

        public static readonly string RectangleIntensityEffect = "Rectangle Intensity Effect";

        public static readonly string RenderEffect1D = "Render Effect1 D";

        public static readonly string RenderEffect2D = "Render Effect2 D";

        public static readonly string RenderEffect3D = "Render Effect3 D";

        public static readonly string RotateIntensityEffect = "Rotate Intensity Effect";

        public static readonly string RunningTextEffect = "Running Text Effect";

        public static readonly string TangentialEffect = "Tangential Effect";

        public static readonly string TilingEffect = "Tiling Effect";

        public static readonly string TransformEffect1D = "Transform Effect1 D";

        public static readonly string TransformEffect2D = "Transform Effect2 D";

        public static readonly string TransformEffect3D = "Transform Effect3 D";
    }
}
