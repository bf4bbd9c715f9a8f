using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.Core
{

    /// <summary>
    /// Renderer for LiveAnimationEffect objects
    /// </summary>
    internal abstract class LiveAnimationEffectRenderer
    {
        /// <summary>Begins rendering</summary>
        public abstract void BeginRendering(Sequencer.Engine.Sequencer sequencer, StageState state);

        /// <summary>
        /// Copies the current channel values of the active sequence into the layer buffer and then
        /// clears the channels, so that a later step can render the next layer into empty channels.
        /// </summary>
        public abstract void RenderData(Sequencer.Engine.Sequencer sequencer, StageState state, SequenceImpl sequenceImpl);

        /// <summary>
        /// Blends the freshly rendered channels over the saved layer buffer using the sequence
        /// opacity as a percentage.
        /// </summary>
        public abstract void RenderOpacity(Sequencer.Engine.Sequencer sequencer, StageState state, SequenceImpl sequenceImpl);

        /// <summary>Ends rendering</summary>
        public abstract void EndRendering(Sequencer.Engine.Sequencer sequencer, StageState state);
    }


    /// <summary>
    /// Renderer for LiveAnimationEffect objects
    /// </summary>
    internal abstract class LiveAnimationEffectRenderer<TColor> : LiveAnimationEffectRenderer
    {
        private readonly ValueBufferManager<TColor> _valueBufferManager;
        private readonly object _syncRoot;
        /// <summary>
        /// Allocated in BeginRendering only when the stage state holds channel values of this color
        /// type, and released in EndRendering.
        /// </summary>
        private ValueBuffer<TColor> _buffer;
        /// <summary>
        /// Zero means no buffer is held; RenderData, RenderOpacity and EndRendering all do nothing
        /// while it is zero.
        /// </summary>
        private int _length;

        protected LiveAnimationEffectRenderer(ValueBufferManager<TColor> valueBufferManager)
        {
            _syncRoot = new object();
            _valueBufferManager = valueBufferManager;
        }

        /// <summary>Begins rendering</summary>
        public override void BeginRendering(Sequencer.Engine.Sequencer sequencer, StageState state)
        {
            lock (_syncRoot)
            {
                var manager = sequencer.GetChannelManager<TColor>();
                var values = state.FindDetail(manager.Key) as ChannelsValues<TColor>;
                if (values != null)
                {
                    // The buffer length follows the channel count of this frame, so each frame may
                    // allocate a buffer of a different size.
                    _length = values.Values.Length;
                    _valueBufferManager.BufferLength = _length;
                    _buffer = _valueBufferManager.AllocateBuffer(_length);
                    if (_length > 0)
                    {
                        // Clears the allocated buffer, so that a sequence that never reaches
                        // RenderData blends against default colors.
                        var buffer = _buffer.Data;
                        for (var i = 0; i < _length; ++i)
                        {
                            buffer[i] = default(TColor);
                        }
                    }
                }
            }
        }

        public override void RenderData(Sequencer.Engine.Sequencer sequencer, StageState state, SequenceImpl sequenceImpl)
        {
            // The length check happens outside the lock and gives a quick exit when BeginRendering
            // found no channels.
            if (sequenceImpl.IsActive && _length > 0)
            {
                lock (_syncRoot)
                {
                    var manager = sequencer.GetChannelManager<TColor>();
                    var values = state.FindDetail(manager.Key) as ChannelsValues<TColor>;
                    if (values != null)
                    {
                        // Saves the lower layer first; clearing afterwards gives the sequence's
                        // own rendering a blank target.
                        CopyTo(_buffer, values, _length);
                        ClearBuffer(values);
                    }
                }
            }
        }

        public override void RenderOpacity(Sequencer.Engine.Sequencer sequencer, StageState state, SequenceImpl sequenceImpl)
        {
            if (sequenceImpl.IsActive && _length > 0)
            {
                lock (_syncRoot)
                {
                    var manager = sequencer.GetChannelManager<TColor>();
                    var values = state.FindDetail(manager.Key) as ChannelsValues<TColor>;
                    if (values != null)
                    {
                        // Opacity is held as a percentage, so 50 becomes 0.5 here.
                        Blend(_buffer, values, sequenceImpl.Opacity / 100f);
                    }
                }
            }
        }

        /// <summary>Ends rendering</summary>
        public override void EndRendering(Sequencer.Engine.Sequencer sequencer, StageState state)
        {
            // Only the frame that allocated a buffer releases it, and resetting the length stops a
            // second release from happening.
            if (_length > 0)
            {
                lock (_syncRoot)
                {
                    _buffer.Release();
                }
                _length = 0;
            }
        }

        /// <summary>Copies the given channel values into the buffer</summary>
        /// <param name="buffer">Buffer receiving the channel data</param>
        /// <param name="values">Source channel values</param>
        /// <param name="numChannels">Number of channels</param>
        protected abstract void CopyTo(ValueBuffer<TColor> buffer, ChannelsValues<TColor> values, int numChannels);

        /// <summary>Blends pixels from the given source channel data with the target channel pixels and opacity</summary>
        /// <param name="buffer">Buffer with generated layer channel data</param>
        /// <param name="values">Target channel values</param>
        /// <param name="opacity">opacity 0-1</param>
        protected abstract void Blend(ValueBuffer<TColor> buffer, ChannelsValues<TColor> values, float opacity);

        /// <summary>Clear channel data</summary>
        public void ClearBuffer(ChannelsValues<TColor> values)
        {
            var data = values.Values;
            for (var i = 0; i < data.Length; ++i)
            {
                data[i] = default(TColor);
            }
        }
    }


    /// <summary>
    /// Renderer for RGB LiveAnimationEffect objects
    /// </summary>
    internal sealed class RgbLiveAnimationEffectRenderer : LiveAnimationEffectRenderer<RgbwColor>
    {
        public RgbLiveAnimationEffectRenderer()
            : base(new ValueBufferManager<RgbwColor>(32))
        {
        }

        /// <summary>Blends pixels from the given source channel data with the target channel pixels and opacity</summary>
        /// <param name="buffer">Buffer with generated layer channel data</param>
        /// <param name="values">Target channel values</param>
        /// <param name="opacity">opacity 0-1</param>
        protected override unsafe void Blend(ValueBuffer<RgbwColor> buffer, ChannelsValues<RgbwColor> values, float opacity)
        {
            // This loop runs over the target length and assumes the buffer holds at least as many
            // entries, which BeginRendering sizes from the same channel values.
            var count = values.Values.Length;

            fixed (RgbwColor* bufferPtr = buffer.Data)
            {
                fixed (RgbwColor* valuesPtr = values.Values)
                {
                    for (var i = 0; i < count; ++i)
                    {
                        // The layer's own alpha is scaled by the sequence opacity; for example A =
                        // 0.8 at opacity 0.5 gives an effective alpha of 0.4.
                        var alpha = valuesPtr[i].A * opacity;
                        var inverseAlpha = 1f - alpha;
                        // Layer color over buffer color, for example R = 1 over 0.2 at alpha 0.4
                        // gives 1*0.4 + 0.6*0.2 = 0.52.
                        valuesPtr[i].R = valuesPtr[i].R * alpha + inverseAlpha * bufferPtr[i].R;
                        valuesPtr[i].G = valuesPtr[i].G * alpha + inverseAlpha * bufferPtr[i].G;
                        valuesPtr[i].B = valuesPtr[i].B * alpha + inverseAlpha * bufferPtr[i].B;
                        valuesPtr[i].W = valuesPtr[i].W * alpha + inverseAlpha * bufferPtr[i].W;
                        // The result alpha is alpha plus the remainder covered by the buffer; at
                        // alpha 0.4 over buffer alpha 1 this gives 1.
                        valuesPtr[i].A = alpha + inverseAlpha * bufferPtr[i].A;
                    }
                }
            }
        }

        /// <summary>Copies the given channel values into the buffer</summary>
        /// <param name="buffer">Buffer receiving the channel data</param>
        /// <param name="values">Source channel values</param>
        /// <param name="numChannels">Number of channels</param>
        protected override unsafe void CopyTo(ValueBuffer<RgbwColor> buffer, ChannelsValues<RgbwColor> values, int numChannels)
        {
            fixed (RgbwColor* bufferPtr = buffer.Data)
            {
                fixed (RgbwColor* valuesPtr = values.Values)
                {
                    for (var i = 0; i < numChannels; ++i)
                    {
                        bufferPtr[i] = valuesPtr[i];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runtime renderer of a fade configuration
    /// </summary>
    internal sealed class FadeConfigurationRenderer : RuntimeContentObject
    {
        /// <summary>constructor</summary>
        public FadeConfigurationRenderer(RuntimeContent runtimeContent, Guid parentId, object source)
            : base(runtimeContent, FadeConfiguration.Type, parentId, source)
        {
        }

        private InterpolationType _interpolationType;
        public long Length { get; private set; }
        public bool IsEnabled { get; private set; }

        public float InterpolateValue(long time, float startValue, float finalValue)
        {
            // Gives the progress from 0 to 1. A Length of zero makes this a division by zero,
            // which in float yields infinity or NaN rather than throwing an exception.
            var interpolationValue = (float) time/Length;

            switch (_interpolationType)
            {
                case InterpolationType.Linear:
                    // At progress 0.25 from 0 to 1, this yields 0.25.
                    return startValue*(1f - interpolationValue) + finalValue*interpolationValue;
                case InterpolationType.QuadIn:
                    // At progress 0.25 from 0 to 1, this yields 0.0625, so the value starts
                    // slowly.
                    return startValue*(1f - interpolationValue * interpolationValue) +
                           finalValue*interpolationValue * interpolationValue;
                case InterpolationType.QuadOut:
                    // At progress 0.25 from 0 to 1, this yields 1 - 0.75*0.75 = 0.4375, so the
                    // value starts quickly.
                    return finalValue * (1f - (1f - interpolationValue) * (1f - interpolationValue)) +
                           startValue * (1f - interpolationValue) * (1f - interpolationValue);
                default:
                    // Any other interpolation type jumps straight to the final value.
                    return finalValue;
            }
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);
            Length = specification.GetPropertyValue(FadeConfiguration.PropertyLength);
            IsEnabled = specification.GetPropertyValue(FadeConfiguration.PropertyIsEnabled);
            _interpolationType = specification.GetPropertyValue(FadeConfiguration.PropertyInterpolation);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Description == FadeConfiguration.PropertyLength)
            {
                Length = ((RuntimeProperty<long>)property).Value;
            }
            else if (property.Description == FadeConfiguration.PropertyInterpolation)
            {
                _interpolationType = ((RuntimeProperty<InterpolationType>)property).Value;
            }
            else if (property.Description == FadeConfiguration.PropertyIsEnabled)
            {
                IsEnabled = ((RuntimeProperty<bool>)property).Value;
            }
        }
    }


    /// <summary>
    /// Base renderer for content objects rendered with an opacity
    /// </summary>
    internal abstract class ContentItemRenderer : RuntimeContentObject
    {
        /// <summary>constructor</summary>
        protected ContentItemRenderer(RuntimeContent runtimeContent, ContentObjectType contentObjectType, Guid parentId, object source)
            : base(runtimeContent, contentObjectType, parentId, source)
        {
        }

        /// <summary>Renders the content</summary>
        protected abstract void RenderContent(Sequencer.Engine.Sequencer sequencer, StageState state, float opacity);

        /// <summary>Render</summary>
        public void Render(Sequencer.Engine.Sequencer sequencer, StageState state, float opacity)
        {
            RenderContent(sequencer, state, opacity);
        }
    }


    /// <summary>
    /// SequenceItemRenderer
    /// </summary>
    internal abstract class SequenceItemRenderer : RuntimeContentObject
    {
        /// <summary>constructor</summary>
        protected SequenceItemRenderer(RuntimeContent runtimeContent, ContentObjectType contentObjectType, Guid parentId, object source)
            : base(runtimeContent, contentObjectType, parentId, source)
        {
        }

        protected override void OnInitializing(DesignTimeContentObject specification)
        {
            base.OnInitializing(specification);
            Start = specification.GetPropertyValue(SequenceItem.PropertyStart);
            Length = specification.GetPropertyValue(SequenceItem.PropertyLength);
            Offset = specification.GetPropertyValue(SequenceItem.PropertyOffset);
            _itemIsEnabled = specification.GetPropertyValue(SequenceItem.PropertyIsEnabled);
        }

        protected override void OnPropertyChanged(RuntimeProperty property)
        {
            base.OnPropertyChanged(property);
            if (property.Description == SequenceItem.PropertyStart)
            {
                Start = ((RuntimeProperty<long>) property).Value;
            }
            else if (property.Description == SequenceItem.PropertyLength)
            {
                Length = ((RuntimeProperty<long>) property).Value;
            }
            else if (property.Description == SequenceItem.PropertyOffset)
            {
                Offset = ((RuntimeProperty<long>) property).Value;
            }
            else if (property.Description == SequenceItem.PropertyIsEnabled)
            {
                _itemIsEnabled = ((RuntimeProperty<bool>) property).Value;
            }
            else if (property.Description == Torverex.Content.Model.Animation.PropertyAnimator.PropertyAnimations)
            {
                // Only children that are AnimationTransformationRenderer are kept; any other kind
                // of child is ignored.
                _transformations = GetTransformations(((RuntimeProperty<IList<RuntimeContentObject>>) property).Value);
            }
        }

        public long Start { get; private set; }
        public long Length { get; private set; }
        public long Offset { get; private set; }
        private bool _itemIsEnabled;

        private AnimationTransformationRenderer[] _transformations = AnimationTransformationRenderer.Empty;
        protected static readonly int ProcessorCount = System.Environment.ProcessorCount;

        /// <summary>Render</summary>
        protected abstract void RenderItem(Sequencer.Engine.Sequencer sequencer, StageState state, long relativeItemTime, float baseOpacity);

        internal void Render(Sequencer.Engine.Sequencer sequencer, StageState state, long relativeItemTime, float baseOpacity)
        {
            // A disabled item renders nothing and does not advance its animations.
            if (_itemIsEnabled)
            {
                // Animations are interpolated before the opacity is computed and before rendering,
                // so RenderItem sees the property values for this time.
                TransformAnimation(relativeItemTime);
                var opacity = RenderFadeConfigurations(relativeItemTime, baseOpacity);
                RenderItem(sequencer, state, relativeItemTime, opacity);
            }
        }

        /// <summary>
        /// Fade-in takes priority over fade-out. When the two overlap on a short item, only the
        /// fade-in is applied during that overlap.
        /// </summary>
        private float RenderFadeConfigurations(long relativeItemTime, float baseOpacity)
        {
            // first check fade in
            var fadeIn = (FadeConfigurationRenderer) GetPropertyValue(SequenceItem.PropertyFadeInConfiguration);
            // The fade-in covers the times from 0 up to, but not including, Length.
            if ((fadeIn != null) && (fadeIn.IsEnabled) && (fadeIn.Length > relativeItemTime))
            {
                return fadeIn.InterpolateValue(relativeItemTime, 0f, baseOpacity);
            }

            // check fade out
            var fadeOut = (FadeConfigurationRenderer) GetPropertyValue(SequenceItem.PropertyFadeOutConfiguration);
            if ((fadeOut != null) && (fadeOut.IsEnabled))
            {
                // For example, an item of Length 1000 with a fade-out of 200 starts fading at 800;
                // times after 800 map to 1 through 200.
                var fadeoutStart = Length - fadeOut.Length;
                if (fadeoutStart < relativeItemTime)
                {
                    return fadeOut.InterpolateValue(relativeItemTime - fadeoutStart, baseOpacity, 0f);
                }
            }

            return baseOpacity;
        }


        private void TransformAnimation(long relativeItemTime)
        {
            foreach (var animation in _transformations)
            {
                animation.Interpolate(relativeItemTime);
            }
        }

        /// <summary>
        /// Returns the shared Empty array for a null or empty list, so callers never get null.
        /// </summary>
        private static AnimationTransformationRenderer[] GetTransformations(IList<RuntimeContentObject> animations)
        {
            if (animations != null)
            {
                var count = animations.Count;
                if (count > 0)
                {
                    var list = new List<AnimationTransformationRenderer>(count);
                    for (var i = 0; i < count; i++)
                    {
                        var transformation = animations[i] as AnimationTransformationRenderer;
                        if (transformation != null)
                        {
                            list.Add(transformation);
                        }
                    }
                    return list.ToArray();
                }
            }
            return AnimationTransformationRenderer.Empty;
        }
    }


    /// <summary>
    /// Base renderer for sequence items
    /// </summary>
    internal abstract class SequenceItemRenderer<TColor> : SequenceItemRenderer
    {
        private readonly ValueBufferManager<TColor> _bufferManager;

        protected SequenceItemRenderer(RuntimeContent runtimeContent, ContentObjectType contentObjectType, Guid parentId, ValueBufferManager<TColor> bufferManager, object source)
            : base(runtimeContent, contentObjectType, parentId, source)
        {
            _bufferManager = bufferManager;
        }

        internal ValueBufferManager<TColor> BufferManager => _bufferManager;

        public abstract void GetRows(ValueBuffer<TColor> baseListToBlend, ValueBuffer<TColor> toBlend, float opacity);

    }


    /// <summary>
    /// Renderer for a LiveAnimationEffect representation of the data being played during the experience
    /// </summary>
    internal sealed class PreviewTestChannelDataRenderer : TestingTool.TestChannelDataRenderer
    {
        private readonly LiveModelChannelsManager<ProPhotoColor> _valueFactory;

        public PreviewTestChannelDataRenderer(ContentRenderPipeline renderPipeline, object key)
            : base(Rendering.Faders.RgbFaderFuncSpec.Class, key)
        {
            _valueFactory = renderPipeline.GetLiveModelChannelsManager<ProPhotoColor>(FunctionClass);
        }

        /// <summary>Renders the test pattern</summary>
        /// <param name="state">Render state</param>
        /// <param name="channelValues">List of channel values to render</param>
        public override void Render(StageState state, IList<TestingTool.TestPatternChannelData> channelValues)
        {
            var colors = GetChannelValues(state) as ProPhotoColor[];
            if (colors != null)
            {
                foreach (var channelValue in channelValues)
                {
                    // Find color for the corresponding channel
                    var index = _valueFactory.GetChannelIndex(channelValue.Channel);
                    // Channels that are unknown, where the index is negative, or that lie outside
                    // the current frame are skipped.
                    if ((index >= 0) && (index < colors.Length))
                    {
                        colors[index] = channelValue.Color;
                    }
                }
            }
        }

        /// <summary>
        /// Transforms a detail on a ClockEvent into a channel values data object
        /// </summary>
        /// <param name="state">Clock state object that contains a reference to the detail object</param>
        /// <returns>ChannelsValueModel object that represents the playback</returns>
        protected override object GetChannelValues(StageState state)
        {
            return (state.FindDetail(ChannelValuesKey) as ChannelsValues<ProPhotoColor>)?.Values;
        }
    }

    /// <summary>
    /// Testpattern renderer for preview function class
    /// </summary>
    internal sealed class PreviewChannelDataRenderFactory : RgbChannelDataRenderFactory
    {
        public PreviewChannelDataRenderFactory()
            : base(Rendering.Faders.RgbFaderFuncSpec.Class)
        {
        }

        public override TestingTool.TestChannelDataRenderer CreateInstance(ContentRenderPipeline renderPipeline, object key)
        {
            return new PreviewTestChannelDataRenderer(renderPipeline, key);
        }
    }


    /// <summary>
    /// Renderer for a LiveAnimationEffect representation of intensity data
    /// </summary>
    internal sealed class RgbxLiveAnimationEffectChannelDataRenderer : TestingTool.TestChannelDataRenderer
    {
        private readonly LiveModelChannelsManager<HdrIntensity> _valueFactory;

        public RgbxLiveAnimationEffectChannelDataRenderer(ContentRenderPipeline renderPipeline, object key)
            : base(Rendering.Faders.IntensityFaderFuncSpec.Class, key)
        {
            _valueFactory = renderPipeline.GetLiveModelChannelsManager<HdrIntensity>(FunctionClass);
        }

        /// <summary>Renders the test pattern</summary>
        /// <param name="state">Render state</param>
        /// <param name="channelValues">List of channel values to render</param>
        public override void Render(StageState state, IList<TestingTool.TestPatternChannelData> channelValues)
        {
            var colors = GetChannelValues(state) as HdrIntensity[];
            if (colors != null)
            {
                foreach (var channelValue in channelValues)
                {
                    // Find color for the corresponding channel
                    var index = _valueFactory.GetChannelIndex(channelValue.Channel);
                    if ((index >= 0) && (index < colors.Length))
                    {
                        colors[index] = ToIntensity(channelValue.Color);
                    }
                }
            }
        }

        private static HdrIntensity ToIntensity(ProPhotoColor color)
        {
            // Rec. 601 luma weights; for example, pure red with R = 1 gives an intensity of 0.299.
            return new HdrIntensity(0.299f * color.R + 0.587f * color.G + 0.114f * color.B, color.A);
        }

        /// <summary>
        /// Transforms a detail on a ClockEvent into a channel values data object
        /// </summary>
        /// <param name="state">Clock state object that contains a reference to the detail object</param>
        /// <returns>ChannelsValueModel object that represents the playback</returns>
        protected override object GetChannelValues(StageState state)
        {
            return (state.FindDetail(ChannelValuesKey) as ChannelsValues<HdrIntensity>)?.Values;
        }
    }


    /// <summary>
    /// Intensity channel data renderer factory
    /// </summary>
    internal sealed class RgbxChannelDataRenderFactory : RgbChannelDataRenderFactory
    {
        public RgbxChannelDataRenderFactory()
            : base(Rendering.Faders.IntensityFaderFuncSpec.Class)
        {
        }

        public override TestingTool.TestChannelDataRenderer CreateInstance(ContentRenderPipeline renderPipeline, object key)
        {
            return new RgbxLiveAnimationEffectChannelDataRenderer(renderPipeline, key);
        }
    }


    /// <summary>
    /// Renderer for a LiveAnimationEffect representation of RGBW DMX data
    /// </summary>
    internal sealed class RgbwLiveAnimationEffectChannelDataRenderer : TestingTool.TestChannelDataRenderer
    {
        private readonly LiveModelChannelsManager<RgbwColor> _valueFactory;

        public RgbwLiveAnimationEffectChannelDataRenderer(ContentRenderPipeline renderPipeline, object key)
            : base(Rendering.Faders.RgbwFaderFuncSpec.Class, key)
        {
            _valueFactory = renderPipeline.GetLiveModelChannelsManager<RgbwColor>(FunctionClass);
        }

        /// <summary>Renders the test pattern</summary>
        /// <param name="state">Render state</param>
        /// <param name="channelValues">List of channel values to render</param>
        public override void Render(StageState state, IList<TestingTool.TestPatternChannelData> channelValues)
        {
            var colors = GetChannelValues(state) as RgbwColor[];
            if (colors != null)
            {
                foreach (var channelValue in channelValues)
                {
                    // Find color for the corresponding channel
                    var index = _valueFactory.GetChannelIndex(channelValue.Channel);
                    if ((index >= 0) && (index < colors.Length))
                    {
                        colors[index] = ToRgbw(channelValue.Color);
                    }
                }
            }
        }

        private static RgbwColor ToRgbw(ProPhotoColor color)
        {
            // White is the Rec. 601 luma of the color, while R, G and B are kept unchanged rather
            // than reduced by it.
            float white = 0.299f*color.R + 0.587f*color.G + 0.114f*color.B;
            return new RgbwColor(color.R, color.G, color.B, white, color.A);
        }

        /// <summary>
        /// Transforms a detail on a ClockEvent into a channel values data object
        /// </summary>
        /// <param name="state">Clock state object that contains a reference to the detail object</param>
        /// <returns>ChannelsValueModel object that represents the playback</returns>
        protected override object GetChannelValues(StageState state)
        {
            return (state.FindDetail(ChannelValuesKey) as ChannelsValues<RgbwColor>)?.Values;
        }
    }


    /// <summary>
    /// RGBW channel data renderer factory
    /// </summary>
    internal sealed class RgbwChannelDataRenderFactory : RgbChannelDataRenderFactory
    {
        public RgbwChannelDataRenderFactory()
            : base(Rendering.Faders.RgbwFaderFuncSpec.Class)
        {
        }

        public override TestingTool.TestChannelDataRenderer CreateInstance(ContentRenderPipeline renderPipeline, object key)
        {
            return new RgbwLiveAnimationEffectChannelDataRenderer(renderPipeline, key);
        }
    }


    /// <summary>
    /// Defines a class for rendering test patterns
    /// </summary>
    internal abstract class RgbChannelDataRenderFactory
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="functionClass">Supported function class</param>
        protected RgbChannelDataRenderFactory(Devices.Configuration.DeviceFunctionClass functionClass)
        {
            FunctionClass = functionClass;
        }

        /// <summary>Gets the function class that is supported by the object</summary>
        public Devices.Configuration.DeviceFunctionClass FunctionClass { get; }

        /// <summary>Creates an instance of the object</summary>
        /// <param name="renderPipeline">Content render pipeline</param>
        /// <param name="key">Channel values key</param>
        /// <returns>Returns a channel data renderer</returns>
        public abstract TestingTool.TestChannelDataRenderer CreateInstance(ContentRenderPipeline renderPipeline, object key);
    }

    /// <summary>
    /// Comparer of test channel data based on DMX universe IDs first and then by DMX address of the channel
    /// </summary>
    internal sealed class TestChannelDataComparer : IComparer<TestingTool.TestPatternChannelData>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TestChannelDataComparer()
        {
        }

        /// <summary>
        /// Compares two test pattern channel data based on DMX universe IDs first and then by DMX address of the channel
        /// </summary>
        /// <param name="x">First test pattern channel data</param>
        /// <param name="y">Second test pattern channel data</param>
        /// <returns>Returns a negative value if first test pattern channel data is less, 0 if they are equal and otherwise a positive value</returns>
        public int Compare(TestingTool.TestPatternChannelData x, TestingTool.TestPatternChannelData y)
        {
            // Orders first by universe, then by address within a universe.
            if (!x.DmxUniverseId.Equals(y.DmxUniverseId))
            {
                return x.DmxUniverseId.CompareTo(y.DmxUniverseId);
            }

            // Subtraction is used as the comparison result; this only orders correctly while the
            // difference fits in an int.
            return x.DmxAddress - y.DmxAddress;
        }
    }
}
