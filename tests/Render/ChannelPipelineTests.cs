using System;
using System.Reflection;
using Torverex.Base;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// Interface stand-in answering only the members a test names; everything else returns default.
    /// </summary>
    public class Fake : DispatchProxy
    {
        private Func<string, object> _answer;

        public static T Of<T>(Func<string, object> answer) where T : class
        {
            var proxy = Create<T, Fake>();
            ((Fake)(object)proxy)._answer = answer;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            object result = _answer(targetMethod.Name);
            if (result == null && targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void))
            {
                return Activator.CreateInstance(targetMethod.ReturnType);
            }
            return result;
        }
    }

    [Collection("IoC")]
    public class ChannelPipelineTests
    {
        private static IDeviceFunction IntensityFunction()
        {
            var type = Fake.Of<IDeviceFunctionType>(m => m == "get_FunctionClass" ? IntensityFaderFuncSpec.Class : null);
            var descriptor = Fake.Of<IDeviceFunctionDescriptor>(m => m == "get_Type" ? type : null);
            return Fake.Of<IDeviceFunction>(m => m == "get_Descriptor" ? descriptor : null);
        }

        [Fact]
        public void PatchedIntensityFixturesGetChannelsGroupsAndDmxOutput()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var groups = new ChannelGroupSpecsManager();
                var specs = new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups);
                ContentRenderPipeline.ClearChannelManagerFactories();
                ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(specs));
                var engine = new EngineCore();
                var pipeline = new ContentRenderPipeline("Test", engine);
                ContentRenderPipeline.ClearChannelManagerFactories();
                var live = pipeline.GetLiveModelChannelsManager<HdrIntensity>(IntensityFaderFuncSpec.Class);
                var channels = live.ChannelsManager;

                IDeviceFunction a = IntensityFunction(), b = IntensityFunction(), c = IntensityFunction();
                specs.AddChannels(new[] { a, b, c });
                var groupId = Guid.NewGuid();
                var group = groups.CreateGroup2D(groupId, "Group", IntensityFaderFuncSpec.Class, false);
                group.Set(new[] { c, a }, new[] { new Vector2D(1, 0), new Vector2D(0, 1) });
                engine.ModuleUpdateCoordinator.Update();

                Assert.Equal(3, channels.Count);
                var engineGroup = channels.FindGroup2D(groupId);
                Assert.Equal(new[] { live.GetChannelIndex(c), live.GetChannelIndex(a) }, engineGroup.ChannelIDs);
                Assert.Equal(new Vector2D(0, 1), engineGroup.Positions[1]);

                // Values written at a fixture's channel index go out at its DMX address.
                var state = new StageState();
                state.SetDetail(channels.CreateStageStateDetail());
                channels.BeginStateDetailInit();
                channels.InitStageStateDetail(state);
                channels.EndStateDetailInit();
                var values = ((ChannelsValues<HdrIntensity>)state.FindDetail(channels.Key)).Values;
                values[live.GetChannelIndex(a)] = new HdrIntensity(1f);
                values[live.GetChannelIndex(b)] = new HdrIntensity(0.5f);
                var universe = new DmxOutputUniverse(null, 512, Guid.NewGuid());
                universe.AddChannelMapping(new[] { live.GetChannelIndex(a), live.GetChannelIndex(b) }, new[] { 0, 9 }, new[] { 0, 1 }, Intensity8DmxDataRenderer.Instance);
                var renderer = new IntensityChannelDataRenderer(new[] { universe }, channels.Key);
                var frame = new DmxRenderResult(new DmxRendererConfiguration(new ChannelDataRenderer[] { renderer }, new[] { universe }));
                renderer.Render(state, frame);
                Assert.Equal(255, frame.Buffers[0][0]);
                Assert.Equal(128, frame.Buffers[0][10]);

                // A fixture removed from the patch leaves its group and the channel list.
                specs.RemoveChannels(new[] { c });
                engine.ModuleUpdateCoordinator.Update();
                Assert.Equal(2, channels.Count);
                Assert.Equal(-1, live.GetChannelIndex(c));
                Assert.Equal(new[] { live.GetChannelIndex(a) }, channels.FindGroup2D(groupId).ChannelIDs);

                groups.DeleteGroup(group);
                engine.ModuleUpdateCoordinator.Update();
                Assert.Null(channels.FindGroup2D(groupId));
            }
            finally
            {
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }
        }
    }
}
