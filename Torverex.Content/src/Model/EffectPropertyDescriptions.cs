/*
 * Holds help texts for effect properties as static read-only strings. Each field is named by its
 * owning object followed by the property, such as ClippingEffect plus OffsetX. The strings are set
 * once from literals at type initialization and only read afterwards. Nothing here checks or
 * applies any range or rule the texts mention, so a stated range such as 0 to 100 is wording only.
 * Several strings carry embedded line breaks, which split the text into lines when it is shown
 * verbatim.
 */
namespace Torverex.Content.Model
{
    /// <summary>
    /// Declared internal with only static members, so callers read texts through the type name and
    /// never need an instance.
    /// </summary>
    internal class EffectPropertyDescriptions
    {
        /// <summary>
        /// Public and empty: an instance holds no state, because every field is static.
        /// </summary>
        public EffectPropertyDescriptions() {
        }
        
        /// <summary>
        /// Effect layer texts tie a layer's Start to the parent effect's start rather than to an
        /// absolute time. Whatever computes the actual position lives outside this class.
        /// </summary>
        public static readonly string EffectLayerEffect = "The Effect";
        public static readonly string EffectLayerStart = "Start position relative to start of parent effect.";
        public static readonly string EffectLayerLength = "Duration of effect.";
        /// <summary>
        /// The promise that a disabled effect stays present but hidden depends on the code that
        /// reads the flag, not on this text.
        /// </summary>
        public static readonly string EffectLayerIsEnabled = "Show the effect in Preview and Live view. If disabled, the effect is hidden, but still present.";
        public static readonly string AspectRatioAdaptableAspectRatioModeType = "Set fitting mode of effect aspect ratio to effect rectangle aspect ratio/display size.";
        public static readonly string ColorizeEffectGradient = "Gradient used for colorization.";
        /// <summary>
        /// Colorize expects an intensity effect as input and Decolorize a color effect. The texts
        /// record which kind each conversion takes in.
        /// </summary>
        public static readonly string ColorizeEffectEffect = "Intensity effect.";
        public static readonly string DecolorizeEffectEffect = "Color effect.";
        public static readonly string RgbwEffectEffect = "RGBW effect.";
        public static readonly string ColorToRgbwEffectEffect = "Color effect.";
        /// <summary>
        /// Only the wording of the white-channel options lives here. The Offset text says it
        /// applies to every option except Off.
        /// </summary>
        public static readonly string ColorToRgbwEffectWhiteChannel = "Select the White channel mapping mode.";
        public static readonly string ColorToRgbwOffset = "Descripes a general offset which will be add to the calculation. (All except option Off)";
        /// <summary>
        /// The formula text names R, G and B as the only allowed variables. Any parsing or checking
        /// of a formula happens outside this class.
        /// </summary>
        public static readonly string ColorToRgbwFormula = "The formula for calculating the white channel. Allowed Variables: R, G, B";
        /// <summary>
        /// The RGBA and RGBWA pairs use the same Effect text word for word. Only the Channel text
        /// differs, by the channel set it names.
        /// </summary>
        public static readonly string RgbaChannelEffectChannel = "RGBA Channel transformed by this effect.";
        public static readonly string RgbaChannelEffectEffect = "Intensity effect applied to specified channel.";
        public static readonly string DecolorizedRgbwEffectEffect = "RGBW effect applied to intensity.";
        /// <summary>
        /// This pair describes a split: the intensity effect feeds W and the color effect feeds
        /// RGB.
        /// </summary>
        public static readonly string ColorIntensityToRgbwIntensityEffect = "Intensity effect applied to W.";
        public static readonly string ColorIntensityToRgbwColorEffect = "Color effect applied to RGB.";
        public static readonly string RgbwaChannelEffectChannel = "RGBWA Channel transformed by this effect.";
        public static readonly string RgbwaChannelEffectEffect = "Intensity effect applied to specified channel.";
        public static readonly string MediaLiveVideoEffectSource = "The video source stream used by this video effect.";
        public static readonly string MediaImageEffectImage = "The image displayed by this effect.";
        public static readonly string MediaVideoEffectVideo = "The video content used by this video effect.";
        public static readonly string MediaVideoEffectRepeat = "If enabled, the video is looped for the duration of the effect.";
        /// <summary>
        /// A bare label rather than a sentence, giving its unit, frames per second, in parentheses.
        /// </summary>
        public static readonly string MediaVideoEffectFps = "Frame Rate (fps)";
        /// <summary>
        /// Noise reduction is stated as a percentage threshold, and the unit appears only in this
        /// text.
        /// </summary>
        public static readonly string MediaEffectNoiseReduction = "Threshold (%) at which values default to black.";
        /// <summary>
        /// The three gamma texts share one stated range, 0.0 to 15.0, with 1.0 meaning no
        /// correction. That range is documentation, not a check.
        /// </summary>
        public static readonly string MediaEffectGammaRed = "Gamma Correction for Red color. 1.0 no correction, value range 0.0 to 15.0.";
        public static readonly string MediaEffectGammaGreen = "Gamma Correction for Green color. 1.0 no correction, value range 0.0 to 15.0.";
        public static readonly string MediaEffectGammaBlue = "Gamma Correction for Blue color. 1.0 no correction, value range 0.0 to 15.0.";
        /// <summary>
        /// The particle texts pair Min and Max fields for size, acceleration and lifetime. Nothing
        /// here states or enforces that Min must not exceed Max.
        /// </summary>
        public static readonly string ParticleEffectColors = "Colors randomly assigned to the particles.";
        public static readonly string ParticleEffectEmitterKind = "Particle emitter";
        public static readonly string ParticleEffectParticlesMax = "Maximum number of active particles";
        public static readonly string ParticleEffectSizeMin = "Minimum size of particles.";
        public static readonly string ParticleEffectSizeMax = "Maximum size of particles.";
        public static readonly string ParticleEffectAccelMin = "Minimal acceleration of particles during lifetime.";
        public static readonly string ParticleEffectAccelMax = "Maximum acceleration of particles during lifetime.";
        public static readonly string ParticleEffectGravity = "Gravity force";
        /// <summary>
        /// Gravity and movement angles are given in degrees. The movement-angle text adds that
        /// changing it moves the emitter.
        /// </summary>
        public static readonly string ParticleEffectGravityAngle = "Gravity direction in degrees.";
        public static readonly string ParticleEffectDecay = "Relative size reduction during the lifetime of a particle.";
        public static readonly string ParticleEffectFade = "Transparency increase during the lifetime of a particle.";
        public static readonly string ParticleEffectMovementAngle = "Movement angle in degrees (changes emitter position)";
        public static readonly string ParticleEffectMovementAngleVariance = "Variation of movement between particles.";
        public static readonly string ParticleEffectMovementSpeed = "Initial speed of particles.";
        public static readonly string ParticleEffectMovementJitter = "Jitter of particles (Amount of ZigZaging).";
        public static readonly string ParticleEffectStartupTime = "Timespan to emit maximum number of particles.";
        public static readonly string ParticleEffectLifetimeMin = "Minimum lifetime of a particle.";
        public static readonly string ParticleEffectLifetimeMax = "Maximum lifetime of a particle.";
        public static readonly string SolidColorFadeEffectColors = "Color Gradient.";
        public static readonly string SolidColorFadeEffectCyclesPerSecond = "Cycles per second";
        public static readonly string FadeIntensityEffectStartintensity = "Start Intensity";
        public static readonly string FadeIntensityEffectStopintensity = "Stop Intensity.";
        /// <summary>
        /// The simplex noise entries below reuse the Offset and Speed wording of these
        /// trigonometric entries, but they are separate fields, so editing one leaves the other
        /// unchanged.
        /// </summary>
        public static readonly string TrigonometricIntensityFunction = "Effect type.";
        public static readonly string TrigonometricIntensityAmplitude = "Scaling factor for the result of a function.";
        public static readonly string TrigonometricIntensityOffset = "Intensity offset.";
        public static readonly string TrigonometricIntensityFrequency = "The number of cycles.";
        public static readonly string TrigonometricIntensityPhase = "Phase shift.";
        public static readonly string TrigonometricIntensitySpeed = "Animation speed.";
        public static readonly string RunningTextEffectVelocity = "Velocity of the running text";
        public static readonly string RunningTextEffectChainPaddingFactor = "Padding between the text instances in chaining mode";
        public static readonly string RunningTextEffectText = "Running Text";
        public static readonly string RunningTextEffectFont = "Font type of running text.";
        public static readonly string RunningTextEffectResolution = "Text resolution.";
        /// <summary>
        /// Embedded \n characters split this text into three lines: a heading, then one line each
        /// for the Single and Chained modes.
        /// </summary>
        public static readonly string RunningTextEffectRenderMode = "Display Mode.\nSingle: finish one cycle before starting the next.\nChained: run continuous text.";
        /// <summary>
        /// Size and Height texts give the sign a meaning: negative size mirrors letters, and
        /// negative height turns the text upside down.
        /// </summary>
        public static readonly string RunningTextEffectSize = "Relative render Size. Negative value mirrors the letters.";
        public static readonly string RunningTextEffectHeight = "Relative render height. Negative values turn the Text upside down.";
        public static readonly string RunningTextEffectAlignment = "Vertical alignment of the Text.";
        /// <summary>
        /// The simplex texts describe octave layering by ratios. With Lacunarity 2 and Persistence
        /// 0.5, each octave would have twice the frequency and half the amplitude of the one
        /// before.
        /// </summary>
        public static readonly string SimplexNoiseEffectFrequency = "The initial (first pass) noise frequency.";
        public static readonly string SimplexNoiseEffectAmplitude = "Scaling factor for the result of an octave.";
        public static readonly string SimplexNoiseEffectPersistence = "Amplitude ratio between octaves. Controls roughness.";
        public static readonly string SimplexNoiseEffectOctaves = "Number of noise passes applied. This controls feature size range.";
        public static readonly string SimplexNoiseEffectLacunarity = "Frequency ratio between two octaves.";
        public static readonly string SimplexNoiseEffectOffset = "Intensity offset.";
        public static readonly string SimplexNoiseEffectSpeed = "Animation speed.";
        /// <summary>
        /// The Voronoi texts separate the distance function, which sets the pattern, from the kind,
        /// which sets the gradient mapping.
        /// </summary>
        public static readonly string VoronoiNoiseEffectDistanceFunction = "Type of distance function (pattern).";
        public static readonly string VoronoiNoiseEffectKind = "Type of Voronoi Noise (gradient mapping).";
        public static readonly string VoronoiNoiseEffectBalanced = "If enabled, the size of individual cells is normalized";
        /// <summary>
        /// The wipe texts reuse the Start and Stop Intensity wording of the fade entries under Old
        /// and New field names.
        /// </summary>
        public static readonly string WipeEffectOldIntensity = "Start Intensity.";
        public static readonly string WipeEffectNewIntensity = "Stop Intensity.";
        public static readonly string WipeEffectEdgeWidth = "Width of fading area.";
        /// <summary>
        /// This mapped-effect text is repeated verbatim for the circular, clipping, flip, polygon,
        /// rectangle, rotate, tangential and tiling entries. Each is its own field.
        /// </summary>
        public static readonly string CircularEffectRadialEffect = "Mapped effect, e.g. color gradient";
        /// <summary>
        /// The FillExterior texts for circular, polygon, rectangle and tangential differ only in
        /// the shape they name.
        /// </summary>
        public static readonly string CircularEffectFillExterior = "If enabled the whole area of the effect rectangle is filled. Otherwise the circle is only filled on the inside.";
        public static readonly string ClippingEffectMappedEffect = "Mapped effect, e.g. color gradient";
        /// <summary>
        /// Per these texts, offsets run from 0 to 1 across the clipping area, with Y running from
        /// top to bottom. Sizes are fractions of the clipping area, where 1 means its full width or
        /// height.
        /// </summary>
        public static readonly string ClippingEffectOffsetX = "Relative horizontal offset of the mapped effect. 0 = left border, 1 = right border";
        public static readonly string ClippingEffectOffsetY = "Relative vertical offset of the mapped effect. 0 = top border, 1 = bottom border";
        public static readonly string ClippingEffectSizeX = "Relative width of the mapped effect. 1 = width of the clipping effect";
        public static readonly string ClippingEffectSizeY = "Relative height of the mapped effect. 1 = height of the clipping effect";
        public static readonly string FlipEffectMappedEffect = "Mapped effect, e.g. color gradient";
        public static readonly string FlipEffectFlipHorizontally = "Flip the content horizontally on a centered vertical axis.";
        public static readonly string FlipEffectFlipVertically = "Flip the content vertically on a centered horizontal axis.";
        public static readonly string PolygonEffectEffect = "Mapped effect, e.g. color gradient";
        public static readonly string PolygonEffectSideCount = "Number of sides of the polygon.";
        public static readonly string PolygonEffectRotation = "Rotation of the polygon in degrees.";
        public static readonly string PolygonEffectFillExterior = "If enabled the whole area of the effect rectangle is filled. Otherwise the polygon is only filled on the inside.";
        /// <summary>
        /// RatioAdaptable offers None plus small-side and large-side modes, while the aspect ratio
        /// entry above speaks of a fitting mode.
        /// </summary>
        public static readonly string RatioAdaptableRatio = "None: use aspect ratio of effect rectangle, small/large: use small/large side as ratio.";
        public static readonly string RectangleEffectEffect = "Mapped effect, e.g. color gradient";
        public static readonly string RectangleEffectRotation = "Rotation of mapped effect in degrees.";
        public static readonly string RectangleEffectFillExterior = "If enabled the whole area of the effect rectangle is filled. Otherwise the rectangle is only filled on the inside.";
        public static readonly string RotateEffectMappedEffect = "Mapped effect, e.g. color gradient";
        public static readonly string RotateEffectAngle = "Rotation of mapped effect in degrees";
        public static readonly string Span1DTo2DEffectEffect = "Set the 1D Effect.";
        public static readonly string Span2DTo3DEffectEffect = "Set the 2D Effect.";
        public static readonly string TangentialEffectMappedEffect = "Mapped effect, e.g. color gradient";
        /// <summary>
        /// The line break here is a carriage return plus line feed, unlike the single line feed in
        /// the running-text and gradient entries.
        /// </summary>
        public static readonly string TangentialEffectCycles = "Number of rounds the content turns around the center.\r\nNegative values invert the rotational direction.";
        public static readonly string TangentialEffectFillExterior = "If enabled the whole area of the effect rectangle is filled. Otherwise the circle is only filled on the inside.";
        public static readonly string TilingEffectMappedEffect = "Mapped effect, e.g. color gradient";
        public static readonly string TilingEffectColumns = "Number of columns, i.e. horizontal tiles";
        public static readonly string TilingEffectRows = "Number of rows, i.e. vertical tiles";
        /// <summary>
        /// The 2D items use one rotation angle. The 3D items use pan, tilt and roll about the Z, Y
        /// and X axes, all in degrees.
        /// </summary>
        public static readonly string ChannelGroupEffect2DSequenceItemPosition = "Position of center of effect.";
        public static readonly string ChannelGroupEffect2DSequenceItemSize = "Size of the effect rectangle.";
        public static readonly string ChannelGroupEffect2DSequenceItemAngle = "Rotation angle of effect rectangle in degrees.";
        public static readonly string ChannelGroupEffect3DSequenceItemPosition = "Position of center of effect.";
        public static readonly string ChannelGroupEffect3DSequenceItemSize = "Size of the effect cube.";
        public static readonly string ChannelGroupEffect3DSequenceItemPan = "Rotation angle of effect cube around the Z axis in degrees.";
        public static readonly string ChannelGroupEffect3DSequenceItemTilt = "Rotation angle of effect cube around the Y axis in degrees.";
        public static readonly string ChannelGroupEffect3DSequenceItemRoll = "Rotation angle of effect cube around the X axis in degrees.";
        public static readonly string ChannelGroupEffectSequenceItemTarget = "Group of fixtures the effect is applied to.";
        public static readonly string ChannelGroupEffectSequenceItemEffect = "The effect.";
        public static readonly string BlendedEffectEffect = "Effect blending is applied to.";
        public static readonly string BlendedEffectBlendmode = "Blend Mode.";
        /// <summary>
        /// Opacity is stated on a 0 to 100 scale, while gradient width below uses 0 to 1, so the
        /// scale depends on the property.
        /// </summary>
        public static readonly string BlendedEffectOpacity = "Low opacity makes the effect transparent. Value Range: 0 - 100";
        public static readonly string ColorGradientEffectGradient = "Color Gradient.";
        /// <summary>
        /// A \n splits this into two lines, and the RGBW gradient width text repeats the same
        /// wording.
        /// </summary>
        public static readonly string ColorGradientEffectGradientWidth = "Visible width of the gradient.\nValue Range: 0-1, where 1 represents the whole width of the gradient.";
        public static readonly string ColorGradientEffectCyclesPerSecond = "Cycles per second";
        public static readonly string ColorGradientEffectInvertDirection = "If enabled the color gradient makes progress in the opposite direction.";
        public static readonly string RgbwGradientEffectGradient = "Rgbw Gradient.";
        public static readonly string RgbwGradientEffectGradientWidth = "Visible width of the gradient.\nValue Range: 0-1, where 1 represents the whole width of the gradient.";
        public static readonly string RgbwGradientEffectCyclesPerSecond = "Cycles per second";
        public static readonly string RgbwGradientEffectInvertDirection = "If enabled the color gradient makes progress in the opposite direction.";
        /// <summary>
        /// The layered background has both an effect text and a separate enable text.
        /// </summary>
        public static readonly string LayeredEffectBackground = "Background Effect";
        public static readonly string LayeredEffectIsBackgroundEnabled = "Enabled the background effect.";
        public static readonly string SceneEffectScene = "Scene";
        public static readonly string SolidChannelValueEffectValue = "Color Value.";
    }
}
