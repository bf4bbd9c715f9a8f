using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Base;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;
using Torverex.Devices.Interfaces.Protocols.TiUsb.Topology;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Engine.TestingTool;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Xunit;
using DmxSlaveBusInterface = Torverex.Devices.Interfaces.Dmx.Topology.DmxSlaveBusInterface;

namespace Torverex.Tests.Render
{
    [Collection("IoC")]
    public class TestingToolTests
    {
        [Fact]
        public void TestingToolRendersTheBlinkPatternOfTheSelectedFixtureIntoItsUniverse()
        {
            RenderTestSupport.Bootstrap();
            var engine = new EngineCore();
            try
            {
                var groups = new ChannelGroupSpecsManager();
                var specs = new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups);
                ContentRenderPipeline.ClearChannelManagerFactories();
                ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(specs));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.ColorChannelManagerFactory(new ChannelSpecsManager(RgbFaderFuncSpec.Class, groups)));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.RgbwChannelsManagerFactory(new ChannelSpecsManager(RgbwFaderFuncSpec.Class, groups)));
                var pipeline = new ContentRenderPipeline("Setup", engine);
                var live = pipeline.GetLiveModelChannelsManager<HdrIntensity>(IntensityFaderFuncSpec.Class);
                var channels = live.ChannelsManager;
                IDeviceFunction a = Function(), b = Function();
                specs.AddChannels(new[] { a, b });
                engine.ModuleUpdateCoordinator.Update();

                var slave = Fake.Of<IBusInterface>(m => m == "get_Type" ? DmxSlaveBusInterface.Type : m == "get_Functions" ? new ReadOnlyCollection<IDeviceFunction>(new[] { a, b }) : null);
                var fixture = Fake.Of<ISystemDevice>(m => m == "get_BusInterfaces" ? new ReadOnlyCollection<IBusInterface>(new[] { slave }) : null);

                var tool = new TestingToolDmxRenderer(pipeline, new List<IConverter<ProPhotoColor>>(), new List<IConverter<RgbwColor>>());
                tool.RegisterDataRendererFactory(new IntensityChannelDataRendererFactory());
                IDmxRenderer renderer = tool;
                var universe = renderer.CreateUniverse(Guid.NewGuid(), 512);
                renderer.MapChannels(universe, new[] { live.GetChannelIndex(a), live.GetChannelIndex(b) }, new[] { 0, 1 }, new[] { 0, 0 }, Intensity8DmxDataRenderer.Instance);
                tool.SelectedItems = new[] { fixture };
                tool.CurrenTestPatternRenderer = new BlinkPatternRenderer();

                byte[] Frame(long outputTime)
                {
                    var state = new StageState { OutputTime = outputTime };
                    state.SetDetail(channels.CreateStageStateDetail());
                    channels.BeginStateDetailInit();
                    channels.InitStageStateDetail(state);
                    channels.EndStateDetailInit();
                    tool.BeginStateDetailInit();
                    tool.InitStageStateDetail(state);
                    tool.EndStateDetailInit();
                    tool.RenderOutput(state);
                    return (state.FindDetail(DmxRenderResult.Key) as DmxRenderResult)?.Buffers[0];
                }

                // Disabled, the tool leaves the stage alone.
                Assert.Null(Frame(1000000));

                tool.Enabled = true;
                // The first frame starts the pattern dim; three seconds later it is at full white.
                var dim = Frame(1000000);
                Assert.Equal(dim[0], dim[1]);
                Assert.InRange(dim[0], (byte)1, (byte)60);
                Assert.Equal(new byte[] { 255, 255 }, Frame(5000000)[..2]);
            }
            finally
            {
                engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }
        }

        private sealed class RecordingRenderer : TestChannelDataRenderer
        {
            public readonly List<TestPatternChannelData> Rendered = new List<TestPatternChannelData>();

            public RecordingRenderer(IDeviceFunctionClass functionClass) : base(functionClass, null) { }

            public override void Render(IStageState state, IList<TestPatternChannelData> channelValues) { Rendered.AddRange(channelValues); }

            protected override object GetChannelValues(IStageState state) { return null; }
        }

        [Fact]
        public void HighlightPatternLightsSelectedFixturesOfTwoKindsOnOneUniverseFully()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                SystemModel system = DmxOutputUniverseTests.SystemWithDimmerAndRgb(out SystemDeviceType dimmer, out SystemDeviceType rgb);
                int busIndex = 0;
                IBus bus = system.Create(TiUsbInterfaceTypes.Lce2, Guid.NewGuid()).AssignUniversesToPorts(ref busIndex)[0];
                ISystemDevice dim = DmxOutputUniverseTests.Patch(system, bus, dimmer, 7).Device, spot = DmxOutputUniverseTests.Patch(system, bus, rgb, 20).Device;
                var intensity = new RecordingRenderer(IntensityFaderFuncSpec.Class);
                var color = new RecordingRenderer(RgbFaderFuncSpec.Class);

                // Both fixtures are selected; nothing else is on their universe.
                HighlightPatternRenderer.Instance.InitPatternRenderer(new IAttributedElement[] { dim, spot }, new TestChannelDataRenderer[] { intensity, color });
                HighlightPatternRenderer.Instance.RenderPattern(new StageState { OutputTime = 1000000 });

                Assert.Equal(new[] { ProPhotoColors.White }, intensity.Rendered.Select(c => c.Color));
                Assert.Equal(new[] { ProPhotoColors.White }, color.Rendered.Select(c => c.Color));
            }
            finally
            {
                IoC.Dispose();
            }
        }

        internal static IDeviceFunction Function()
        {
            var type = Fake.Of<Torverex.Devices.Contracts.Internal.Configuration.Types.IDeviceFunctionType>(m => m == "get_FunctionClass" ? IntensityFaderFuncSpec.Class : null);
            var descriptor = Fake.Of<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IDeviceFunctionDescriptor>(m => m == "get_Type" ? type : null);
            return Fake.Of<IDeviceFunction>(m => m == "get_Descriptor" ? descriptor : null);
        }
    }
}
