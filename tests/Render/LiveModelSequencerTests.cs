using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Engine;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Effects.Engine.IntensityEffects;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.OldRenderEngine.Sequencer.LiveModel;
using SympholightCore.Workflow.Blocks.Sequencer.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.OldRenderEngine.Engine.Channels;
using Xunit;
using EngineSequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// The live-model sequencer (as 037's core builds it on the output pipeline's sequencer) follows
    /// the design-time show.
    /// </summary>
    [Collection("IoC")]
    public class LiveModelSequencerTests
    {
        [Fact]
        public void SequenceOfTheShowBecomesKnownToTheSequencerAndPlaysThroughIt()
        {
            RenderTestSupport.Bootstrap();
            var engine = new EngineCore();
            try
            {
                var groups = new ChannelGroupSpecsManager();
                ContentRenderPipeline.ClearChannelManagerFactories();
                ContentRenderPipeline.RegisterChannelManagerFactory(new IntensityChannelManagerFactory(new ChannelSpecsManager(IntensityFaderFuncSpec.Class, groups)));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.ColorEffects.ColorChannelManagerFactory(new ChannelSpecsManager(RgbFaderFuncSpec.Class, groups)));
                ContentRenderPipeline.RegisterChannelManagerFactory(new Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.RgbwChannelsManagerFactory(new ChannelSpecsManager(RgbwFaderFuncSpec.Class, groups)));
                var sequencer = new ContentRenderPipeline("Test", engine).Sequencer;
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                runtime.Register(new SequenceCueFactory());
                var design = new DesignTimeContent("Show");
                var live = new LiveModelSequencer(sequencer, design, runtime);

                var created = new List<SequenceImpl>();
                var deleted = new List<SequenceImpl>();
                live.SequenceCreated += (s, e) => created.Add(e.Implementation);
                live.SequenceDeleted += (s, e) => deleted.Add(e.Implementation);
                var events = new List<string>();
                var completed = new ManualResetEventSlim();
                sequencer.SequenceStarted += (s, e) => events.Add("started " + e.Value.Identifier);
                sequencer.SequenceStopped += (s, e) => events.Add("stopped " + e.Value.Identifier);
                sequencer.SequenceCompleted += (s, e) => { if (e.Sequence?.Identifier == "Intro") completed.Set(); };

                // A one-second cue; the sequence is added to the show, then edited.
                var cue = design.CreateObject(SequenceCue.Type);
                cue.SetPropertyValue(SequenceCue.PropertyLength, 1000000L);
                var spec = design.CreateObject(Sequence.Type);
                spec.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Intro");
                spec.SetPropertyValue(Sequence.PropertyLoop, false);
                spec.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(cue));

                var sequence = Assert.Single(created);
                Assert.Same(sequence, runtime.GetObjectByIdentifier("Intro"));
                Assert.Equal(1000000L, sequence.LengthMicroseconds);
                // Known to the sequencer while it does not play.
                Assert.Contains(sequence, sequencer.GetSequences());
                Assert.False(sequence.IsActive);

                sequence.Play();
                sequence.Stop();
                Assert.Equal(new[] { "started Intro", "stopped Intro" }, events);

                // Played to its end by the sequencer's frames: completed.
                sequence.Play();
                sequencer.UpdateStage(new StageState { OutputTime = 10000000 });
                sequencer.UpdateStage(new StageState { OutputTime = 11500000 });
                Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));
                Assert.False(sequence.IsActive);

                // Removed from the show: no longer known to the sequencer.
                design.Remove(spec);
                Assert.Same(sequence, Assert.Single(deleted));
                Assert.DoesNotContain(sequence, sequencer.GetSequences());
                live.Dispose();
            }
            finally
            {
                engine.Pool.Stop();
                ContentRenderPipeline.ClearChannelManagerFactories();
                IoC.Dispose();
            }
        }

        [Fact]
        public void SequencerControlBlockReportsTheSequencesThatStartAndStop()
        {
            RenderTestSupport.Bootstrap();
            var scheduler = new WorkflowScheduler();
            var workflow = new RuntimeWorkflowModel(scheduler, null);
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                var design = new DesignTimeContent("Show");
                var live = new LiveModelSequencer(new EngineSequencer("Sequencer", new ChannelsManager[0]), design, runtime);
                var workflowDesign = new DesignTimeWorkflowModel();
                using var updater = new WorkflowRuntimeUpdater(workflowDesign, workflow, true);
                workflowDesign.RegisterBlockFactory(SequencerControlDesignTimeBlockFactory.Instance);
                workflow.RegisterBlockFactory(new SequencerControlRuntimeBlockFactory(live, runtime));
                scheduler.Initialize();
                var block = workflowDesign.CreateDesignTimeBlock(SequencerControlBlock.Type, 0, 0, workflowDesign.CreateTab("Main").TabIdentifier, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
                object Output(SympholightCore.Workflow.Model.Descriptors.StringPortDescriptor port) => (workflow.FindBlock(block.Id)?.GetPortById(port.Identifier) as RuntimeDataPort)?.CurrentValue;
                bool WaitFor(Func<bool> condition)
                {
                    var until = DateTime.UtcNow.AddSeconds(5);
                    while (!condition() && DateTime.UtcNow < until)
                    {
                        Thread.Sleep(10);
                    }
                    return condition();
                }
                Assert.True(WaitFor(() => workflow.FindBlock(block.Id) != null));

                var spec = design.CreateObject(Sequence.Type);
                spec.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Intro");
                var sequence = (SequenceImpl)runtime.GetObjectByIdentifier("Intro");

                sequence.Play();
                Assert.True(WaitFor(() => Equals(Output(SequencerControlBlock.SequenceStarted), "Intro")));
                sequence.Stop();
                Assert.True(WaitFor(() => Equals(Output(SequencerControlBlock.SequenceStopped), "Intro")));
            }
            finally
            {
                scheduler.Deinitialize();
                workflow.Dispose();
                IoC.Dispose();
            }
        }

        [Fact]
        public void MutexGroupOfALoadedShowTakesInTheSequencesCreatedBeforeIt()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                runtime.Register(new MutexGroupFactory());
                var design = new DesignTimeContent("Show");
                var specs = new[] { 3, 3, 0 }.Select(mutexId =>
                {
                    var spec = design.CreateObject(Sequence.Type);
                    spec.SetPropertyValue(Sequence.PropertyExcludeCollection, mutexId);
                    return spec;
                }).ToArray();
                var groupSpec = design.CreateObject(MutexGroup.Type);
                groupSpec.SetPropertyValue(MutexGroup.PropertyDescriptorMutexId, 3);

                // The show is loaded: the runtime objects are made in the order of the elements.
                var live = new LiveModelSequencer(new EngineSequencer("Sequencer", new ChannelsManager[0]), design, runtime);
                var group = (MutexGroupImpl)live.GetRuntimeObject(groupSpec);
                var first = (SequenceImpl)live.GetRuntimeObject(specs[0]);
                var second = (SequenceImpl)live.GetRuntimeObject(specs[1]);

                Assert.Equal(new[] { first, second }, group.Sequences);
                first.Play();
                second.Play();
                Assert.False(first.IsActive);
                Assert.True(second.IsActive);
            }
            finally
            {
                IoC.Dispose();
            }
        }

        [Fact]
        public void DisposedLiveModelSequencerNoLongerFollowsTheShow()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new SequenceFactory());
                var design = new DesignTimeContent("Show");
                var sequencer = new EngineSequencer("Sequencer", new ChannelsManager[0]);
                var live = new LiveModelSequencer(sequencer, design, runtime);
                var created = new List<SequenceImpl>();
                live.SequenceCreated += (s, e) => created.Add(e.Implementation);

                live.Dispose();
                design.CreateObject(Sequence.Type);

                Assert.Empty(created);
                Assert.Empty(sequencer.GetSequences());
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
