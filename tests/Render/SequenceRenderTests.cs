using System;
using Torverex.Base;
using Torverex.Base.Utils;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Content.Model.IntensityEffects.Effects;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.Effects;
using Torverex.OldRenderEngine.Effects.Engine.Sequencer;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;
using Xunit;
using ModelSequence = Torverex.Content.Model.Sequence;
using ModelItem = Torverex.Content.Model.Sequencer.IntensityEffect2DSequenceItem;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// A show (sequence → intensity item on a fixture group → blended solid intensity) played by the
    /// pipeline's sequencer into the channels and rendered to DMX.
    /// </summary>
    [Collection("IoC")]
    public class SequenceRenderTests
    {
        private sealed class Show : IDisposable
        {
            public readonly EngineCore Engine = new EngineCore();
            public ContentRenderPipeline Pipeline;
            public GenericChannelsManager<HdrIntensity> Channels;
            public LiveModelChannelsManager<HdrIntensity> Live;
            public IDeviceFunction A, B;
            public SequenceImpl Sequence;
            public DesignTimeContentObject ItemSpec;
            public DesignTimeContentObject SolidSpec;
            public RuntimeContent Runtime;

            public void Dispose()
            {
                Engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }

            /// <summary>Runs one frame of the sequencer at the given output time and returns the DMX universe.</summary>
            public byte[] Frame(long outputTime)
            {
                var state = new StageState { OutputTime = outputTime };
                state.SetDetail(Channels.CreateStageStateDetail());
                Channels.BeginStateDetailInit();
                Channels.InitStageStateDetail(state);
                Channels.EndStateDetailInit();
                Pipeline.Sequencer.UpdateStage(state);

                var universe = new DmxOutputUniverse(null, 512, Guid.NewGuid());
                universe.AddChannelMapping(new[] { Live.GetChannelIndex(A), Live.GetChannelIndex(B) }, new[] { 0, 1 }, new[] { 0, 0 }, Intensity8DmxDataRenderer.Instance);
                var renderer = new IntensityChannelDataRenderer(new[] { universe }, Channels.Key);
                var frame = new ZID(new SID(new ChannelDataRenderer[] { renderer }, new[] { universe }));
                renderer.Render(state, frame);
                return frame.Buffers[0];
            }
        }

        private static IDeviceFunction IntensityFunction()
        {
            var type = Fake.Of<Torverex.Devices.Contracts.Internal.Configuration.Types.IDeviceFunctionType>(m => m == "get_FunctionClass" ? IntensityFaderFuncSpec.Class : null);
            var descriptor = Fake.Of<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IDeviceFunctionDescriptor>(m => m == "get_Type" ? type : null);
            return Fake.Of<IDeviceFunction>(m => m == "get_Descriptor" ? descriptor : null);
        }

        /// <summary>
        /// Two patched intensity fixtures in one 2D group; a sequence with one item of the given
        /// length showing a solid intensity on that group.
        /// </summary>
        private static Show BuildShow(float intensity, long itemLength, bool loop, long fadeInLength = 0)
        {
            RenderTestSupport.Bootstrap();
            var show = new Show();
            var groups = new ChannelGroupSpecsManager();
            var specs = new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups);
            ContentRenderPipeline.ClearChannelManagerFactories();
            ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(specs));
            // The sequencer blends every sequence's colour, intensity and RGBW layers.
            ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.ColorChannelManagerFactory(new ChannelSpecsManager(RgbFaderFuncSpec.Class, groups)));
            ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.RgbwChannelsManagerFactory(new ChannelSpecsManager(RgbwFaderFuncSpec.Class, groups)));
            show.Pipeline = new ContentRenderPipeline("Test", show.Engine);
            show.Live = show.Pipeline.GetLiveModelChannelsManager<HdrIntensity>(IntensityFaderFuncSpec.Class);
            show.Channels = (GenericChannelsManager<HdrIntensity>)show.Live.ChannelsManager;
            show.A = IntensityFunction();
            show.B = IntensityFunction();
            specs.AddChannels(new[] { show.A, show.B });
            var groupId = Guid.NewGuid();
            groups.CreateGroup2D(groupId, "Group", IntensityFaderFuncSpec.Class, false)
                .Set(new[] { show.A, show.B }, new[] { new Vector2D(0.25, 0.5), new Vector2D(0.75, 0.5) });
            show.Engine.ModuleUpdateCoordinator.Update();
            show.Engine.Pool.Start(2);

            var design = new DesignTimeContent("Show");
            var solid = design.CreateObject(SolidIntensityEffect.Type2D);
            ((DesignTimeProperty<HdrIntensity>)solid.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue)).Value = new HdrIntensity(intensity);
            var blended = design.CreateObject(BlendedIntensityEffect.Type2D);
            blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameEffect).SetValue(solid);
            blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameBlendmode).SetValue(design.CreateObject(NormalIntensityBlendMethod.Type));
            var item = design.CreateObject(ModelItem.Type);
            item.FindPropertyByIdentifier(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyEffect).SetValue(blended);
            item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyTarget, groupId.ToString());
            item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertyPosition, new Vector2D(0.5, 0.5));
            item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertySize, new Vector2D(1, 1));
            item.SetPropertyValue(SequenceItem.PropertyLength, itemLength);
            if (fadeInLength > 0)
            {
                var fade = design.CreateObject(FadeConfiguration.Type);
                fade.SetPropertyValue(FadeConfiguration.PropertyLength, fadeInLength);
                item.SetPropertyValue(SequenceItem.PropertyFadeInConfiguration, fade);
            }
            var sequence = design.CreateObject(ModelSequence.Type);
            sequence.SetPropertyValue(ModelSequence.PropertyItems, new CollectionPropertyValue<DesignTimeContentObject>(item));
            sequence.SetPropertyValue(ModelSequence.PropertyLoop, loop);
            show.ItemSpec = item;
            show.SolidSpec = solid;

            // The runtime content gets the engine's factories as the render engine registers them.
            var runtime = IoC.Get<RuntimeContent>();
            var buffers = new ValueBufferManager<HdrIntensity>(256);
            runtime.Register(new SolidIntensityEffectFactory<Vector2D>(SolidIntensityEffect.Type2D, buffers));
            runtime.Register(new BlendedIntensityEffectFactory<Vector2D>(BlendedIntensityEffect.Type2D, buffers));
            runtime.Register(NormalIntensityBlendMethodImpl.Factory);
            runtime.Register(new IntensityEffect2DSequenceItemFactory(show.Engine.Pool, buffers, false, 16, 256));
            runtime.Register(new FadeConfigurationFactory());
            runtime.Register(new SequenceFactory());
            show.Runtime = runtime;
            show.Sequence = (SequenceImpl)runtime.Create(sequence);
            show.Sequence.Sequencer = show.Pipeline.Sequencer;
            return show;
        }

        [Fact]
        public void PlayingSequenceRendersSolidIntensityIntoTheGroupsDmxChannels()
        {
            using (var show = BuildShow(1f, 2000000L, false))
            {
                Assert.Equal(new byte[] { 0, 0 }, show.Frame(0)[..2]);

                show.Sequence.Play();
                Assert.Equal(new byte[] { 255, 255 }, show.Frame(1000000)[..2]);
                Assert.Equal(new byte[] { 255, 255 }, show.Frame(2500000)[..2]);
                // The item ends at 2 s; the sequence (not looping) completes and leaves the sequencer.
                show.Frame(3100000);
                Assert.False(show.Sequence.IsActive);
                Assert.Equal(new byte[] { 0, 0 }, show.Frame(3200000)[..2]);
            }
        }

        [Fact]
        public void ItemFadeInRampsTheIntensityAndPauseHoldsThePosition()
        {
            using (var show = BuildShow(1f, 4000000L, true, 1000000L))
            {
                show.Sequence.Play();
                Assert.Equal(0, show.Frame(10000000)[0]);
                // Half way through the linear one-second fade-in: half the intensity.
                Assert.InRange(show.Frame(10500000)[0], 127, 128);
                show.Sequence.Pause();
                Assert.InRange(show.Frame(20000000)[1], 127, 128);
                // Resumed, the sequence goes on from where it stood: a quarter second later 75 %.
                show.Sequence.Resume();
                Assert.InRange(show.Frame(20250000)[1], 127, 128);
                Assert.InRange(show.Frame(20500000)[1], 190, 192);
                Assert.Equal(255, show.Frame(21000000)[1]);
            }
        }
    }
}
