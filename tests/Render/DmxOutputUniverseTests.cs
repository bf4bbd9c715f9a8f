using System;
using System.Collections.Generic;
using System.Linq;
using SympholightCore.AppConfiguration;
using Torverex.Base;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dmx;
using Torverex.Devices.Interfaces.Dmx.Topology;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Effects.Engine.ChannelEffects;
using Torverex.OldRenderEngine.Effects.Engine.ColorEffects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.OldRenderEngine.Effects.Engine.RgbwEffects;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The DMX output universes as the core joins them (CoreLifetimeManager.RegisterDmxOutputUniverses): a DMX bus of
    /// the system model becomes a universe of the DMX renderer under the bus's id, the channels of the fixtures
    /// patched to it are rendered at their start addresses, and the dispatcher sends it to the DMX interface whose
    /// output is connected to the bus.
    /// </summary>
    [Collection("IoC")]
    public class DmxOutputUniverseTests
    {
        /// <summary>
        /// A system model that knows DMX busses, the LCE2 controller and two fixture types: a dimmer of one DMX channel
        /// and an RGB fixture of three.
        /// </summary>
        internal static SystemModel SystemWithDimmerAndRgb(out SystemDeviceType dimmer, out SystemDeviceType rgb)
        {
            dimmer = new SystemDeviceType("Test", null, "Dimmer", null, "Dim", false, null);
            DmxSystemDeviceTypeConfigurator.Configure(dimmer, DmxIntensityFaderFunctionDescriptor.Type, 1, 1, 10, 10, 1, false, false, false, false, 1,
                new DmxChannelMapping("8 Bit Intensity DMX Channel Mapping", new[] { new DmxChannelMappingDescriptor(0, 1, IntensityDefaults.DmxChannelEncoding, IntensityDefaults.IntensityChannel) }),
                IntensityDefaults.GenericIntensityFaderFunc, 0, 1, null, true);
            rgb = new SystemDeviceType("Test", null, "Rgb", null, "Rgb", false, null);
            DmxSystemDeviceTypeConfigurator.Configure(rgb, DmxRgbFaderFunctionDescriptor.Type, 1, 1, 80, 80, 5, false, false, false, false, 3,
                ColorDefaults.DefaultDmxrgb24ChannelMapping, ColorDefaults.GenericRgbFaderFunc, 0, 3, null, false);
            var system = new SystemModel();
            system.RegisterBusType(DmxBus.Type);
            system.RegisterFixtureDeviceType(dimmer);
            system.RegisterFixtureDeviceType(rgb);
            system.RegisterControllerDeviceType(TiUsbInterfaceTypes.Lce2);
            return system;
        }

        /// <summary>A new fixture of <paramref name="type"/> patched to <paramref name="bus"/> at <paramref name="address"/>: its DMX slave interface.</summary>
        internal static IBusInterface Patch(SystemModel system, IBus bus, ISystemDeviceType type, int address)
        {
            IBusInterface slave = system.Create(type, Guid.NewGuid()).FindSoleInterface(DmxSlaveBusInterface.Type);
            slave.SetAttributeValue(DmxSlaveBusInterface.AttributeStartAddress, address);
            slave.BusConnection = bus.GetRole(DmxBus.SlaveRole);
            return slave;
        }

        /// <summary>
        /// A new LCE2 controller of <paramref name="system"/> with a DMX bus on each of its output ports
        /// (<paramref name="busses"/>), and the map that gives it <paramref name="output"/> as its DMX interface.
        /// </summary>
        private static DmxInterfaceMap ConnectController(SystemModel system, out List<IBus> busses, out DmxDispatcherTests.RecordingDmxInterface output)
        {
            ISystemDevice controller = system.Create(TiUsbInterfaceTypes.Lce2, Guid.NewGuid());
            int busIndex = 0;
            busses = controller.AssignUniversesToPorts(ref busIndex);
            output = new DmxDispatcherTests.RecordingDmxInterface();
            var interfaces = new DmxInterfaceMap();
            interfaces.Add(controller, output);
            return interfaces;
        }

        /// <summary>
        /// The output pipeline of <paramref name="engine"/> with a channel manager for intensity channels only, and a DMX
        /// renderer on its channel managers. <paramref name="specs"/> are the channel specs of the intensity, colour, RGBW
        /// and byte channels, in that order.
        /// </summary>
        private static DmxRenderer IntensityOutput(EngineCore engine, out ChannelSpecsManager[] specs, out ContentRenderPipeline pipeline)
        {
            var groups = new ChannelGroupSpecsManager();
            specs = new[] { IntensityFaderFuncSpec.Class, RgbFaderFuncSpec.Class, RgbwFaderFuncSpec.Class, ByteFaderFuncSpec.Class }.Select(c => new ChannelSpecsManager(c, groups)).ToArray();
            ContentRenderPipeline.ClearChannelManagerFactories();
            ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(specs[0]));
            pipeline = new ContentRenderPipeline("Output", engine);
            return new DmxRenderer(pipeline.ChannelsManagers, new List<IConverter<ProPhotoColor>>(), new List<IConverter<RgbwColor>>());
        }

        [Fact]
        public void PatchedFixturesAreRenderedIntoTheirBussesUniverseAndSentToTheControllerOutputOfTheBus()
        {
            RenderTestSupport.Bootstrap();
            var engine = new EngineCore();
            try
            {
                SystemModel system = SystemWithDimmerAndRgb(out SystemDeviceType dimmer, out SystemDeviceType rgb);
                DmxInterfaceMap interfaces = ConnectController(system, out List<IBus> busses, out var output);
                IBus bus = busses[0];
                var dispatcher = new DmxDispatcher();

                var groups = new ChannelGroupSpecsManager();
                var intensitySpecs = new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups);
                var colorSpecs = new ChannelSpecsManager(RgbFaderFuncSpec.Class, groups);
                var rgbwSpecs = new ChannelSpecsManager(RgbwFaderFuncSpec.Class, groups);
                var byteSpecs = new ChannelSpecsManager(ByteFaderFuncSpec.Class, groups);
                ContentRenderPipeline.ClearChannelManagerFactories();
                ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(intensitySpecs));
                ContentRenderPipeline.RegisterChannelManagerFactory(new ColorChannelManagerFactory(colorSpecs));
                ContentRenderPipeline.RegisterChannelManagerFactory(new RgbwChannelsManagerFactory(rgbwSpecs));
                ContentRenderPipeline.RegisterChannelManagerFactory(new ByteChannelManagerFactory(byteSpecs));
                var pipeline = new ContentRenderPipeline("Output", engine);
                var dmx = new DmxRenderer(pipeline.ChannelsManagers, new List<IConverter<ProPhotoColor>>(), new List<IConverter<RgbwColor>>());
                dmx.RegisterDataRendererFactory(new IntensityChannelDataRendererFactory());
                dmx.RegisterDataRendererFactory(new GenericColorMultiChannelDataRendererFactory());
                CoreLifetimeManager.RegisterDmxOutputUniverses(engine, system, new ShowSettingsContainer(), dmx, dispatcher, interfaces, intensitySpecs, colorSpecs, rgbwSpecs, byteSpecs);

                // Patched after the universe exists, as a fixture added in a running show; rendered once in a group.
                IDeviceFunction dim = Patch(system, bus, dimmer, 7).Functions.Single();
                IDeviceFunction spot = Patch(system, bus, rgb, 20).Functions.Single();
                intensitySpecs.AddChannels(new[] { dim });
                colorSpecs.AddChannels(new[] { spot });
                groups.CreateGroup2D(Guid.NewGuid(), "Dimmers", IntensityFaderFuncSpec.Class, false).Set(new[] { dim }, new[] { new Vector2D(0, 0) });
                groups.CreateGroup2D(Guid.NewGuid(), "Spots", RgbFaderFuncSpec.Class, false).Set(new[] { spot }, new[] { new Vector2D(0, 0) });
                engine.ModuleUpdateCoordinator.Update();

                var intensity = pipeline.GetLiveModelChannelsManager<HdrIntensity>(IntensityFaderFuncSpec.Class);
                var color = pipeline.GetLiveModelChannelsManager<ProPhotoColor>(RgbFaderFuncSpec.Class);
                var state = new StageState();
                var managers = new IEngineModule[] { intensity.ChannelsManager, color.ChannelsManager, dmx };
                foreach (IEngineModule module in managers.Take(2)) state.SetDetail(module.CreateStageStateDetail());
                foreach (IEngineModule module in managers) module.BeginStateDetailInit();
                foreach (IEngineModule module in managers) module.InitStageStateDetail(state);
                foreach (IEngineModule module in managers) module.EndStateDetailInit();
                ((ChannelsValues<HdrIntensity>)state.FindDetail(intensity.ChannelsManager.Key)).Values[intensity.GetChannelIndex(dim)] = new HdrIntensity(0.5f);
                ((ChannelsValues<ProPhotoColor>)state.FindDetail(color.ChannelsManager.Key)).Values[color.GetChannelIndex(spot)] = new ProPhotoColor(1f, 0f, 0f, 1f);
                dmx.RenderOutput(state);

                var frame = (DmxRenderResult)state.FindDetail(DmxRenderResult.Key);
                byte[] universe = frame.Buffers[Array.IndexOf(frame.UniverseIds, bus.ID)];
                Assert.Equal(128, universe[6]);
                Assert.Equal(new byte[] { 255, 0, 0 }, universe[19..22]);
                Assert.Equal(new[] { 6, 19 }, Enumerable.Range(0, universe.Length).Where(i => universe[i] != 0));

                dispatcher.DispatchOutput(1000, state);
                var sent = Assert.Single(output.Scheduled);
                Assert.Equal(busses.Select(b => b.ID), sent.PortMapping.Select(i => frame.UniverseIds[i]));
            }
            finally
            {
                engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }
        }

        /// <summary>
        /// The converter that the DMX renderer builds for a fixture's colour profile: only cyan, magenta and yellow
        /// channels make a subtractive fixture.
        /// </summary>
        [Fact]
        public void ARedGreenAmberFixtureIsNotTakenForACmyFixture()
        {
            var red = new[] { new ProPhotoColor(1f, 0f, 0f, 1f) };
            var rga = new ColorProfile("Generic Rga", new[] { ColorDefaults.DefaultChannelsRed, ColorDefaults.DefaultChannelsGreen, ColorDefaults.DefaultChannelsAmber });

            Assert.Equal(new[] { 1f, 0f, 0f }, new GenericColorConverter(rga).Convert(red));
            Assert.Equal(new[] { 0f, 1f, 1f }, new GenericColorConverter(ColorDefaults.GenericCmyProfile).Convert(red));
        }

        [Fact]
        public void UnmappingChannelsOneOfWhichIsNotMappedUnmapsTheOthers()
        {
            RenderTestSupport.Bootstrap();
            var engine = new EngineCore();
            try
            {
                var dmx = IntensityOutput(engine, out ChannelSpecsManager[] specs, out ContentRenderPipeline pipeline);
                var live = pipeline.GetLiveModelChannelsManager<HdrIntensity>(IntensityFaderFuncSpec.Class);
                IDeviceFunction a = TestingToolTests.Function(), b = TestingToolTests.Function();
                specs[0].AddChannels(new[] { a, b });
                engine.ModuleUpdateCoordinator.Update();
                dmx.RegisterDataRendererFactory(new IntensityChannelDataRendererFactory());
                IDmxRenderer renderer = dmx;
                var universe = renderer.CreateUniverse(Guid.NewGuid());
                int[] channels = { live.GetChannelIndex(a), live.GetChannelIndex(b) };
                renderer.MapChannels(universe, channels, new[] { 10, 20 }, new[] { 0, 0 }, Intensity8DmxDataRenderer.Instance);

                // A is not mapped at address 5; B at 20 is unmapped.
                renderer.UnMapChannels(universe, channels, new[] { 5, 20 }, new[] { 0, 0 }, Intensity8DmxDataRenderer.Instance);

                var state = new StageState();
                state.SetDetail(live.ChannelsManager.CreateStageStateDetail());
                foreach (IEngineModule module in new IEngineModule[] { live.ChannelsManager, dmx }) module.BeginStateDetailInit();
                foreach (IEngineModule module in new IEngineModule[] { live.ChannelsManager, dmx }) module.InitStageStateDetail(state);
                foreach (IEngineModule module in new IEngineModule[] { live.ChannelsManager, dmx }) module.EndStateDetailInit();
                var values = ((ChannelsValues<HdrIntensity>)state.FindDetail(live.ChannelsManager.Key)).Values;
                values[channels[0]] = new HdrIntensity(1f);
                values[channels[1]] = new HdrIntensity(1f);
                dmx.RenderOutput(state);

                byte[] rendered = ((DmxRenderResult)state.FindDetail(DmxRenderResult.Key)).Buffers[0];
                Assert.Equal(new[] { 10 }, Enumerable.Range(0, rendered.Length).Where(i => rendered[i] != 0));
            }
            finally
            {
                engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }
        }

        [Fact]
        public void ANewDmxBusGetsAUniverseOfTheChannelCountOfTheShowSettings()
        {
            var system = new SystemModel();
            system.RegisterBusType(DmxBus.Type);
            var settings = new ShowSettingsContainer();
            settings.SaveSetting("dmx.universe.channels", 256);
            var universes = new DmxOutputUniversesObserver(settings, system, new DmxOutputUniverseSpecs());
            universes.Activate();

            IBus bus = system.Create(DmxBus.Type);

            Assert.Equal(256, bus.GetAttributeValue(DmxBus.AttributeChannels));
            Assert.Equal(256, universes.GetUniverseSpec(bus).Length);
        }

        [Fact]
        public void ControllerOutputsAreLinkedToTheirBussesWhenTheDmxRendererIsEnabledLater()
        {
            RenderTestSupport.Bootstrap();
            var engine = new EngineCore();
            try
            {
                var system = new SystemModel();
                system.RegisterBusType(DmxBus.Type);
                system.RegisterControllerDeviceType(TiUsbInterfaceTypes.Lce2);
                DmxInterfaceMap interfaces = ConnectController(system, out List<IBus> busses, out var output);
                var dispatcher = new DmxDispatcher();
                var dmx = IntensityOutput(engine, out ChannelSpecsManager[] specs, out _);

                // The show is built while the renderer is disabled; it is enabled afterwards.
                dmx.Enabled = false;
                CoreLifetimeManager.RegisterDmxOutputUniverses(engine, system, new ShowSettingsContainer(), dmx, dispatcher, interfaces, specs[0], specs[1], specs[2], specs[3]);
                engine.ModuleUpdateCoordinator.Update();
                dmx.Enabled = true;
                engine.ModuleUpdateCoordinator.Update();

                var state = new StageState();
                dmx.BeginStateDetailInit();
                dmx.InitStageStateDetail(state);
                dmx.EndStateDetailInit();
                dmx.RenderOutput(state);
                dispatcher.DispatchOutput(1000, state);
                var frame = (DmxRenderResult)state.FindDetail(DmxRenderResult.Key);
                Assert.Equal(busses.Select(b => b.ID), Assert.Single(output.Scheduled).PortMapping.Select(i => i < 0 ? Guid.Empty : frame.UniverseIds[i]));
            }
            finally
            {
                engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }
        }
    }
}
