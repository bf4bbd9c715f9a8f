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
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;
using Xunit;
using ModelItem = Torverex.Content.Model.Sequencer.IntensityEffect2DSequenceItem;
using ModelSequence = Torverex.Content.Model.Sequence;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// A sequence of two 2 s cues played by the pipeline's sequencer into a patched intensity fixture:
    /// the first cue is dark, the second shows full intensity.
    /// </summary>
    [Collection("IoC")]
    public class CueFadeTests
    {
        private sealed class Show : IDisposable
        {
            public readonly EngineCore Engine = new EngineCore();
            public ContentRenderPipeline Pipeline;
            public GenericChannelsManager<HdrIntensity> Channels;
            public LiveModelChannelsManager<HdrIntensity> Live;
            public IDeviceFunction A;
            public SequenceImpl Sequence;

            public void Dispose()
            {
                Engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }

            /// <summary>Runs one frame of the sequencer at the given output time and returns the fixture's DMX value.</summary>
            public byte Frame(long outputTime)
            {
                var state = new StageState { OutputTime = outputTime };
                state.SetDetail(Channels.CreateStageStateDetail());
                Channels.BeginStateDetailInit();
                Channels.InitStageStateDetail(state);
                Channels.EndStateDetailInit();
                Pipeline.Sequencer.UpdateStage(state);

                var universe = new DmxOutputUniverse(null, 512, Guid.NewGuid());
                universe.AddChannelMapping(new[] { Live.GetChannelIndex(A) }, new[] { 0 }, new[] { 0 }, Intensity8DmxDataRenderer.Instance);
                var renderer = new IntensityChannelDataRenderer(new[] { universe }, Channels.Key);
                var frame = new DmxRenderResult(new DmxRendererConfiguration(new ChannelDataRenderer[] { renderer }, new[] { universe }));
                renderer.Render(state, frame);
                return frame.Buffers[0][0];
            }
        }

        private static Show BuildShow(Action<DesignTimeContentObject, DesignTimeContentObject, DesignTimeContentObject> setUp)
        {
            RenderTestSupport.Bootstrap();
            var show = new Show();
            var groups = new ChannelGroupSpecsManager();
            var specs = new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups);
            ContentRenderPipeline.ClearChannelManagerFactories();
            ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(specs));
            ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.ColorChannelManagerFactory(new ChannelSpecsManager(RgbFaderFuncSpec.Class, groups)));
            ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.RgbwChannelsManagerFactory(new ChannelSpecsManager(RgbwFaderFuncSpec.Class, groups)));
            show.Pipeline = new ContentRenderPipeline("Test", show.Engine);
            show.Live = show.Pipeline.GetLiveModelChannelsManager<HdrIntensity>(IntensityFaderFuncSpec.Class);
            show.Channels = show.Live.ChannelsManager;
            var type = Fake.Of<Torverex.Devices.Contracts.Internal.Configuration.Types.IDeviceFunctionType>(m => m == "get_FunctionClass" ? IntensityFaderFuncSpec.Class : null);
            var descriptor = Fake.Of<Torverex.Devices.Contracts.Internal.Configuration.Descriptors.IDeviceFunctionDescriptor>(m => m == "get_Type" ? type : null);
            show.A = Fake.Of<IDeviceFunction>(m => m == "get_Descriptor" ? descriptor : null);
            specs.AddChannels(new[] { show.A });
            var groupId = Guid.NewGuid();
            groups.CreateGroup2D(groupId, "Group", IntensityFaderFuncSpec.Class, false).Set(new[] { show.A }, new[] { new Vector2D(0.5, 0.5) });
            show.Engine.ModuleUpdateCoordinator.Update();
            show.Engine.Pool.Start(2);

            var design = new DesignTimeContent("Show");
            var solid = design.CreateObject(SolidIntensityEffect.Type2D);
            ((DesignTimeProperty<HdrIntensity>)solid.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue)).Value = new HdrIntensity(1f);
            var blended = design.CreateObject(BlendedIntensityEffect.Type2D);
            blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameEffect).SetValue(solid);
            blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameBlendmode).SetValue(design.CreateObject(NormalIntensityBlendMethod.Type));
            // The item lies on the second cue only.
            var item = design.CreateObject(ModelItem.Type);
            item.FindPropertyByIdentifier(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyEffect).SetValue(blended);
            item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyTarget, groupId.ToString());
            item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertyPosition, new Vector2D(0.5, 0.5));
            item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertySize, new Vector2D(1, 1));
            item.SetPropertyValue(SequenceItem.PropertyStart, 2000000L);
            item.SetPropertyValue(SequenceItem.PropertyLength, 2000000L);
            var first = design.CreateObject(SequenceCue.Type);
            first.SetPropertyValue(SequenceCue.PropertyLength, 2000000L);
            var second = design.CreateObject(SequenceCue.Type);
            second.SetPropertyValue(SequenceCue.PropertyLength, 2000000L);
            var sequence = design.CreateObject(ModelSequence.Type);
            sequence.SetPropertyValue(ModelSequence.PropertyItems, new CollectionPropertyValue<DesignTimeContentObject>(item));
            sequence.SetPropertyValue(ModelSequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(new[] { first, second }));
            setUp(sequence, first, second);

            var runtime = IoC.Get<RuntimeContent>();
            var buffers = new ValueBufferManager<HdrIntensity>(256);
            runtime.Register(new SolidIntensityEffectFactory<Vector2D>(SolidIntensityEffect.Type2D, buffers));
            runtime.Register(new BlendedIntensityEffectFactory<Vector2D>(BlendedIntensityEffect.Type2D, buffers));
            runtime.Register(NormalIntensityBlendMethodImpl.Factory);
            runtime.Register(new IntensityEffect2DSequenceItemFactory(show.Engine.Pool, buffers, false, 16, 256));
            runtime.Register(new SequenceCueFactory());
            runtime.Register(new SequenceFactory());
            show.Sequence = (SequenceImpl)runtime.Create(sequence);
            show.Sequence.Sequencer = show.Pipeline.Sequencer;
            return show;
        }

        [Fact]
        public void GoingToACueWithACrossFadeRampsItsChannelsOverTheCuesFadeInTime()
        {
            using (var show = BuildShow((sequence, first, second) =>
            {
                first.SetPropertyValue(SequenceCue.PropertySkipFadeOutMode, SkipFadeMode.CrossFade);
                second.SetPropertyValue(SequenceCue.PropertyUseSequenceFadeTimes, false);
                second.SetPropertyValue(SequenceCue.PropertyFadeInTime, 1000000L);
            }))
            {
                show.Sequence.Play();
                Assert.Equal(0, show.Frame(10000000));

                show.Sequence.GoToCue(show.Sequence.Cues[1]);
                Assert.Equal(0, show.Frame(10100000));
                // Half way through the cue's one-second fade-in: half the intensity.
                Assert.InRange(show.Frame(10600000), 126, 129);
                Assert.Equal(255, show.Frame(11200000));
            }
        }

        [Fact]
        public void PlaybackRunningIntoACueFollowsTheSequencesCueFadeModeAndTimes()
        {
            // DoNothing (the default): the second cue is at full intensity as soon as it is reached.
            using (var show = BuildShow((sequence, first, second) => { }))
            {
                show.Sequence.Play();
                show.Frame(0);
                show.Frame(1900000);
                Assert.Equal(255, show.Frame(2100000));
            }

            // The cues match the sequence: its CueFadeMode and CueFadeInTime (1.5 s from the cue's start) apply.
            using (var show = BuildShow((sequence, first, second) =>
            {
                sequence.SetPropertyValue(ModelSequence.PropertyCueFadeMode, SequenceFadeMode.FadeFromLastFrame);
                sequence.SetPropertyValue(ModelSequence.PropertyCueFadeInTime, 1500000L);
            }))
            {
                show.Sequence.Play();
                show.Frame(0);
                show.Frame(1900000);
                Assert.InRange(show.Frame(2750000), 126, 129);
                Assert.Equal(255, show.Frame(3600000));
            }
        }

        [Theory]
        [InlineData(CueMode.Wait, 3999999L)]
        [InlineData(CueMode.Repeat, 2500000L)]
        public void AtTheEndOfTheLastCueWaitHoldsItsLastPositionAndRepeatPlaysItAgain(CueMode mode, long position)
        {
            using (var show = BuildShow((sequence, first, second) => second.SetPropertyValue(SequenceCue.PropertyPlaymode, mode)))
            {
                var cuesCompleted = 0;
                show.Sequence.CueCompleted += (s, e) => cuesCompleted++;
                show.Sequence.Play();
                show.Frame(0);
                show.Frame(3900000);
                // Half a second past the end of the sequence: it neither completes nor goes dark.
                Assert.Equal(255, show.Frame(4500000));
                Assert.True(show.Sequence.IsActive);
                Assert.Equal(position, show.Sequence.PositionMicroseconds);
                Assert.Same(show.Sequence.Cues[1], show.Sequence.CurrentCue);
                // Each cue's end was reached once.
                show.Frame(4600000);
                Assert.Equal(2, cuesCompleted);
            }
        }

        [Fact]
        public void StartingTheSequenceFadesItInOverItsSequenceFadeInTime()
        {
            using (var show = BuildShow((sequence, first, second) => sequence.SetPropertyValue(ModelSequence.PropertySequenceFadeInTime, 1000000L)))
            {
                show.Sequence.StartPosition = 2000000;
                show.Sequence.Play();
                Assert.Equal(0, show.Frame(10000000));
                Assert.InRange(show.Frame(10500000), 126, 129);
                Assert.Equal(255, show.Frame(11100000));
            }
        }

        [Fact]
        public void StoppingTheSequenceFadesItOutOverItsSequenceFadeOutTimeBeforeItStops()
        {
            // The sequence's default fade-out: 2 s, CrossFade (it plays on while fading).
            using (var show = BuildShow((sequence, first, second) => { }))
            {
                show.Sequence.StartPosition = 2000000;
                show.Sequence.Play();
                Assert.Equal(255, show.Frame(10000000));

                show.Sequence.Stop();
                Assert.True(show.Sequence.IsStopping);
                Assert.Equal(255, show.Frame(10100000));
                Assert.InRange(show.Frame(11100000), 126, 129);
                Assert.True(show.Sequence.IsActive);
                Assert.Equal(0, show.Frame(12200000));
                Assert.False(show.Sequence.IsActive);
                Assert.Equal(PlaybackState.Stopped, show.Sequence.GetPropertyValue(ModelSequence.PropertyPlaybackState));
            }
        }
    }
}
