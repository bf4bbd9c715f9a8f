namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (PropertyDescriptions); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class PropertyDescriptions
    {
        public static readonly string AD = "AD";

        public static readonly string Alignment = "Alignment";

        public static readonly string BD = "BD";

        public static readonly string ChainPaddingFactor = "Chain Padding Factor";

        public static readonly string CircularEffect_Effect = "Circular Effect Effect";

        public static readonly string CircularEffect_FillExterior = "Circular Effect Fill Exterior";

        public static readonly string ClippingEffect_Effect = "Clipping Effect Effect";

        public static readonly string ClippingEffect_OffsetX = "Clipping Effect Offset X";

        public static readonly string ClippingEffect_OffsetY = "Clipping Effect Offset Y";

        public static readonly string ClippingEffect_SizeX = "Clipping Effect Size X";

        public static readonly string ClippingEffect_SizeY = "Clipping Effect Size Y";

        public static readonly string Columns = "Columns";

        public static readonly string Cycles = "Cycles";

        public static readonly string DM = "DM";

        public static readonly string F = "F";

        public static readonly string FD = "FD";

        public static readonly string FM = "FM";

        public static readonly string FillExterior = "Fill Exterior";

        public static readonly string FlipEffect_Effect = "Flip Effect Effect";

        public static readonly string FlipEffect_FlipHorizontally = "Flip Effect Flip Horizontally";

        public static readonly string FlipEffect_FlipVertically = "Flip Effect Flip Vertically";

        public static readonly string Font = "Font";

        public static readonly string GD = "GD";

        public static readonly string Height = "Height";

        public static readonly string J = "J";

        public static readonly string JD = "JD";

        public static readonly string JM = "JM";

        public static readonly string KM = "KM";

        public static readonly string MM = "MM";

        public static readonly string N = "N";

        public static readonly string ND = "ND";

        public static readonly string OM = "OM";

        public static readonly string PolygonEffect_Effect = "Polygon Effect Effect";

        public static readonly string PolygonEffect_FillExterior = "Polygon Effect Fill Exterior";

        public static readonly string PolygonEffect_Rotation = "Polygon Effect Rotation";

        public static readonly string PolygonEffect_SideCount = "Polygon Effect Side Count";

        public static readonly string RD = "RD";

        public static readonly string RM = "RM";

        public static readonly string RatioAdaptable_Ratio = "Ratio Adaptable Ratio";

        public static readonly string RectangleEffect_Effect = "Rectangle Effect Effect";

        public static readonly string RectangleEffect_FillExterior = "Rectangle Effect Fill Exterior";

        public static readonly string RectangleEffect_Rotation = "Rectangle Effect Rotation";

        public static readonly string RenderMode = "Render Mode";

        public static readonly string Resolution = "Resolution";

        public static readonly string RgbwToColorEffect_Effect = "Rgbw To Color Effect Effect";

        public static readonly string RotateEffect_Angle = "Rotate Effect Angle";

        public static readonly string RotateEffect_Effect = "Rotate Effect Effect";

        public static readonly string Rows = "Rows";

        public static readonly string SM = "SM";

        public static readonly string Size = "Size";

        public static readonly string Span1DTo2DEffect_Effect = "Span1 DTo2 DEffect Effect";

        public static readonly string Span2DTo3DEffect_Effect = "Span2 DTo3 DEffect Effect";

        public static readonly string StartIntensity = "Start Intensity";

        public static readonly string StopIntensity = "Stop Intensity";

        public static readonly string TangentialEffectType = "Tangential Effect Type";

        public static readonly string Text = "Text";

        public static readonly string TilingEffectType = "Tiling Effect Type";

        public static readonly string VD = "VD";

        public static readonly string Velocity = "Velocity";

        public static readonly string WD = "WD";

        public static readonly string YM = "YM";

        public static readonly string ZM = "ZM";
    }
}
