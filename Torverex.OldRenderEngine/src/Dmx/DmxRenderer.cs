/*
 * Engine module that turns mapped channel data into DMX buffers on each stage state.
 * BeginStateDetailInit and EndStateDetailInit hold _sync across the init pass. Inside it,
 * InitStageStateDetail installs a configuration into a state that lacks it, together with new RGB
 * and RGBW live-model renderers and a DmxRenderResult sized from it, then clears that result for
 * the new frame. RenderOutput runs the installed configuration under _stateLock. Enabled takes the
 * same lock, so a toggle waits for a render in progress.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Contracts.Internal.Engine;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Dmx
{
    /// <summary>
    /// Turns channel data into per-universe DMX byte buffers. Changes under _sync only set
    /// _areStagesDirty, and the next stage init rebuilds the DmxRendererConfiguration from them.
    /// </summary>
    public sealed class DmxRenderer : EngineModule, IDmxRenderer
    {
        private readonly object _sync = new object();
        /// <summary>
        /// Factories are looked up by each channel manager's function class; a manager with no
        /// registered factory produces no renderer.
        /// </summary>
        private readonly Dictionary<Devices.Configuration.DeviceFunctionClass, DataRendererFactory> _dataRendererFactories =
            new Dictionary<Devices.Configuration.DeviceFunctionClass, DataRendererFactory>();

        private volatile IList<ChannelsManager> _channelsManagers;

        /// <summary>
        /// Kept separate from _sync, so universe and mapping edits do not wait for a frame being
        /// rendered.
        /// </summary>
        private readonly object _stateLock = new object();
        /// <summary>
        /// Universes created through this renderer. The renderer factories and each new DmxRendererConfiguration read
        /// this list.
        /// </summary>
        private readonly List<DmxOutputUniverse> _unsavedUniverses = new List<DmxOutputUniverse>(1000);
        /// <summary>
        /// The last configuration built. It is reused for every state until something sets
        /// _areStagesDirty, and it is only replaced inside InitStageStateDetail.
        /// </summary>
        private DmxRendererConfiguration _stateDetail;
        private volatile bool _enabled = true;
        /// <summary>
        /// Starts true so the first InitStageStateDetail builds a configuration.
        /// </summary>
        private volatile bool _areStagesDirty = true;

        private readonly ColorConversionConfigUpdater<ProPhotoColor> _colorConversionUpdater;
        private readonly ColorConversionConfigUpdater<RgbwColor> _rgbwConversionUpdater;

        private EventHandler _isEnabledChanged;

        public DmxRenderer(IList<ChannelsManager> channelManager, List<IConverter<ProPhotoColor>> converter, List<IConverter<RgbwColor>> rgbwConverter)
            : base("DMX Stage Module")
        {
            _channelsManagers = channelManager;

            _colorConversionUpdater = new ColorConversionConfigUpdater<ProPhotoColor>(converter, profile => new GenericColorConverter(profile), 512);
            _rgbwConversionUpdater = new ColorConversionConfigUpdater<RgbwColor>(rgbwConverter, profile => new DmxRgbwColorConverter(profile), 512);
        }

        public IList<ChannelsManager> ChannelsManagers
        {
            get
            {
                lock (_sync)
                {
                    return _channelsManagers;
                }
            }
            set
            {
                lock (_sync)
                {
                    // Only a different list instance marks stages dirty; edits made inside the
                    // same list are not detected here.
                    if (!ReferenceEquals(_channelsManagers, value))
                    {
                        _channelsManagers = value;
                        _areStagesDirty = true;
                    }
                }
            }
        }

        public bool Enabled
        {
            get => _enabled;
            set
            {
                // Compared without the lock, then set under _stateLock so a RenderOutput in
                // progress finishes first. The event fires after the lock is released.
                if (_enabled != value)
                {
                    lock (_stateLock)
                    {
                        _enabled = value;
                    }

                    _isEnabledChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public ColorConversionConfigUpdater<ProPhotoColor> ColorConversionUpdater => _colorConversionUpdater;

        public ColorConversionConfigUpdater<RgbwColor> RgbwConversionUpdater => _rgbwConversionUpdater;

        public event EventHandler IsEnabledChanged
        {
            // Lock-free subscription: combine with a snapshot and publish with CompareExchange,
            // retrying if another thread changed the delegate in between.
            add
            {
                EventHandler eventHandler = _isEnabledChanged;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(comparand, value);
                    eventHandler = Interlocked.CompareExchange(ref _isEnabledChanged, value2, comparand);
                }
                while (eventHandler != comparand);
            }
            remove
            {
                EventHandler eventHandler = _isEnabledChanged;
                EventHandler comparand;
                do
                {
                    comparand = eventHandler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(comparand, value);
                    eventHandler = Interlocked.CompareExchange(ref _isEnabledChanged, value2, comparand);
                }
                while (eventHandler != comparand);
            }
        }

        /// <summary>
        /// The universe exists immediately but is rendered only after the next init pass rebuilds
        /// the configuration.
        /// </summary>
        public DmxOutputUniverse CreateUniverse(Guid id, int length = 512)
        {
            DmxOutputUniverse universe = new DmxOutputUniverse(this, length, id);
            lock (_sync)
            {
                _unsavedUniverses.Add(universe);
                _areStagesDirty = true;
            }
            return universe;
        }

        public bool DeleteUniverse(DmxOutputUniverse universe)
        {
            lock (_sync)
            {
                if (_unsavedUniverses.Remove(universe))
                {
                    _areStagesDirty = true;
                    return true;
                }
                return false;
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _unsavedUniverses.Clear();
                _areStagesDirty = true;
            }
        }

        public void SetUniverseLength(DmxOutputUniverse universe, int length)
        {
            // SetLength runs under _sync, so it cannot interleave with a configuration rebuild
            // during an init pass.
            lock (_sync)
            {
                // Note that the operation is not actually performed until the next time a state is rendered
                universe.SetLength(length);
                _areStagesDirty = true;
            }
        }

        /// <summary>
        /// Holds _sync for the whole init pass, so no universe or mapping change can land between
        /// the dirty check and the install. EndStateDetailInit must run on the same thread to
        /// release it.
        /// </summary>
        public override void BeginStateDetailInit()
        {
            System.Threading.Monitor.Enter(_sync);
        }

        public override void InitStageStateDetail(IStageState state)
        {
            if (_enabled)
            {
                if (_areStagesDirty)
                {
                    // The rebuild reads the channel managers, factories and universe list, all of
                    // which are protected by the _sync held since BeginStateDetailInit.
                    _stateDetail = CreateStageStateDetails();
                    _areStagesDirty = false;
                }

                // Don't set the stage state detail to be the same stage as it will cause the buffers to clear.
                if (state.FindDetail(DmxRendererConfiguration.Key) != _stateDetail)
                {
                    // The configuration is always installed together with a result built from it,
                    // so buffer i matches Universes[i] of the configuration in that state.
                    state.SetDetail(_stateDetail);
                    state.SetDetail(new RgbLiveModelRenderer(ColorConversionUpdater));
                    state.SetDetail(new RgbwLiveModelRenderer(RgbwConversionUpdater));
                    state.SetDetail(new DmxRenderResult(_stateDetail));
                }

                ((DmxRenderResult) state.FindDetail(DmxRenderResult.Key))?.Clear();
            }
            else
            {
                // Disabled: removes the configuration from the state, and if one was there, marks
                // stages dirty so the next enabled init builds a fresh one.
                bool changed = state.DeleteDetail(DmxRendererConfiguration.Key);
                _areStagesDirty |= changed;
            }
        }

        public override void EndStateDetailInit()
        {
            System.Threading.Monitor.Exit(_sync);
        }

        public override void RenderOutput(IStageState state)
        {
            lock (_stateLock)
            {
                // Checked again under _stateLock because a state initialized while enabled may
                // reach rendering after Enabled was turned off.
                if (_enabled)
                {
                    DmxRendererConfiguration configuration = state.FindDetail(DmxRendererConfiguration.Key) as DmxRendererConfiguration;
                    DmxRenderResult result = state.FindDetail(DmxRenderResult.Key) as DmxRenderResult;
                    // Nothing is rendered when the state carries no configuration, for example
                    // after it was deleted while disabled.
                    configuration?.Render(result, state);
                }
            }
        }

        public override void Initialize()
        {
        }

        public override void Deinitialize()
        {
        }

        public override void UpdateStage(IStageState state)
        {
        }

        public override void DispatchOutput(long outputTime, IStageState state)
        {
        }

        /// <summary>
        /// Stage state details are created during the preload process.
        /// </summary>
        public override IStageStateDetail CreateStageStateDetail()
        {
            return null;
        }

        public void RegisterDataRendererFactory(DataRendererFactory factory)
        {
            // Runs without _sync, and Dictionary.Add throws ArgumentException when a factory for
            // that function class is already registered.
            _dataRendererFactories.Add(factory.FunctionClass, factory);
        }

        /// <summary>
        /// Each mapping call only edits the universe and marks stages dirty; output changes after
        /// the next init pass.
        /// </summary>
        void IDmxRenderer.MapChannels(DmxOutputUniverse universe, int[] channels, int[] baseAddress, int[] offset, IDmxDataRenderer renderer)
        {
            lock (_sync)
            {
                universe.AddChannelMapping(channels, baseAddress, offset, renderer);
                _areStagesDirty = true;
            }
        }

        void IDmxRenderer.UnMapChannels(DmxOutputUniverse universe, int[] channels, int[] baseAddress, int[] offset, IDmxDataRenderer renderer)
        {
            lock (_sync)
            {
                universe.RemoveChannelMapping(channels, baseAddress, offset, renderer);
                _areStagesDirty = true;
            }
        }

        void IDmxRenderer.UnMapAllChannels(DmxOutputUniverse universe, IDmxDataRenderer renderer)
        {
            lock (_sync)
            {
                universe.RemoveAllChannelMappings(renderer);
                _areStagesDirty = true;
            }
        }

        /// <summary>
        /// Runs with _sync held. Renderers follow channel-manager order and skip managers without a
        /// factory; for example, three managers with factories for only two of their classes yield
        /// two renderers.
        /// </summary>
        private DmxRendererConfiguration CreateStageStateDetails()
        {
            // Create the channel data renderers.
            int count = _channelsManagers.Count;
            List<ChannelDataRenderer> channelDataRenderers = new List<ChannelDataRenderer>(count);
            for (int i = 0; i < count; i++)
            {
                if (_dataRendererFactories.TryGetValue(_channelsManagers[i].FunctionClass, out DataRendererFactory factory))
                    channelDataRenderers.Add(factory.Create(_unsavedUniverses, _channelsManagers[i].Key));
            }

            // The configuration gets an array copy of the universe list, so later CreateUniverse
            // calls leave it unchanged, while the factories above were handed the list itself.
            return new DmxRendererConfiguration(channelDataRenderers.ToArray(), _unsavedUniverses.ToArray());
        }
    }
}
