using System;
using System.Threading;
using SympholightCore.Workflow.Blocks.Sequencer.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Base;
using Torverex.Content.Model;
using Torverex.Base.Utils;
using Torverex.OldRenderEngine.Effects;
using Torverex.OldRenderEngine.Effects.Engine.Sequencer;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.OldRenderEngine.Sequencer.LiveModel;
using Xunit;
using EngineSequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace Torverex.Tests.Render
{
    /// <summary>
    /// GetAllInstances adds no reference, so the blocks that list the show's objects leave them alive.
    /// </summary>
    [Collection("IoC")]
    public class RuntimeContentReferenceTests
    {
        [Fact]
        public void SequencerControlBlockLeavesTheShowInformationOfTheRunningShowAlive()
        {
            RenderTestSupport.Bootstrap();
            var scheduler = new WorkflowScheduler();
            var workflow = new RuntimeWorkflowModel(scheduler, null);
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new ShowInformationFactory(IoC.Get<IDateTimeProvider>()));
                var design = new DesignTimeContent("Show");
                var live = new LiveModelSequencer(new EngineSequencer("Sequencer", new ChannelsManager[0]), design, runtime);
                design.CreateObject(ShowInformation.Type);
                var showInformation = Assert.Single(runtime.GetAllInstances(ShowInformation.Class));

                var workflowDesign = new DesignTimeWorkflowModel();
                using var updater = new WorkflowRuntimeUpdater(workflowDesign, workflow, true);
                workflowDesign.RegisterBlockFactory(SequencerControlDesignTimeBlockFactory.Instance);
                workflow.RegisterBlockFactory(new SequencerControlRuntimeBlockFactory(live, runtime));
                scheduler.Initialize();
                var block = workflowDesign.CreateDesignTimeBlock(SequencerControlBlock.Type, 0, 0, workflowDesign.CreateTab("Main").TabIdentifier, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
                var until = DateTime.UtcNow.AddSeconds(5);
                while (workflow.FindBlock(block.Id) == null && DateTime.UtcNow < until)
                {
                    Thread.Sleep(10);
                }

                Assert.NotNull(workflow.FindBlock(block.Id));
                Assert.False(showInformation.IsReleased);
                Assert.Same(showInformation, Assert.Single(runtime.GetAllInstances(ShowInformation.Class)));
            }
            finally
            {
                scheduler.Deinitialize();
                workflow.Dispose();
                IoC.Dispose();
            }
        }

        [Fact]
        public void CleanupOfEachFrameKeepsTheCuesOfASequenceAndDropsThemWithIt()
        {
            var runtime = new RuntimeContent();
            runtime.Register(new SequenceFactory());
            runtime.Register(new SequenceCueFactory());
            var design = new DesignTimeContent("Show");
            var cueSpec = design.CreateObject(SequenceCue.Type);
            cueSpec.SetPropertyValue(BaseContentClass.PropertyIdentifier, "Chorus");
            var spec = design.CreateObject(Sequence.Type);
            spec.SetPropertyValue(Sequence.PropertyCues, new CollectionPropertyValue<DesignTimeContentObject>(cueSpec));
            var sequence = runtime.Create(spec);
            var cue = Assert.Single(runtime.GetAllInstances(SequenceCue.Class));
            var reports = 0;
            runtime.CleanupFinished += (s, e) => reports++;

            // Held only by the sequence's Cues property.
            runtime.Cleanup();

            Assert.Equal(0, reports);
            var found = runtime.GetObjectByIdentifier("Chorus");
            Assert.Same(cue, found);
            found.Release();

            // Once the sequence is gone, nothing holds the cue.
            sequence.Release();
            runtime.Cleanup();
            Assert.Equal(1, reports);
            Assert.Empty(runtime.GetAllInstances(SequenceCue.Class));
        }

        [Fact]
        public void PostRenderStepTakenOffTheShowInformationStaysAliveInTheShow()
        {
            RenderTestSupport.Bootstrap();
            try
            {
                var runtime = IoC.Get<RuntimeContent>();
                runtime.Register(new ShowInformationFactory(IoC.Get<IDateTimeProvider>()));
                runtime.Register(new PostRenderIntensityEffectFactory());
                var design = new DesignTimeContent("Show");
                var live = new LiveModelSequencer(new EngineSequencer("Sequencer", new ChannelsManager[0]), design, runtime);
                var showSpec = design.CreateObject(ShowInformation.Type);
                var stepSpec = design.CreateObject(Torverex.Content.Model.Sequencer.PostRenderIntensityEffect.Type);
                var step = live.GetRuntimeObject(stepSpec);
                step.Release();

                // The step is put on the show information and taken off again; it is still an
                // element of the show.
                showSpec.SetPropertyValue(ShowInformation.PropertyPostRenderSteps, new CollectionPropertyValue<DesignTimeContentObject>(stepSpec));
                showSpec.SetPropertyValue(ShowInformation.PropertyPostRenderSteps, new CollectionPropertyValue<DesignTimeContentObject>());

                Assert.False(step.IsReleased);
            }
            finally
            {
                IoC.Dispose();
            }
        }
    }
}
