namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (ObjectIcons); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ObjectIcons
    {
        public static readonly string AspectRatioAdaptable = "Aspect Ratio Adaptable";

        public static readonly string Blend = "Blend";

        public static readonly string Blend1D = "Blend1 D";

        public static readonly string Blend2D = "Blend2 D";

        public static readonly string Blend3D = "Blend3 D";

        public static readonly string BlendMode = "Blend Mode";

        public static readonly string Circular = "Circular";

        public static readonly string Clipping = "Clipping";

        public static readonly string Flip = "Flip";

        public static readonly string Gradient = "Gradient";

        public static readonly string Layer1D = "Layer1 D";

        public static readonly string Layer2D = "Layer2 D";

        public static readonly string Layer3D = "Layer3 D";

        public static readonly string Layered1D = "Layered1 D";

        public static readonly string Layered2D = "Layered2 D";

        public static readonly string Layered3D = "Layered3 D";

        public static readonly string LiveParticles = "Live Particles";

        public static readonly string RenderEffect1D = "Render Effect1 D";

        public static readonly string RenderEffect2D = "Render Effect2 D";

        public static readonly string RenderEffect3D = "Render Effect3 D";

        public static readonly string RgbaChannelEffect = "Rgba Channel Effect";

        public static readonly string RgbaChannelEffect1D = "Rgba Channel Effect1 D";

        public static readonly string RgbaChannelEffect2D = "Rgba Channel Effect2 D";

        public static readonly string RgbaChannelEffect3D = "Rgba Channel Effect3 D";

        public static readonly string Spiral = "Spiral";

        public static readonly string TransformEffect1D = "Transform Effect1 D";

        public static readonly string TransformEffect2D = "Transform Effect2 D";

        public static readonly string TransformEffect3D = "Transform Effect3 D";
    }
}
