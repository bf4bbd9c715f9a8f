/*
 * Holds a fixed catalogue of short English labels, one static read-only string per effect or
 * related model object. The labels cover plain effects, their 1D, 2D and 3D variants, blend modes,
 * layers, scenes and sequence items. Nothing here computes anything: each field is set once from a
 * literal when the type is initialized and is only read after that. Code that reads these binds to
 * the field names at compile time, so renaming a field breaks callers while editing its text does
 * not.
 */
namespace Torverex.Content.Model
{
    /// <summary>
    /// Declared internal, so it is not part of the assembly's public surface, and every member is
    /// static, so callers read the labels through the type name.
    /// </summary>
    internal class EffectClassDescriptions
    {
        /// <summary>
        /// Public and empty: an instance holds no state, because every field is static and is
        /// reached as EffectClassDescriptions.FieldName.
        /// </summary>
        public EffectClassDescriptions() {
        }
        
        /// <summary>
        /// These are static readonly rather than const, so their values are fixed at type
        /// initialization and are not baked into the calling code. For the same reason they cannot
        /// appear where C# requires a constant, such as attribute arguments or switch case labels.
        /// </summary>
        public static readonly string Effect = "Effect object";
        /// <summary>
        /// Every initializer is an independent literal, so field order carries no dependency, and
        /// reordering or inserting entries changes no value.
        /// </summary>
        public static readonly string SolidChannelValueEffect = "Solid Channel Value Effect Object.";
        /// <summary>
        /// Many entries come in 1D, 2D and 3D triples that differ only by that token, in both the
        /// field name and the text. A new dimension variant is a new field beside its siblings.
        /// </summary>
        public static readonly string Solid1DIntensityEffect = "Solid 1D Intensity Effect Object.";
        public static readonly string Solid2DIntensityEffect = "Solid 2D Intensity Effect Object.";
        public static readonly string Solid3DIntensityEffect = "Solid 3D Intensity Effect Object.";
        public static readonly string SolidColor1DEffect = "Solid Color 1D Effect Object.";
        public static readonly string SolidColor2DEffect = "Solid Color 2D Effect Object.";
        public static readonly string SolidColor3DEffect = "Solid Color 3D Effect Object.";
        /// <summary>
        /// RGBW triples follow the same pattern: the text writes the channel set in capitals, while
        /// the field name uses Rgbw.
        /// </summary>
        public static readonly string SolidRgbw1DEffect = "Solid RGBW 1D Effect Object.";
        public static readonly string SolidRgbw2DEffect = "Solid RGBW 2D Effect Object.";
        public static readonly string SolidRgbw3DEffect = "Solid RGBW 3D Effect Object.";
        public static readonly string IntensityAsW1DEffect = "Intensity as W 1D Effect Object.";
        public static readonly string IntensityAsW2DEffect = "Intensity as W 2D Effect Object.";
        public static readonly string IntensityAsW3DEffect = "Intensity as W 3D Effect Object.";
        /// <summary>
        /// Field name and text need not share every word. Here the text reads "Color and Intensity"
        /// while the name also says AsRgbw, so searching by the text will not find the name.
        /// </summary>
        public static readonly string ColorAndIntensityAsRgbw1DEffect = "Color and Intensity 1D Effect Object.";
        public static readonly string ColorAndIntensityAsRgbw2DEffect = "Color and Intensity 2D Effect Object.";
        public static readonly string ColorAndIntensityAsRgbw3DEffect = "Color and Intensity 3D Effect Object.";
        /// <summary>
        /// The gradient labels have no dimension variants in this catalogue, only a color form and
        /// an RGBW form.
        /// </summary>
        public static readonly string ColorGradientEffect = "Color Gradient Effect Object.";
        public static readonly string RgbwGradientEffect = "Rgbw Gradient Effect Object.";
        public static readonly string Span2DTo3DEffect = "Span 2D to 3D Effect Object.";
        public static readonly string Span2DTo3DColorEffect = "Span 2D to 3D Color Effect Object.";
        public static readonly string Span2DTo3DIntensityEffect = "Span 2D to 3D Intensity Effect Object.";
        /// <summary>
        /// Colorize and Decolorize also have dimension-specific versions further down. These
        /// undimensioned entries are separate fields with separate texts.
        /// </summary>
        public static readonly string ColorizeEffect = "Colorize Effect Object.";
        public static readonly string DecolorizeEffect = "Decolorize Effect Object.";
        public static readonly string RgbaChannelEffect = "RGBA Channel Effect Object.";
        public static readonly string RgbwaChannelEffect = "RGBWA Channel Effect Object.";
        /// <summary>
        /// Not every text ends with a period, this one included. Any code that joins or compares
        /// these strings sees them exactly as written.
        /// </summary>
        public static readonly string DecolorizeRgbwEffect = "Decolorized RGBW Effect Object";
        public static readonly string BlendedEffect = "Blended Effect Object.";
        public static readonly string DecolorizeRgbw1DEffect = "Decolorize RGBW 1D Effect Object.";
        public static readonly string DecolorizeRgbw2DEffect = "Decolorize RGBW 2D Effect Object.";
        public static readonly string DecolorizeRgbw3DEffect = "Decolorize RGBW 3D Effect Object.";
        public static readonly string Color1DEffect = "Color 1D Effect Object.";
        public static readonly string Color2DEffect = "Color 2D Effect Object.";
        public static readonly string Color3DEffect = "Color 3D Effect Object.";
        public static readonly string Color1DRenderEffect = "Color 1D Render Effect Object.";
        public static readonly string Color2DRenderEffect = "Color 2D Render Effect Object.";
        public static readonly string Color3DRenderEffect = "Color 3D Render Effect Object.";
        public static readonly string Color1DTransformEffect = "Color 1D Transform Effect Object.";
        public static readonly string Color2DTransformEffect = "Color 2D Transform Effect Object.";
        public static readonly string Color3DTransformEffect = "Color 3D Transform Effect Object.";
        /// <summary>
        /// Not every entry names an effect: blend modes, layers, scenes and adaptability settings
        /// share the same catalogue.
        /// </summary>
        public static readonly string ColorBlendMode = "Color Blend Mode Object.";
        public static readonly string Colorized1DIntensityEffect = "Colorized 1D Intensity Effect Object.";
        public static readonly string Colorized2DIntensityEffect = "Colorized 2D Intensity Effect Object.";
        public static readonly string Colorized3DIntensityEffect = "Colorized 3D Intensity Effect Object.";
        public static readonly string Decolorize1DEffect = "Decolorize 1D Effect Object.";
        public static readonly string Decolorize2DEffect = "Decolorize 2D Effect Object.";
        public static readonly string Decolorize3DEffect = "Decolorize 3D Effect Object.";
        /// <summary>
        /// The four RgbwToRgb fields share one text stem. The 1D, 2D and 3D forms append their
        /// dimension token before "Effect Object."
        /// </summary>
        public static readonly string RgbwToRgbEffect = "Convert RBGW values to RGB color Effect Object.";
        public static readonly string RgbwToRgb1DEffect = "Convert RBGW values to RGB color 1D Effect Object.";
        public static readonly string RgbwToRgb2DEffect = "Convert RBGW values to RGB color 2D Effect Object.";
        public static readonly string RgbwToRgb3DEffect = "Convert RBGW values to RGB color 3D Effect Object.";
        public static readonly string ColorToRgbwEffect = "Convert Color to RGBW Effect Object.";
        public static readonly string ColorToRgbw1DEffect = "Convert Color to RGBW 1D Effect Object.";
        public static readonly string ColorToRgbw2DEffect = "Convert Color to RGBW 2D Effect Object.";
        public static readonly string ColorToRgbw3DEffect = "Convert Color to RGBW 3D Effect Object.";
        /// <summary>
        /// EffectLayer is the undimensioned base. The color, intensity and RGBW layer triples
        /// appear further down with the token placed after "Layer".
        /// </summary>
        public static readonly string EffectLayer = "Effect Layer Object.";
        public static readonly string BlendedIntensityEffect = "Blended Intensity Effect Object.";
        public static readonly string Intensity1DEffect = "Intensity 1D Effect Object.";
        public static readonly string Intensity2DEffect = "Intensity 2D Effect Object.";
        public static readonly string Intensity3DEffect = "Intensity 3D Effect Object.";
        public static readonly string ClippingEffect = "Clipping Effect Object.";
        public static readonly string FlipEffect = "Flip Effect Object.";
        public static readonly string RotateEffect = "Rotate Effect Object.";
        public static readonly string TilingEffect = "Tiling Effect Object.";
        public static readonly string ContentScene = "Content Scene Object.";
        public static readonly string FadeIntensityEffect = "Fade Intensity Effect Object.";
        /// <summary>
        /// Two separate entries whose texts differ only by the leading word "Aspect". Neither is
        /// derived from the other.
        /// </summary>
        public static readonly string AspectRatioAdaptable = "Aspect Ratio Adaptable";
        public static readonly string RatioAdaptable = "Ratio Adaptable";
        public static readonly string FadeIntensity1DEffect = "Fade Intensity 1D Effect Object.";
        public static readonly string FadeIntensity2DEffect = "Fade Intensity 2D Effect Object.";
        public static readonly string FadeIntensity3DEffect = "Fade Intensity 3D Effect Object.";
        public static readonly string RunningTextEffect = "Running Text Effect Object.";
        public static readonly string SpiralEffect = "Spiral Effect Object.";
        /// <summary>
        /// Sequence item labels exist for an undimensioned base and for 2D and 3D channel groups.
        /// These three sit apart in the list, so look them up by name rather than by position.
        /// </summary>
        public static readonly string ChannelGroupEffect3DSequenceItem = "Channel Group Effect 3D Sequence Item Object.";
        public static readonly string CircularEffect = "Circular Effect Object.";
        public static readonly string Span1DTo2DEffect = "Span 1D To 2D Effect Object.";
        public static readonly string TangentialEffect = "Tangential Effect Object.";
        public static readonly string SceneEffect = "Scene Effect Object.";
        public static readonly string ChannelGroupEffect2DSequenceItem = "Channel Group Effect 2D Sequence Item";
        public static readonly string ParticleEffect = "Particle Effect Object.";
        public static readonly string IntensityGradientEffect = "Intensity Gradient Effect Object.";
        public static readonly string IntensityWipeEffect = "Intensity Wipe Effect Object.";
        /// <summary>
        /// The intensity Render and Transform triples mirror the color Render and Transform triples
        /// above, with "Intensity" in place of "Color".
        /// </summary>
        public static readonly string Intensity1DRenderEffect = "Intensity 1D Render Effect Object.";
        public static readonly string Intensity2DRenderEffect = "Intensity 2D Render Effect Object.";
        public static readonly string Intensity3DRenderEffect = "Intensity 3D Render Effect Object.";
        public static readonly string Intensity1DTransformEffect = "Intensity 1D Transform Effect Object.";
        public static readonly string Intensity2DTransformEffect = "Intensity 2D Transform Effect Object.";
        public static readonly string Intensity3DTransformEffect = "Intensity 3D Transform Effect Object.";
        public static readonly string TransformEffect = "Transform Effect Object.";
        public static readonly string ChannelGroupEffectSequenceItem = "Channel Group Effect Sequence Item Object.";
        public static readonly string IntensityBlendMode = "Intensity Blend Mode Object.";
        /// <summary>
        /// Media labels: bitmap, video and live video. The live video text also says "Stream",
        /// which its field name leaves out.
        /// </summary>
        public static readonly string BitmapEffect = "Bitmap Effect Object.";
        public static readonly string PostRenderOpacityEffect = "Post Render Opacity Effect Object.";
        public static readonly string LayeredEffect = "Layered Effect Object.";
        /// <summary>
        /// Blended entries cover intensity, color and RGBW, each with an undimensioned base plus
        /// 1D, 2D and 3D versions. The intensity base sits earlier in the list.
        /// </summary>
        public static readonly string Blended1DIntensityEffect = "Blended 1D Intensity Effect Object.";
        public static readonly string Blended2DIntensityEffect = "Blended 2D Intensity Effect Object.";
        public static readonly string Blended3DIntensityEffect = "Blended 3D Intensity Effect Object.";
        public static readonly string BlendedColorEffect = "Blended Color Effect Object.";
        public static readonly string Blended1DColorEffect = "Blended 1D Color Effect Object.";
        public static readonly string Blended2DColorEffect = "Blended 2D Color Effect Object.";
        public static readonly string Blended3DColorEffect = "Blended 3D Color Effect Object.";
        public static readonly string BlendedRgbwEffect = "Blended RGBW Effect Object.";
        public static readonly string Blended1DRgbwEffect = "Blended 1D RGBW Effect Object.";
        public static readonly string Blended2DRgbwEffect = "Blended 2D RGBW Effect Object.";
        public static readonly string Blended3DRgbwEffect = "Blended 3D RGBW Effect Object.";
        public static readonly string VideoEffect = "Video Effect Object.";
        public static readonly string LiveVideoEffect = "Live Video Stream Effect Object.";
        /// <summary>
        /// The Polygon and Rectangle bases declared here get Color and Intensity variants further
        /// down.
        /// </summary>
        public static readonly string PolygonEffect = "PolygonEffect Object.";
        public static readonly string RectangleEffect = "RectangleEffect Object.";
        /// <summary>
        /// Layered entries exist for color, intensity and RGBW in 1D, 2D and 3D, on top of the
        /// LayeredEffect base. The RGBW triple is at the end of the list.
        /// </summary>
        public static readonly string Layered1DColorEffect = "Layered 1D Color Effect Object.";
        public static readonly string Layered2DColorEffect = "Layered 2D Color Effect Object.";
        public static readonly string Layered3DColorEffect = "Layered 3D Color Effect Object.";
        public static readonly string Layered1DIntensityEffect = "Layered 1D Intensity Effect Object";
        public static readonly string Layered2DIntensityEffect = "Layered 2D Intensity Effect Object";
        public static readonly string Layered3DIntensityEffect = "Layered 3D Intensity Effect Object";
        /// <summary>
        /// In this triple the dimension token follows the word Effect in both name and text, and
        /// the 1D form carries no token at all.
        /// </summary>
        public static readonly string SolidColorFadeEffect = "Solid Color Fade Effect Object.";
        public static readonly string SolidColorFadeEffect2D = "Solid Color Fade Effect 2D Object.";
        public static readonly string SolidColorFadeEffect3D = "Solid Color Fade Effect 3D Object.";
        /// <summary>
        /// Layer triples place the dimension token after "Layer". The intensity and RGBW layer
        /// triples follow the same shape further down.
        /// </summary>
        public static readonly string ColorEffectLayer1D = "Color Effect Layer 1D Object.";
        public static readonly string ColorEffectLayer2D = "Color Effect Layer 2D Object.";
        public static readonly string ColorEffectLayer3D = "Color Effect Layer 3D Object.";
        /// <summary>
        /// From here the mapping effects (Clipping, Circular, Flip, Polygon, Rectangle, Rotate,
        /// Spiral, Tangential, Tiling) each gain a Color and an Intensity variant beside the bases
        /// declared above.
        /// </summary>
        public static readonly string ClippingIntensityEffect = "Clipping Intensity Effect Object.";
        public static readonly string CircularIntensityEffect = "Circular Intensity Effect Object.";
        public static readonly string CircularColorEffect = "Circular Color Effect Object.";
        public static readonly string ClippingColorEffect = "Clipping Color Effect Object.";
        public static readonly string IntensityEffectLayer1D = "Intensity Effect Layer 1D Object.";
        public static readonly string IntensityEffectLayer2D = "Intensity Effect Layer 2D Object.";
        public static readonly string IntensityEffectLayer3D = "Intensity Effect Layer 3D Object.";
        public static readonly string IntensityEffect3DSequenceItem = "Intensity Effect 3D Sequence Item Object.";
        public static readonly string FlipColorEffect = "Flip Color Effect Object.";
        public static readonly string FlipIntensityEffect = "Flip Intensity Effect Object.";
        public static readonly string IntensityEffect2DSequenceItem = "Intensity Effect 2D Sequence Item Object.";
        public static readonly string PolygonIntensityEffect = "Polygon Intensity Effect Object.";
        public static readonly string PolygonColorEffect = "Polygon Color Effect Object.";
        public static readonly string RectangleColorEffect = "Rectangle Color Effect Object.";
        public static readonly string RectangleIntensityEffect = "Rectangle Intensity Effect Object.";
        public static readonly string RotateColorEffect = "Rotate Color Effect Object.";
        public static readonly string RotateIntensityEffect = "Rotate Intensity Effect Object.";
        public static readonly string Span1DTo2DIntensityEffect = "Span 1D To 2D Intensity Effect Object.";
        public static readonly string ColorSpiralEffect = "Color Spiral Effect Object.";
        public static readonly string IntensitySpiralEffect = "Intensity Spiral Effect Object.";
        public static readonly string TangentialIntensityEffect = "Tangential Intensity Effect Object.";
        public static readonly string TilingColorEffect = "Tiling Color Effect Object.";
        public static readonly string TilingIntensityEffect = "Tiling Intensity Effect Object.";
        /// <summary>
        /// The RGBA and RGBWA channel entries each add a 1D, 2D and 3D triple to the undimensioned
        /// versions declared earlier.
        /// </summary>
        public static readonly string RgbaChannel1DEffect = "RGBA Channel 1D Effect Object.";
        public static readonly string RgbaChannel2DEffect = "RGBA Channel 2D Effect Object.";
        public static readonly string RgbaChannel3DEffect = "RGBA Channel 3D Effect Object.";
        public static readonly string RgbwaChannel1DEffect = "RGBWA Channel 1D Effect Object.";
        public static readonly string RgbwaChannel2DEffect = "RGBWA Channel 2D Effect Object.";
        public static readonly string RgbwaChannel3DEffect = "RGBWA Channel 3D Effect Object.";
        /// <summary>
        /// The scene effect labels and the plain scene labels further down are distinct fields with
        /// distinct texts. For example, ColorSceneEffect and ColorScene are not interchangeable.
        /// </summary>
        public static readonly string ColorSceneEffect = "Color Scene Effect Object.";
        public static readonly string IntensitySceneEffect = "IntensitySceneEffect Object.";
        public static readonly string RgbwSceneEffect = "RGBW Scene Effect Object";
        public static readonly string ColorEffect2DSequenceItem = "Color Effect 2D Sequence Item Object.";
        public static readonly string ColorEffect3DSequenceItem = "Color Effect 3D Sequence Item Object.";
        public static readonly string Span1DTo2DColorEffect = "Span 1D To 2D Color Effect Object.";
        public static readonly string TangentialColorEffect = "Tangential Color Effect Object.";
        /// <summary>
        /// The RGBW sequence items complete the 2D and 3D set that already exists for color,
        /// intensity and channel groups.
        /// </summary>
        public static readonly string RgbwEffect2DSequenceItem = "RGBW Effect 2D Sequence Item Object";
        public static readonly string RgbwEffect3DSequenceItem = "RGBW Effect 3D Sequence Item Object";
        public static readonly string Span1DTo2DRgbwEffect = "Span 1D To 2D Rgbw Effect Object.";
        public static readonly string Span2DTo3DRgbwEffect = "Span 2D To 3D Rgbw Effect Object.";
        public static readonly string RenderEffect = "RenderEffect Object.";
        /// <summary>
        /// For noise, simplex and Voronoi have one undimensioned label each, while white noise has
        /// a 1D, 2D and 3D form with the token after "Effect".
        /// </summary>
        public static readonly string SimplexNoiseEffect = "Simplex Noise Effect Object.";
        public static readonly string TrigonometricIntensityEffect = "Trigonometric Intensity Effect Object.";
        public static readonly string VoronoiNoiseEffect = "Voronoi Noise Effect Object.";
        public static readonly string WhiteNoiseEffect1D = "White Noise Effect 1D Object.";
        public static readonly string WhiteNoiseEffect2D = "White Noise Effect 2D Object.";
        public static readonly string WhiteNoiseEffect3D = "White Noise Effect 3D Object.";
        public static readonly string ColorScene = "Color Scene Object.";
        public static readonly string IntensityScene = "Intensity Scene Object.";
        public static readonly string RgbwScene = "RGBW Scene Object.";
        /// <summary>
        /// The post-render labels are opacity (declared earlier), intensity and channel. The
        /// channel text ends in "Effect." without the word "Object".
        /// </summary>
        public static readonly string PostRenderIntensityEffect = "Post Render Intensity Effect Object.";
        public static readonly string PostRenderChannelEffect = "Post Render Channel Effect.";
        public static readonly string RgbwEffectLayer1D = "RGBW Effect Layer 1D Object.";
        public static readonly string RgbwEffectLayer2D = "RGBW Effect Layer 2D Object.";
        public static readonly string RgbwEffectLayer3D = "RGBW Effect Layer 3D Object.";
        /// <summary>
        /// This RGBW triple completes the layered color, intensity and RGBW set that starts with
        /// the layered color entries above.
        /// </summary>
        public static readonly string Layered1DRgbwEffect = "Layered 1D RGBW Effect Object.";
        public static readonly string Layered2DRgbwEffect = "Layered 2D RGBW Effect Object.";
        public static readonly string Layered3DRgbwEffect = "Layered 3D RGBW Effect Object.";
    }
}
