/*
 * Builds one factory object per effect kind and hands each to the runtime content through
 * `Register`, so effects can later be produced from content descriptions. Most generic factories
 * come in three variants, keyed by domain type: `double` pairs with the `Type1D` descriptor,
 * `Vector2D` with `Type2D` and `Vector3D` with `Type3D`. Factories that produce pixels also
 * receive the buffer manager for their value type: `IntensityBufferManager` for `HdrIntensity`,
 * `ColorBufferManager` for `ProPhotoColor` and `RgbwBufferManager` for `RgbwColor`. A success
 * message is logged at the end.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.ColorEffects.Effects;
using Torverex.Content.Model.ColorIntensityMapping;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Content.Model.RgbwColorMapping;
using Torverex.Content.Model.RgbwEffects.Effects;
using Torverex.Content.Model.RgbwIntensityMapping;
using Torverex.Content.Model.Scenes;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.ColorIntensityMapping;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.PositionMappedEffects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwColorMapping;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwIntensityMapping;
using Torverex.OldRenderEngine.Effects.Engine.Scenes;
using Torverex.OldRenderEngine.Effects.Engine.Sequencer;
using Torverex.Scripting.Compatibility;

namespace SympholightCore.AppConfiguration
{
	public sealed partial class CoreLifetimeManager : IDisposable
	{

		/// <summary>
		/// Makes 114 `Register` calls in a row, one for each line up to the post-render factories.
		/// The buffer managers, `MediaManager`, `DevicesManager` and `VideoSourceInterfaceTypes`
		/// are read while this method runs, so each factory gets the value they hold at that moment
		/// and they need to be set up before this is called. If any constructor or `Register` call
		/// throws, the remaining registrations and the final log line are skipped.
		/// </summary>
		private void RegisterEffects(RuntimeContent runtimeContent)
		{
			// The effect layer factories take only a type descriptor and no buffer manager. There
			// is one for each of the three value types (intensity, color, RGBW) in each of the
			// three dimensions, nine in all.
			runtimeContent.Register(new EffectLayerFactory<double, HdrIntensity>(IntensityEffectLayer.Type1D));
			runtimeContent.Register(new EffectLayerFactory<Vector2D, HdrIntensity>(IntensityEffectLayer.Type2D));
			runtimeContent.Register(new EffectLayerFactory<Vector3D, HdrIntensity>(IntensityEffectLayer.Type3D));
			runtimeContent.Register(new EffectLayerFactory<double, ProPhotoColor>(ColorEffectLayer.Type1D));
			runtimeContent.Register(new EffectLayerFactory<Vector2D, ProPhotoColor>(ColorEffectLayer.Type2D));
			runtimeContent.Register(new EffectLayerFactory<Vector3D, ProPhotoColor>(ColorEffectLayer.Type3D));
			runtimeContent.Register(new EffectLayerFactory<double, RgbwColor>(RgbwEffectLayer.Type1D));
			runtimeContent.Register(new EffectLayerFactory<Vector2D, RgbwColor>(RgbwEffectLayer.Type2D));
			runtimeContent.Register(new EffectLayerFactory<Vector3D, RgbwColor>(RgbwEffectLayer.Type3D));
			// Layered-effect factories cover the same nine combinations as the layer factories
			// above. Unlike those, each also gets the buffer manager that matches its second
			// generic argument, e.g. `LayeredColorEffect.Type2D` with `Vector2D` and
			// `ProPhotoColor` gets `ColorBufferManager`.
			runtimeContent.Register(new LayeredEffectFactory<double, HdrIntensity>(LayeredIntensityEffect.Type1D, IntensityBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<Vector2D, HdrIntensity>(LayeredIntensityEffect.Type2D, IntensityBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<Vector3D, HdrIntensity>(LayeredIntensityEffect.Type3D, IntensityBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<double, ProPhotoColor>(LayeredColorEffect.Type1D, ColorBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<Vector2D, ProPhotoColor>(LayeredColorEffect.Type2D, ColorBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<Vector3D, ProPhotoColor>(LayeredColorEffect.Type3D, ColorBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<double, RgbwColor>(LayeredRgbwEffect.Type1D, RgbwBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<Vector2D, RgbwColor>(LayeredRgbwEffect.Type2D, RgbwBufferManager));
			runtimeContent.Register(new LayeredEffectFactory<Vector3D, RgbwColor>(LayeredRgbwEffect.Type3D, RgbwBufferManager));
			// Blended factories are generic only over the domain type; the value type is fixed by
			// the factory class itself, and the buffer manager passed follows it.
			runtimeContent.Register(new BlendedIntensityEffectFactory<double>(BlendedIntensityEffect.Type1D, IntensityBufferManager));
			runtimeContent.Register(new BlendedIntensityEffectFactory<Vector2D>(BlendedIntensityEffect.Type2D, IntensityBufferManager));
			runtimeContent.Register(new BlendedIntensityEffectFactory<Vector3D>(BlendedIntensityEffect.Type3D, IntensityBufferManager));
			runtimeContent.Register(new BlendedColorEffectFactory<double>(BlendedColorEffect.Type1D, ColorBufferManager));
			runtimeContent.Register(new BlendedColorEffectFactory<Vector2D>(BlendedColorEffect.Type2D, ColorBufferManager));
			runtimeContent.Register(new BlendedColorEffectFactory<Vector3D>(BlendedColorEffect.Type3D, ColorBufferManager));
			runtimeContent.Register(new BlendedRgbwEffectFactory<double>(BlendedRgbwEffect.Type1D, RgbwBufferManager));
			runtimeContent.Register(new BlendedRgbwEffectFactory<Vector2D>(BlendedRgbwEffect.Type2D, RgbwBufferManager));
			runtimeContent.Register(new BlendedRgbwEffectFactory<Vector3D>(BlendedRgbwEffect.Type3D, RgbwBufferManager));
			// Channel transform factories get two buffer managers: the one for their main value
			// type plus `IntensityBufferManager`. The RGBA variant pairs it with
			// `ColorBufferManager` and the RGBWA variant with `RgbwBufferManager`.
			runtimeContent.Register(new RgbaChannelTransformEffectFactory<double>(RgbaChannelEffect.Type1D, ColorBufferManager, IntensityBufferManager));
			runtimeContent.Register(new RgbaChannelTransformEffectFactory<Vector2D>(RgbaChannelEffect.Type2D, ColorBufferManager, IntensityBufferManager));
			runtimeContent.Register(new RgbaChannelTransformEffectFactory<Vector3D>(RgbaChannelEffect.Type3D, ColorBufferManager, IntensityBufferManager));
			// The colorize factories receive only `ColorBufferManager`, whereas the decolorize
			// factories below receive only `IntensityBufferManager`.
			runtimeContent.Register(new ColorizeEffectFactory<double>(ColorizeEffect.Type1D, ColorBufferManager));
			runtimeContent.Register(new ColorizeEffectFactory<Vector2D>(ColorizeEffect.Type2D, ColorBufferManager));
			runtimeContent.Register(new ColorizeEffectFactory<Vector3D>(ColorizeEffect.Type3D, ColorBufferManager));
			runtimeContent.Register(new RgbwaChannelTransformEffectFactory<double>(RgbwaChannelEffect.Type1D, RgbwBufferManager, IntensityBufferManager));
			runtimeContent.Register(new RgbwaChannelTransformEffectFactory<Vector2D>(RgbwaChannelEffect.Type2D, RgbwBufferManager, IntensityBufferManager));
			runtimeContent.Register(new RgbwaChannelTransformEffectFactory<Vector3D>(RgbwaChannelEffect.Type3D, RgbwBufferManager, IntensityBufferManager));
			// The RGBW-to-color factories get `ColorBufferManager` and the color-to-RGBW factories
			// further down get `RgbwBufferManager`. Conversion factories are given the manager for
			// the kind of value named after "To", not the one named before it.
			runtimeContent.Register(new DecolorizeRgbwEffectFactory<double>(DecolorizeRgbwEffect.Type1D, IntensityBufferManager));
			runtimeContent.Register(new DecolorizeRgbwEffectFactory<Vector2D>(DecolorizeRgbwEffect.Type2D, IntensityBufferManager));
			runtimeContent.Register(new DecolorizeRgbwEffectFactory<Vector3D>(DecolorizeRgbwEffect.Type3D, IntensityBufferManager));
			runtimeContent.Register(new RgbwToColorEffectFactory<double>(RgbwToColorEffect.Type1D, ColorBufferManager));
			runtimeContent.Register(new RgbwToColorEffectFactory<Vector2D>(RgbwToColorEffect.Type2D, ColorBufferManager));
			runtimeContent.Register(new RgbwToColorEffectFactory<Vector3D>(RgbwToColorEffect.Type3D, ColorBufferManager));
			runtimeContent.Register(new DecolorizeEffectFactory<double>(DecolorizeEffect.Type1D, IntensityBufferManager));
			runtimeContent.Register(new DecolorizeEffectFactory<Vector2D>(DecolorizeEffect.Type2D, IntensityBufferManager));
			runtimeContent.Register(new DecolorizeEffectFactory<Vector3D>(DecolorizeEffect.Type3D, IntensityBufferManager));
			runtimeContent.Register(new ColorToRgbwEffectFactory<double>(ColorToRgbwEffect.Type1D, RgbwBufferManager));
			runtimeContent.Register(new ColorToRgbwEffectFactory<Vector2D>(ColorToRgbwEffect.Type2D, RgbwBufferManager));
			runtimeContent.Register(new ColorToRgbwEffectFactory<Vector3D>(ColorToRgbwEffect.Type3D, RgbwBufferManager));
			// From here the intensity generator factories are grouped by dimension: 1D, then 2D
			// from the `Vector2D` solid effect on, then 3D from the `Vector3D` solid effect on.
			// All of them share `IntensityBufferManager`.
			runtimeContent.Register(new SolidIntensityEffectFactory<double>(SolidIntensityEffect.Type1D, IntensityBufferManager));
			runtimeContent.Register(new FadeIntensityEffectFactory<double>(FadeIntensityEffect.Type1D, IntensityBufferManager));
			runtimeContent.Register(new WhiteNoiseEffectFactory<double>(WhiteNoiseEffect.Type1D, IntensityBufferManager));
			// These three factories are not generic and take no type descriptor, only the
			// intensity buffer manager. Their descriptor is not passed in here.
			runtimeContent.Register(new WipeEffectFactory(IntensityBufferManager));
			runtimeContent.Register(new TrigonometricIntensityEffectFactory(IntensityBufferManager));
			runtimeContent.Register(new IntensityGradientEffectFactory(IntensityBufferManager));
			runtimeContent.Register(new SolidIntensityEffectFactory<Vector2D>(SolidIntensityEffect.Type2D, IntensityBufferManager));
			runtimeContent.Register(new FadeIntensityEffectFactory<Vector2D>(FadeIntensityEffect.Type2D, IntensityBufferManager));
			runtimeContent.Register(new WhiteNoiseEffectFactory<Vector2D>(WhiteNoiseEffect.Type2D, IntensityBufferManager));
			// `RunningTextEffectFactory` is non-generic but is still given an explicit descriptor,
			// `RunningTextEffect.Type`, unlike the noise factories on the next two lines.
			runtimeContent.Register(new RunningTextEffectFactory(RunningTextEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new SimplexNoiseEffectFactory(IntensityBufferManager));
			runtimeContent.Register(new VoronoiNoiseEffectFactory(IntensityBufferManager));
			// These geometry and mapping factories take a single `Type` descriptor rather than a
			// 1D/2D/3D set. The same factory classes are registered again later with
			// `ProPhotoColor`, each with the color descriptor and `ColorBufferManager`.
			runtimeContent.Register(new CircularEffectFactory<HdrIntensity>(CircularIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new TangentialEffectFactory<HdrIntensity>(TangentialIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new SpiralEffectFactory<HdrIntensity>(IntensitySpiralEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new Span1DTo2DEffectFactory<HdrIntensity>(Span1DTo2DIntensityEffect.Type, IntensityBufferManager));
			// `SceneEffect2DFactrory` uses `SceneEffectTypes` descriptors rather than a `Type`
			// field on an effect class. It is registered once per value type: intensity here, and
			// color and RGBW below.
			runtimeContent.Register(new SceneEffect2DFactrory<HdrIntensity>(SceneEffectTypes.IntensityType, IntensityBufferManager));
			runtimeContent.Register(new ClippingEffectFactory<HdrIntensity>(ClippingIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new FlipEffectFactory<HdrIntensity>(FlipIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new RotateEffectFactory<HdrIntensity>(RotateIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new TilingEffectFactory<HdrIntensity>(TilingIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new RectangleEffectFactory<HdrIntensity>(RectangleIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new PolygonEffectFactory<HdrIntensity>(PolygonIntensityEffect.Type, IntensityBufferManager));
			runtimeContent.Register(new SolidIntensityEffectFactory<Vector3D>(SolidIntensityEffect.Type3D, IntensityBufferManager));
			runtimeContent.Register(new FadeIntensityEffectFactory<Vector3D>(FadeIntensityEffect.Type3D, IntensityBufferManager));
			runtimeContent.Register(new WhiteNoiseEffectFactory<Vector3D>(WhiteNoiseEffect.Type3D, IntensityBufferManager));
			// `Span2DTo3DEffectFactory` appears once for each value type: intensity here, then
			// color and RGBW. This parallels `Span1DTo2DEffectFactory`.
			runtimeContent.Register(new Span2DTo3DEffectFactory<HdrIntensity>(Span2DTo3DIntensityEffect.Type, IntensityBufferManager));
			// Color generators follow the same 1D, 2D, 3D grouping as the intensity ones, with
			// `ColorBufferManager` for each.
			runtimeContent.Register(new SolidColorEffectFactory<double>(SolidColorEffect.Type1D, ColorBufferManager));
			runtimeContent.Register(new ColorGradientEffectFactory(ColorBufferManager));
			runtimeContent.Register(new SolidColorFadeEffectFactory<double>(SolidColorFadeEffect.Type1D, ColorBufferManager));
			runtimeContent.Register(new SolidColorEffectFactory<Vector2D>(SolidColorEffect.Type2D, ColorBufferManager));
			runtimeContent.Register(new SolidColorFadeEffectFactory<Vector2D>(SolidColorFadeEffect.Type2D, ColorBufferManager));
			// The particle factory needs integer and double buffers alongside color buffers, so it
			// gets `IntBufferManager` and `DoubleBufferManager` as well.
			// `LiveParticleEffectFactory` below takes the same three managers.
			runtimeContent.Register(new ParticleEffectFactory(ColorBufferManager, IntBufferManager, DoubleBufferManager));
			runtimeContent.Register(new CircularEffectFactory<ProPhotoColor>(CircularColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new TangentialEffectFactory<ProPhotoColor>(TangentialColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new SpiralEffectFactory<ProPhotoColor>(ColorSpiralEffect.Type, ColorBufferManager));
			runtimeContent.Register(new SceneEffect2DFactrory<ProPhotoColor>(SceneEffectTypes.ColorType, ColorBufferManager));
			runtimeContent.Register(new Span1DTo2DEffectFactory<ProPhotoColor>(Span1DTo2DColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new ClippingEffectFactory<ProPhotoColor>(ClippingColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new FlipEffectFactory<ProPhotoColor>(FlipColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new RotateEffectFactory<ProPhotoColor>(RotateColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new TilingEffectFactory<ProPhotoColor>(TilingColorEffect.Type, ColorBufferManager));
			// The media factories take an extra dependency beyond the color buffer manager. The
			// video and image factories get `MediaManager`, and the live stream factory gets
			// `DevicesManager` together with `VideoSourceInterfaceTypes`.
			runtimeContent.Register(new MediaVideoEffectFactory(ColorBufferManager, MediaManager));
			runtimeContent.Register(new MediaImageEffectFactory(ColorBufferManager, MediaManager));
			runtimeContent.Register(new MediaLiveVideoStreamEffectFactory(ColorBufferManager, DevicesManager, VideoSourceInterfaceTypes));
			runtimeContent.Register(new RectangleEffectFactory<ProPhotoColor>(RectangleColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new PolygonEffectFactory<ProPhotoColor>(PolygonColorEffect.Type, ColorBufferManager));
			runtimeContent.Register(new LiveParticleEffectFactory(ColorBufferManager, IntBufferManager, DoubleBufferManager));
			runtimeContent.Register(new SolidColorEffectFactory<Vector3D>(SolidColorEffect.Type3D, ColorBufferManager));
			runtimeContent.Register(new SolidColorFadeEffectFactory<Vector3D>(SolidColorFadeEffect.Type3D, ColorBufferManager));
			runtimeContent.Register(new Span2DTo3DEffectFactory<ProPhotoColor>(Span2DTo3DColorEffect.Type, ColorBufferManager));
			// RGBW generators mostly use `RgbwBufferManager` alone.
			// `ColorAndIntensityAsRgbwEffectFactory` also takes the intensity and color buffer
			// managers, in that order after the RGBW one.
			runtimeContent.Register(new SolidRgbwEffectFactory<double>(SolidRgbwEffect.Type1D, RgbwBufferManager));
			runtimeContent.Register(new IntensityAsWEffectFactory<double>(IntensityAsWEffect.Type1D, RgbwBufferManager));
			runtimeContent.Register(new ColorAndIntensityAsRgbwEffectFactory<double>(ColorAndIntensityAsRgbwEffect.Type1D, RgbwBufferManager, IntensityBufferManager, ColorBufferManager));
			runtimeContent.Register(new SolidRgbwEffectFactory<Vector2D>(SolidRgbwEffect.Type2D, RgbwBufferManager));
			runtimeContent.Register(new IntensityAsWEffectFactory<Vector2D>(IntensityAsWEffect.Type2D, RgbwBufferManager));
			// `Span1DTo2DEffectFactory<RgbwColor>` is registered between the 2D RGBW entries. It
			// completes the set of span factories, one for each of the three value types.
			runtimeContent.Register(new Span1DTo2DEffectFactory<RgbwColor>(Span1DTo2DRgbwEffect.Type, RgbwBufferManager));
			runtimeContent.Register(new ColorAndIntensityAsRgbwEffectFactory<Vector2D>(ColorAndIntensityAsRgbwEffect.Type2D, RgbwBufferManager, IntensityBufferManager, ColorBufferManager));
			runtimeContent.Register(new SceneEffect2DFactrory<RgbwColor>(SceneEffectTypes.RgbwType, RgbwBufferManager));
			runtimeContent.Register(new SolidRgbwEffectFactory<Vector3D>(SolidRgbwEffect.Type3D, RgbwBufferManager));
			runtimeContent.Register(new IntensityAsWEffectFactory<Vector3D>(IntensityAsWEffect.Type3D, RgbwBufferManager));
			runtimeContent.Register(new Span2DTo3DEffectFactory<RgbwColor>(Span2DTo3DRgbwEffect.Type, RgbwBufferManager));
			runtimeContent.Register(new ColorAndIntensityAsRgbwEffectFactory<Vector3D>(ColorAndIntensityAsRgbwEffect.Type3D, RgbwBufferManager, IntensityBufferManager, ColorBufferManager));
			// The three post-render factories are built with no arguments, so they receive neither
			// a type descriptor nor any buffer manager from this method.
			runtimeContent.Register(new PostRenderColorEffectFactory());
			runtimeContent.Register(new PostRenderIntensityEffectFactory());
			runtimeContent.Register(new PostRenderRgbwEffectFactory());
			// Reached only after all registrations above have finished without throwing.
			_log.Info("Effects registered successfully.");
		}
	}
}
