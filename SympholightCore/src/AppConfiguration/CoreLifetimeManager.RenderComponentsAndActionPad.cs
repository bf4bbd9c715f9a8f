using System;
using Torverex.Base.Data;
using Torverex.Contracts.Internal;
using Torverex.Devices.Interfaces.Dali.Faders;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.OldRenderEngine;
using Torverex.OldRenderEngine.Dali.Engine;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Effects.Engine.ChannelEffects;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Engine.TestingTool;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.OldRenderEngine.Sequencer.LiveModel;
using Torverex.OldRenderEngine.SymplTrace;
using SympholightCore.ActionPad;
using SympholightCore.DaliSL;

namespace SympholightCore.AppConfiguration
{
    public sealed partial class CoreLifetimeManager : IDisposable
    {
        #region • Non Public Methods •

        /// <summary>
        /// Builds the render chain on the engine: one channel specification manager per function
        /// class (all sharing <see cref="ChannelGroupsManager"/>) with its channel manager factory,
        /// the output and setup pipelines made from those factories, the DMX renderer and the
        /// dispatcher on the output pipeline, the testing tool renderer on the setup pipeline, the
        /// layout manager, the observers that keep the specification managers in step with the
        /// system model, the DALI engine module and the sequencer of the output pipeline.
        /// The factories must be registered before the pipelines are created, because a pipeline
        /// takes the factories registered at that moment.
        /// </summary>
        private void RegisterRenderComponents()
        {
            var engineCore = (EngineCore) Engine;
            var systemModel = _modelLifetimeManager.SystemModel;

            ChannelGroupsManager = new ChannelGroupSpecsManager();
            var intensitySpecs = new ChannelSpecsManager(IntensityFaderFuncSpec.Class, ChannelGroupsManager);
            var colorSpecs = new ChannelSpecsManager(RgbFaderFuncSpec.Class, ChannelGroupsManager);
            var rgbwSpecs = new ChannelSpecsManager(RgbwFaderFuncSpec.Class, ChannelGroupsManager);
            var byteSpecs = new ChannelSpecsManager(ByteFaderFuncSpec.Class, ChannelGroupsManager);
            var daliBallastSpecs = new ChannelSpecsManager(DaliBallastFuncSpec.Class, ChannelGroupsManager);
            var daliInputSpecs = new ChannelSpecsManager(DaliOsmInputFuncSpec.Class, ChannelGroupsManager);
            var symplTraceSpecs = new ChannelSpecsManager(SymplTraceDeviceTypes.SymplTraceDeviceClass, ChannelGroupsManager);

            ContentRenderPipeline.ClearChannelManagerFactories();
            ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(intensitySpecs));
            ContentRenderPipeline.RegisterChannelManagerFactory(new ColorChannelManagerFactory(colorSpecs));
            ContentRenderPipeline.RegisterChannelManagerFactory(new RgbwChannelsManagerFactory(rgbwSpecs));
            ContentRenderPipeline.RegisterChannelManagerFactory(new ByteChannelManagerFactory(byteSpecs));
            ContentRenderPipeline.RegisterChannelManagerFactory(new DaliBallastChannelManagerFactory(daliBallastSpecs));
            ContentRenderPipeline.RegisterChannelManagerFactory(new DaliInputChannelManagerFactory(daliInputSpecs));
            ContentRenderPipeline.RegisterChannelManagerFactory(new SymplTraceChannelManagerFactory(symplTraceSpecs));

            OutputPipeline = new ContentRenderPipeline("Output", engineCore);
            SetupPipeline = new ContentRenderPipeline("Setup", engineCore);

            DmxRenderer = new DmxRenderer(OutputPipeline.ChannelsManagers, InitColorConverter(), InitRgbwConverter());
            RegisterDmxDataRenderers(DmxRenderer.RegisterDataRendererFactory);
            engineCore.RegisterEngineModule(DmxRenderer);
            engineCore.RegisterEngineModule(DmxDispatcher);
            RegisterDmxOutputUniverses(engineCore, systemModel, ShowSettingsContainer, DmxRenderer, DmxDispatcher, DmxInterfaceMap, intensitySpecs, colorSpecs, rgbwSpecs, byteSpecs);

            TestingToolDmxRenderer = new TestingToolDmxRenderer(SetupPipeline, InitColorConverter(), InitRgbwConverter());
            RegisterDmxDataRenderers(TestingToolDmxRenderer.RegisterDataRendererFactory);
            engineCore.RegisterEngineModule(TestingToolDmxRenderer);

            LayoutManager = new LayoutManager(_modelLifetimeManager.LayoutModel, ChannelGroupsManager, !_hardwareBase.HasFlag(SympholightHardwareBase.LightingControlEngine));
            foreach (var specs in new[] { intensitySpecs, colorSpecs, rgbwSpecs, byteSpecs, daliBallastSpecs, daliInputSpecs, symplTraceSpecs })
            {
                new ChannelSpecsManagerSystemModelObserver(systemModel, LayoutManager, specs).Activate();
            }

            DaliEngineModule = new DaliEngineModule(SetupPipeline, OutputPipeline, systemModel, daliBallastSpecs, daliInputSpecs);
            engineCore.RegisterEngineModule(DaliEngineModule);

            OutputSequencer = new LiveModelSequencer(OutputPipeline.Sequencer, _modelLifetimeManager.DesignTimeContent, engineCore.RuntimeContent);
            ShowFileManager.RegisterModelObserver(OutputSequencer);

            _log.Info("Render components initialized successfully.");
        }

        /// <summary>
        /// One output universe of the DMX renderer per DMX bus of the system model (its id is the
        /// bus's, which the Art-Net and sACN universes are mapped to), and the fixtures' intensity,
        /// RGB, RGBW and single channels patched into it at their start addresses; the dispatcher
        /// sends each universe to the DMX interfaces whose output is connected to its bus. The
        /// engine's update coordinator applies changes of the buses, devices, interfaces and
        /// channel groups.
        /// </summary>
        internal static void RegisterDmxOutputUniverses(EngineCore engineCore, Torverex.Devices.Contracts.Internal.Configuration.ISystemModel systemModel,
            ISettingsContainer settings, DmxRenderer renderer, DmxDispatcher dispatcher, DmxInterfaceMap interfaceMap, ChannelSpecsManager intensitySpecs,
            ChannelSpecsManager colorSpecs, ChannelSpecsManager rgbwSpecs, ChannelSpecsManager byteSpecs)
        {
            var universeSpecs = new DmxOutputUniverseSpecs();
            var universes = new DmxOutputUniversesObserver(settings, systemModel, universeSpecs);
            universes.Activate();
            var rendererUpdater = new DmxRendererConfigUpdater(renderer, universeSpecs, new[]
            {
                new ChannelSpecToUniverseAddressConverter(intensitySpecs, Intensity8DmxDataRenderer.Instance, DmxChannelMappingType.Intensity8),
                new ColorConvertingChannelSpecToUniverseAddressConverter(renderer, colorSpecs),
                new RgbwChannelSpecToUniverseAddressConverter(renderer, rgbwSpecs),
                new ChannelSpecToUniverseAddressConverter(byteSpecs, ByteDmxDataRenderer.Instance, DmxChannelMappingType.SingleChannel),
            });
            engineCore.ModuleUpdateCoordinator.Register(rendererUpdater);
            var dispatcherUpdater = new DmxDispatcherConfigUpdater(systemModel, dispatcher, interfaceMap, new[] { rendererUpdater }, universes);
            dispatcherUpdater.Activate();
            engineCore.ModuleUpdateCoordinator.Register(dispatcherUpdater);
        }

        /// <summary>
        /// The DMX data renderers of the intensity, RGB, RGBW and single byte channels.
        /// </summary>
        private static void RegisterDmxDataRenderers(Action<DataRendererFactory> register)
        {
            register(new IntensityChannelDataRendererFactory());
            register(new GenericColorMultiChannelDataRendererFactory());
            register(new RgbwDataRendererFactory());
            register(new GenericChannelDataRendererFactory<byte>(ByteFaderFuncSpec.Class));
        }

        /// <summary>
        /// Creates the ActionPad library over the show's content and registers the runtime
        /// factories of the ActionPad controls. Buttons, toggle buttons and labels get the library
        /// as their ActionPad handler; buttons and toggle buttons also the show file manager.
        /// The library exports to the same GuiEditor folder that the ActionPad 2 handler serves.
        /// </summary>
        private void InitializeActionPad()
        {
            var engineCore = (EngineCore) Engine;

            ActionPadLibrary = new ActionPadLibrary(_modelLifetimeManager.DesignTimeContent, engineCore.RuntimeContent,
                PathHelper.GetPath(Torverex.Contracts.Internal.RootPathKind.CommonData, Torverex.Contracts.Internal.VersionedPath.None, "GuiEditor"));

            engineCore.RuntimeContent.Register(new ApTabFactory());
            engineCore.RuntimeContent.Register(ApButtonFactory.GetInstance(ActionPadLibrary, ShowFileManager));
            engineCore.RuntimeContent.Register(ApToggleButtonFactory.GetInstance(ActionPadLibrary, ShowFileManager));
            engineCore.RuntimeContent.Register(ApLabelFactory.GetInstance(ActionPadLibrary));
            engineCore.RuntimeContent.Register(new ApSliderFactory());
            engineCore.RuntimeContent.Register(new ApContentFactory());
            engineCore.RuntimeContent.Register(new ApEditTextFactory());
            engineCore.RuntimeContent.Register(new ApPasswordTextFactory());
            engineCore.RuntimeContent.Register(new ApImageFactory());
            engineCore.RuntimeContent.Register(new ApIFrameFactory());
            engineCore.RuntimeContent.Register(new ApColorPickerBoxFactory());
            engineCore.RuntimeContent.Register(new ApColorPickerWheelFactory());

            _log.Info("ActionPad initialized successfully.");
        }

        #endregion
    }
}
