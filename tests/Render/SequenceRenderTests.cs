using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Rendering.Data;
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
                var frame = new DmxRenderResult(new DmxRendererConfiguration(new ChannelDataRenderer[] { renderer }, new[] { universe }));
                renderer.Render(state, frame);
                return frame.Buffers[0];
            }
        }

        private static IDeviceFunction IntensityFunction()
        {
            return Function(IntensityFaderFuncSpec.Class);
        }

        private static IDeviceFunction Function(IDeviceFunctionClass functionClass)
        {
            var type = Fake.Of<Torverex.Devices.Contracts.Internal.Configuration.Types.IDeviceFunctionType>(m => m == "get_FunctionClass" ? functionClass : null);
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
            show.Channels = show.Live.ChannelsManager;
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
        public void FinishModeStopsALoopingSequenceAtItsEndAndClearedItLoopsOn()
        {
            using (var show = BuildShow(1f, 2000000L, true))
            {
                show.Sequence.Play();
                show.Frame(1000000);
                show.Sequence.SetFinish(true);
                Assert.True(show.Sequence.GetPropertyValue(ModelSequence.PropertyFinishing));
                show.Sequence.SetFinish(false);
                Assert.False(show.Sequence.GetPropertyValue(ModelSequence.PropertyFinishing));
                // Past the 2 s end: the sequence loops on.
                show.Frame(3500000);
                Assert.True(show.Sequence.IsActive);

                show.Sequence.SetFinish(true);
                show.Frame(5100000);
                Assert.False(show.Sequence.IsActive);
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

        [Fact]
        public void PlayingSequenceRendersSolidColourIntoTheColourChannelsOfTheGroup()
        {
            RenderTestSupport.Bootstrap();
            var engine = new EngineCore();
            try
            {
                var groups = new ChannelGroupSpecsManager();
                var colourSpecs = new ChannelSpecsManager(RgbFaderFuncSpec.Class, groups);
                ContentRenderPipeline.ClearChannelManagerFactories();
                ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups)));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.ColorChannelManagerFactory(colourSpecs));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.RgbwChannelsManagerFactory(new ChannelSpecsManager(RgbwFaderFuncSpec.Class, groups)));
                var pipeline = new ContentRenderPipeline("Test", engine);
                var live = pipeline.GetLiveModelChannelsManager<ProPhotoColor>(RgbFaderFuncSpec.Class);
                var channels = live.ChannelsManager;
                IDeviceFunction inside = Function(RgbFaderFuncSpec.Class), outside = Function(RgbFaderFuncSpec.Class);
                colourSpecs.AddChannels(new[] { inside, outside });
                var groupId = Guid.NewGuid();
                groups.CreateGroup2D(groupId, "Group", RgbFaderFuncSpec.Class, false)
                    .Set(new[] { inside, outside }, new[] { new Vector2D(0.25, 0.5), new Vector2D(0.9, 0.5) });
                engine.ModuleUpdateCoordinator.Update();
                engine.Pool.Start(2);

                // The item covers the left half of the group only.
                var design = new DesignTimeContent("Show");
                var solid = design.CreateObject(Torverex.Content.Model.ColorEffects.Effects.SolidColorEffect.Type2D);
                ((DesignTimeProperty<ProPhotoColor>)solid.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue)).Value = new ProPhotoColor(1f, 0.5f, 0f, 1f);
                var blended = design.CreateObject(Torverex.Content.Model.ColorEffects.Effects.BlendedColorEffect.Type2D);
                blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameEffect).SetValue(solid);
                blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameBlendmode).SetValue(design.CreateObject(Torverex.Content.Model.ColorEffects.BlendMethods.NormalColorBlendMethod.Type));
                var item = design.CreateObject(Torverex.Content.Model.Sequencer.ColorEffect2DSequenceItem.Type);
                item.FindPropertyByIdentifier(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyEffect).SetValue(blended);
                item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyTarget, groupId.ToString());
                item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertyPosition, new Vector2D(0.25, 0.5));
                item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertySize, new Vector2D(0.5, 1));
                var sequence = design.CreateObject(ModelSequence.Type);
                sequence.SetPropertyValue(ModelSequence.PropertyItems, new CollectionPropertyValue<DesignTimeContentObject>(item));

                var runtime = IoC.Get<RuntimeContent>();
                var buffers = new ValueBufferManager<ProPhotoColor>(256);
                runtime.Register(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects.SolidColorEffectFactory<Vector2D>(Torverex.Content.Model.ColorEffects.Effects.SolidColorEffect.Type2D, buffers));
                runtime.Register(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects.BlendedColorEffectFactory<Vector2D>(Torverex.Content.Model.ColorEffects.Effects.BlendedColorEffect.Type2D, buffers));
                runtime.Register(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.BlendMethods.NormalColorBlendMethodFactory());
                runtime.Register(new ColorEffect2DSequenceItemFactory(engine.Pool, buffers, false, 16, 256));
                runtime.Register(new SequenceFactory());
                var show = (SequenceImpl)runtime.Create(sequence);
                show.Sequencer = pipeline.Sequencer;
                show.Play();

                var state = new StageState { OutputTime = 500000 };
                state.SetDetail(channels.CreateStageStateDetail());
                channels.BeginStateDetailInit();
                channels.InitStageStateDetail(state);
                channels.EndStateDetailInit();
                pipeline.Sequencer.UpdateStage(state);

                var values = ((ChannelsValues<ProPhotoColor>)state.FindDetail(channels.Key)).Values;
                var lit = values[live.GetChannelIndex(inside)];
                Assert.Equal(1f, lit.R, 3);
                Assert.Equal(0.5f, lit.G, 3);
                Assert.Equal(0f, lit.B, 3);
                Assert.Equal(0f, values[live.GetChannelIndex(outside)].R, 3);
            }
            finally
            {
                engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }
        }

        /// <summary>Copies DMX addresses 10 and 20 of the rendered universe at every dispatch.</summary>
        private sealed class DmxProbe : EngineModule
        {
            public volatile byte[] Last;

            public DmxProbe() : base("probe") { }

            public override void Initialize() { }
            public override void Deinitialize() { }
            public override void UpdateStage(IStageState state) { }
            public override void RenderOutput(IStageState state) { }
            public override void DispatchOutput(long outputTime, IStageState state)
            {
                if (state.FindDetail(DmxRenderResult.Key) is DmxRenderResult frame && frame.Buffers.Length > 0)
                {
                    Last = new[] { frame.Buffers[0][10], frame.Buffers[0][20] };
                }
            }
            public override IStageStateDetail CreateStageStateDetail() { return null; }
            public override void BeginStateDetailInit() { }
            public override void InitStageStateDetail(IStageState state) { }
            public override void EndStateDetailInit() { }
        }

        [Fact]
        public void EngineThreadsRenderThePlayingSequenceThroughTheDmxRendererIntoTheUniverse()
        {
            using (var show = BuildShow(1f, 60000000L, true))
            {
                var dmx = new DmxRenderer(show.Pipeline.ChannelsManagers, new List<IConverter<ProPhotoColor>>(), new List<IConverter<RgbwColor>>());
                dmx.RegisterDataRendererFactory(new IntensityChannelDataRendererFactory());
                IDmxRenderer renderer = dmx;
                var universe = renderer.CreateUniverse(Guid.NewGuid());
                renderer.MapChannels(universe, new[] { show.Live.GetChannelIndex(show.A), show.Live.GetChannelIndex(show.B) }, new[] { 10, 20 }, new[] { 0, 0 }, Intensity8DmxDataRenderer.Instance);
                var probe = new DmxProbe();
                show.Engine.RegisterEngineModule(dmx);
                show.Engine.RegisterEngineModule(probe);
                show.Engine.UpdateInterval = 1000000 / 30;

                show.Engine.Start();
                try
                {
                    Thread.Sleep(300);
                    Assert.Equal(new byte[] { 0, 0 }, probe.Last);
                    show.Sequence.Play();
                    var watch = Stopwatch.StartNew();
                    while (watch.ElapsedMilliseconds < 3000 && !(probe.Last[0] == 255))
                    {
                        Thread.Sleep(20);
                    }
                }
                finally
                {
                    show.Engine.Stop();
                }
                Assert.Equal(new byte[] { 255, 255 }, probe.Last);
                Assert.True(show.Sequence.IsActive);
            }
        }

        [Fact]
        public void PlayingSequenceRendersABlendedSolidRgbwIntoTheRgbwChannelsAtItsOpacity()
        {
            RenderTestSupport.Bootstrap();
            var engine = new EngineCore();
            try
            {
                var groups = new ChannelGroupSpecsManager();
                var rgbwSpecs = new ChannelSpecsManager(RgbwFaderFuncSpec.Class, groups);
                ContentRenderPipeline.ClearChannelManagerFactories();
                ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups)));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.ColorChannelManagerFactory(new ChannelSpecsManager(RgbFaderFuncSpec.Class, groups)));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.RgbwChannelsManagerFactory(rgbwSpecs));
                var pipeline = new ContentRenderPipeline("Test", engine);
                var live = pipeline.GetLiveModelChannelsManager<RgbwColor>(RgbwFaderFuncSpec.Class);
                var channels = live.ChannelsManager;
                var fixture = Function(RgbwFaderFuncSpec.Class);
                rgbwSpecs.AddChannels(new[] { fixture });
                var groupId = Guid.NewGuid();
                groups.CreateGroup2D(groupId, "Group", RgbwFaderFuncSpec.Class, false).Set(new[] { fixture }, new[] { new Vector2D(0.5, 0.5) });
                engine.ModuleUpdateCoordinator.Update();
                engine.Pool.Start(2);

                var design = new DesignTimeContent("Show");
                var solid = design.CreateObject(Torverex.Content.Model.RgbwEffects.Effects.SolidRgbwEffect.Type2D);
                ((DesignTimeProperty<RgbwColor>)solid.FindPropertyByIdentifier(SolidChannelValueEffect.PropertyNameValue)).Value = new RgbwColor(0f, 0f, 1f, 1f, 1f);
                var blended = design.CreateObject(Torverex.Content.Model.RgbwEffects.Effects.BlendedRgbwEffect.Type2D);
                blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameEffect).SetValue(solid);
                blended.FindPropertyByIdentifier(Torverex.Content.Model.BlendedEffect.PropertyNameBlendmode).SetValue(design.CreateObject(Torverex.Content.Model.RgbwEffects.BlendMethods.NormalRgbwBlendMethod.Type));
                blended.SetPropertyValue(Torverex.Content.Model.BlendedEffect.PropertyOpacity, 50f);
                var item = design.CreateObject(Torverex.Content.Model.Sequencer.RgbwEffect2DSequenceItem.Type);
                item.FindPropertyByIdentifier(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyEffect).SetValue(blended);
                item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffectSequenceItem.PropertyTarget, groupId.ToString());
                item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertyPosition, new Vector2D(0.5, 0.5));
                item.SetPropertyValue(Torverex.Content.Model.Sequencer.ChannelGroupEffect2DSequenceItem.PropertySize, new Vector2D(1, 1));
                var sequence = design.CreateObject(ModelSequence.Type);
                sequence.SetPropertyValue(ModelSequence.PropertyItems, new CollectionPropertyValue<DesignTimeContentObject>(item));

                var runtime = IoC.Get<RuntimeContent>();
                var buffers = new ValueBufferManager<RgbwColor>(256);
                runtime.Register(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects.SolidRgbwEffectFactory<Vector2D>(Torverex.Content.Model.RgbwEffects.Effects.SolidRgbwEffect.Type2D, buffers));
                runtime.Register(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.Effects.BlendedRgbwEffectFactory<Vector2D>(Torverex.Content.Model.RgbwEffects.Effects.BlendedRgbwEffect.Type2D, buffers));
                runtime.Register(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods.NormalRgbwBlendMethodFactory());
                runtime.Register(new RgbwEffect2DSequenceItemFactory(engine.Pool, buffers, false, 16, 256));
                runtime.Register(new SequenceFactory());
                var show = (SequenceImpl)runtime.Create(sequence);
                show.Sequencer = pipeline.Sequencer;
                show.Play();

                var state = new StageState { OutputTime = 500000 };
                state.SetDetail(channels.CreateStageStateDetail());
                channels.BeginStateDetailInit();
                channels.InitStageStateDetail(state);
                channels.EndStateDetailInit();
                pipeline.Sequencer.UpdateStage(state);

                // Half opacity over the empty channel: half of blue and white.
                var value = ((ChannelsValues<RgbwColor>)state.FindDetail(channels.Key)).Values[live.GetChannelIndex(fixture)];
                Assert.Equal(0f, value.R, 3);
                Assert.Equal(0.5f, value.B, 3);
                Assert.Equal(0.5f, value.W, 3);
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
