/*
 * Drives test patterns onto DMX output universes as an engine module, while collecting the
 * universes and channel mappings that data renderers register. Setters and IDmxRenderer calls
 * change state under _syncRoot and set _isDirty. BeginStateDetailInit holds _syncRoot until
 * EndStateDetailInit, and in between InitStageStateDetail rebuilds the DMX configuration and
 * re-initializes the pattern renderer when dirty, then installs the configuration's details on the
 * stage state. RenderOutput, under _universeSyncRoot, runs the current pattern renderer and then
 * renders the configuration into the DmxRenderResult. Nothing is built or rendered while Enabled
 * is false.
 */
namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    using Core;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Contracts.Internal.Engine;
    using Dmx;
    using Devices.Configuration;
    using Channels;
    using Devices.Configuration.Descriptors;
    using Devices.Contracts.Internal.Configuration;
    using Devices.Contracts.Internal.Configuration.Attributes;
    using Devices.Interfaces.Dmx.Topology;
    using Rendering.Data;
    using Scripting.Compatibility;
    using Dmx.LiveModel;
    using System.Diagnostics.CodeAnalysis;

    public sealed class TestingToolDmxRenderer : EngineModule, IDmxRenderer
    {
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Both registries are keyed by function class, and Add throws on a second factory for the
        /// same class.
        /// </summary>
        private readonly Dictionary<DeviceFunctionClass, DataRendererFactory> _dataRendererRegistry = new Dictionary<DeviceFunctionClass, DataRendererFactory>();
        private readonly Dictionary<DeviceFunctionClass, TestChannelDataRendererFactory> _patternChannelRendererRegistry = new Dictionary<DeviceFunctionClass, TestChannelDataRendererFactory>();
        private readonly ColorConversionConfigUpdater<ProPhotoColor> _conversionUpdater;
        private readonly ColorConversionConfigUpdater<RgbwColor> _rgbwConversionUpdater;
        private readonly ContentRenderPipeline _renderPipeline;
        private readonly object _universeSyncRoot = new object();
        /// <summary>
        /// Universes are kept in creation order. BuildDmxStageStateDetail copies them into an
        /// array, so additions and removals reach output only at the next rebuild.
        /// </summary>
        private readonly List<DmxOutputUniverse> _universes = new List<DmxOutputUniverse>(1000);
        /// <summary>
        /// Configuration from the last rebuild. It is compared by reference with the stage state's
        /// detail to decide whether to reinstall.
        /// </summary>
        private DmxRendererConfiguration _stageStateDetail;
        private volatile ICollection<IAttributedElement> _currentSelectedItems;
        private volatile IList<ChannelsManager> _channelManagers;
        private volatile bool _isEnabled;
        /// <summary>
        /// Set by each state change below that needs a rebuild, and cleared only by
        /// InitStageStateDetail.
        /// </summary>
        private volatile bool _isDirty;
        private volatile ITestPatternRenderer _testingToolPatternRenderer;


        public TestingToolDmxRenderer(ContentRenderPipeline renderPipeline, List<IConverter<ProPhotoColor>> converter, List<IConverter<RgbwColor>> rgbwConverter)
            : base(Strings.TestingToolDmxRenderer_ContentRenderer)
        {
            //Preparing pipeline: remember for later to handle this in the initialize
            _channelManagers = renderPipeline.ChannelsManagers;

            //Prepare the conversion updaters
            _conversionUpdater = new ColorConversionConfigUpdater<ProPhotoColor>(converter, colorProfile => new GenericColorConverter(colorProfile), 512);
            _rgbwConversionUpdater = new ColorConversionConfigUpdater<RgbwColor>(rgbwConverter, colorProfile => new DmxRgbwColorConverter(colorProfile), 512);
            _renderPipeline = renderPipeline;

            // Each factory covers one function class.
            RegisterPatternChannelRendererFactory(new IntensityTestChannelDataRendererFactory());
            RegisterPatternChannelRendererFactory(new ColorTestChannelDataRendererFactory());
            RegisterPatternChannelRendererFactory(new RgbwTestChannelDataRendererFactory());
        }

        public ITestPatternRenderer CurrenTestPatternRenderer
        {
            get => _testingToolPatternRenderer;
            set
            {
                // Only a different reference marks the state dirty, so reassigning the same
                // renderer causes no rebuild.
                lock (_syncRoot)
                    if (_testingToolPatternRenderer != value)
                    {
                        _testingToolPatternRenderer = value;
                        _isDirty = true;
                    }
            }
        }

        public ICollection<IAttributedElement> SelectedItems
        {
            get => _currentSelectedItems;
            set
            {
                lock (_syncRoot)
                {
                    // Stores a copy, so later changes to the caller's collection do not reach the
                    // renderer. A null value throws from the List constructor.
                    _currentSelectedItems = new List<IAttributedElement>(value);
                    _isDirty = true;
                }
            }
        }

        public bool Enabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    // Takes _universeSyncRoot rather than _syncRoot, so a toggle waits for any
                    // RenderOutput in progress. The event is raised after the lock is released.
                    lock (_universeSyncRoot)
                    {
                        _isEnabled = value;
                        _isDirty = true;
                    }
                    OnIsEnabledChanged(EventArgs.Empty);
                }
            }
        }

        ColorConversionConfigUpdater<ProPhotoColor> IDmxRenderer.ColorConversionUpdater => _conversionUpdater;

        ColorConversionConfigUpdater<RgbwColor> IDmxRenderer.RgbwConversionUpdater => _rgbwConversionUpdater;

        public event EventHandler IsEnabledChanged;

        public void Clear()
        {
            lock (_syncRoot)
            {
                _universes.Clear();
                _isDirty = true;
            }
        }

        #region EngineModule

        public override void BeginStateDetailInit()
        {
            // Holds _syncRoot through InitStageStateDetail until EndStateDetailInit, so setters
            // and mapping calls block until the init pass ends. Both calls must run on the same
            // thread.
            Monitor.Enter(_syncRoot);
        }

        public override void InitStageStateDetail(IStageState state)
        {
            if (_isEnabled)
            {
                if (_isDirty)
                {
                    // Dirty is cleared before PrepareRenderer so that a failure there can set it
                    // again, retrying the pattern setup on the next init pass. The new
                    // configuration is kept either way.
                    _stageStateDetail = BuildDmxStageStateDetail();
                    _isDirty = false;

                    try
                    {
                        PrepareRenderer();
                    }
                    catch (Exception)
                    {
                        _isDirty = true;
                    }
                }

                // The four details are installed together only when the state does not already
                // hold this configuration. A rebuild therefore replaces them once, and later
                // passes skip this step.
                if (state.FindDetail(DmxRendererConfiguration.Key) != _stageStateDetail && _stageStateDetail != null)
                {
                    state.SetDetail(_stageStateDetail);
                    state.SetDetail(new RgbLiveModelRenderer(_conversionUpdater));
                    state.SetDetail(new RgbwLiveModelRenderer(_rgbwConversionUpdater));
                    state.SetDetail(new DmxRenderResult(_stageStateDetail));
                }

                DmxRenderResult testStageState = (DmxRenderResult)state.FindDetail(DmxRenderResult.Key);

                // Cleared on every enabled init pass, so each frame renders into an empty result.
                testStageState?.Clear();
            }
        }

        public override void EndStateDetailInit()
        {
            Monitor.Exit(_syncRoot);
        }

        public override void RenderOutput(IStageState state)
        {
            lock (_universeSyncRoot)
            {
                // The configuration renders only after the pattern renderer has run, and with no
                // pattern renderer nothing is written. The lock order here is _universeSyncRoot,
                // then _syncRoot.
                if (_isEnabled && RenderPattern(state))
                {
                    DmxRendererConfiguration stageStateDetail = state.FindDetail(DmxRendererConfiguration.Key) as DmxRendererConfiguration;
                    DmxRenderResult testStageState = state.FindDetail(DmxRenderResult.Key) as DmxRenderResult;

                    stageStateDetail?.Render(testStageState, state);
                }
            }
        }

        public override void Initialize() { }
        public override void Deinitialize() { }
        public override void UpdateStage(IStageState state) { }
        public override void DispatchOutput(long outputTime, IStageState state) { }

        /// <summary>
        /// Returns null because the details are installed directly in InitStageStateDetail.
        /// </summary>
        public override IStageStateDetail CreateStageStateDetail() => null;

        #endregion

        #region IDmxRenderer

        /// <summary>
        /// Does not set the dirty flag, so the factory is first used at the next rebuild triggered
        /// by another change.
        /// </summary>
        public void RegisterDataRendererFactory(DataRendererFactory factory)
        {
            lock (_syncRoot)
                _dataRendererRegistry.Add(factory.FunctionClass, factory);
        }

        DmxOutputUniverse IDmxRenderer.CreateUniverse(Guid universeId, int length)
        {
            var universe = new DmxOutputUniverse(this, length, universeId);

            lock (_syncRoot)
            {
                _universes.Add(universe);
                _isDirty = true;
            }

            return universe;
        }

        bool IDmxRenderer.DeleteUniverse(DmxOutputUniverse universe)
        {
            lock (_syncRoot)
                if (_universes.Remove(universe))
                {
                    _isDirty = true;
                    return true;
                }

            return false;
        }

        void IDmxRenderer.MapChannels(DmxOutputUniverse universe, int[] channels, int[] colorChannels, int[] colorOffsets, IDmxDataRenderer function)
        {
            lock (_syncRoot)
            {
                // Mapping changes go through the universe under _syncRoot, so they cannot
                // interleave with a rebuild between BeginStateDetailInit and EndStateDetailInit.
                universe.AddChannelMapping(channels, colorChannels, colorOffsets, function);
                _isDirty = true;
            }
        }

        void IDmxRenderer.UnMapChannels(DmxOutputUniverse universe, int[] channels, int[] colorChannels, int[] colorOffsets, IDmxDataRenderer function)
        {
            lock (_syncRoot)
            {
                universe.RemoveChannelMapping(channels, colorChannels, colorOffsets, function);
                _isDirty = true;
            }
        }

        void IDmxRenderer.UnMapAllChannels(DmxOutputUniverse universe, IDmxDataRenderer function)
        {
            lock (_syncRoot)
            {
                universe.RemoveAllChannelMappings(function);
                _isDirty = true;
            }
        }

        void IDmxRenderer.SetUniverseLength(DmxOutputUniverse universe, int length)
        {
            lock (_syncRoot)
            {
                universe.SetLength(length);
                _isDirty = true;
            }
        }

        #endregion IDmxRenderer

        #region Private Test Pattern methods

        private void RegisterPatternChannelRendererFactory(TestChannelDataRendererFactory channelRendererFactory)
        {
            lock (_syncRoot)
                _patternChannelRendererRegistry.Add(channelRendererFactory.FunctionClass, channelRendererFactory);
        }

        /// <summary>
        /// Runs with _syncRoot held by BeginStateDetailInit. It makes one renderer per channel
        /// manager whose function class has a data renderer factory, in manager order, and skips
        /// the rest. For example, five managers of which two match give a two-renderer
        /// configuration.
        /// </summary>
        private DmxRendererConfiguration BuildDmxStageStateDetail()
        {
            int channelCount = _channelManagers.Count;
            List<ChannelDataRenderer> renderers = new List<ChannelDataRenderer>(channelCount);

            for (int i = 0; i < channelCount; i++)
                if (_dataRendererRegistry.TryGetValue(_channelManagers[i].FunctionClass, out DataRendererFactory channelRendererFactory))
                    renderers.Add(channelRendererFactory.Create(_universes, _channelManagers[i].Key));
            return new DmxRendererConfiguration(renderers.ToArray(), _universes.ToArray());
        }

        /// <summary>
        /// Builds fresh test channel renderers the same way on each rebuild, from the pattern
        /// factory registry and the render pipeline.
        /// </summary>
        private List<TestChannelDataRenderer> PreparePatternChannelRenderers()
        {
            int channelCount = _channelManagers.Count;
            List<TestChannelDataRenderer> renderers = new List<TestChannelDataRenderer>(channelCount);

            for (int i = 0; i < channelCount; i++)
                if (_patternChannelRendererRegistry.TryGetValue(_channelManagers[i].FunctionClass, out TestChannelDataRendererFactory channelRendererFactory))
                    renderers.Add(channelRendererFactory.Create(_renderPipeline, _channelManagers[i].Key));
            return renderers;
        }

        private void PrepareRenderer()
        {
            // Both a pattern renderer and a selection are needed. Otherwise the pattern renderer
            // keeps whatever its last initialization left.
            if (_testingToolPatternRenderer != null && _currentSelectedItems != null)
            {
                List<TestChannelDataRenderer> testPatternChannelRenderers = PreparePatternChannelRenderers();

                _testingToolPatternRenderer.InitPatternRenderer(_currentSelectedItems, testPatternChannelRenderers);
            }
        }

        private bool RenderPattern(IStageState state)
        {
            // The lock keeps the pattern renderer from being swapped or re-initialized while it
            // renders.
            lock (_syncRoot)
            {
                if (_testingToolPatternRenderer == null)
                {
                    return false;
                }

                _testingToolPatternRenderer.RenderPattern(state);
            }

            return true;
        }

        #endregion

        #region Event Notifiers

        private void OnIsEnabledChanged(EventArgs e) => IsEnabledChanged?.Invoke(this, e);

        #endregion
    }
}
