using System;
using System.Linq;
using System.Threading;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Blocks.Sequencer.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using Torverex.Base.Data;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// Blocks that act on the show's content, joined as the console joins them: a sequence of the
    /// show, its runtime object made by the sequence factory, and workflow blocks that target it.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksContentTests : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly RuntimeWorkflowModel _runtime;
        private readonly DesignTimeWorkflowModel _design;
        private readonly WorkflowRuntimeUpdater _updater;
        private readonly DesignTimeContent _content = new DesignTimeContent("Show");
        private readonly RuntimeContent _runtimeContent = new RuntimeContent();
        private readonly Guid _tab;

        public BlocksContentTests()
        {
            _runtimeContent.Register(new SequenceFactory());
            ContentObjectDataTypeProvider.Initialize(_content, _runtimeContent);
            _design = new DesignTimeWorkflowModel();
            _runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(_design, _runtime, true);
            _design.RegisterBlockFactory(new SequenceBasicDesignTimeBlockFactory(_content, _design));
            _runtime.RegisterBlockFactory(new SequenceBasicRuntimeBlockFactory(_runtimeContent, _design));
            _design.RegisterBlockFactory(SetObjectPropertyDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(SetObjectPropertyRuntimeBlockFactory.Instance);
            _scheduler.Initialize();
            _tab = _design.CreateTab("Main").TabIdentifier;
        }

        public void Dispose()
        {
            _scheduler.Deinitialize();
            _runtime.Dispose();
            ContentObjectDataTypeProvider.Uninitialize();
            Torverex.Base.IoC.Dispose();
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
        }

        private object RuntimeValue(IDesignTimeBlock block, string portId)
        {
            return (_runtime.FindBlock(block.Id)?.GetPortById(portId) as RuntimeDataPort)?.CurrentValue;
        }

        [Fact]
        public void ControlSequenceBlockStartsAndStopsTheSequence()
        {
            var spec = _content.CreateObject(Sequence.Type);
            var sequence = (SequenceImpl)_runtimeContent.Create(spec);
            var block = _design.CreateDesignTimeBlock(SequenceBasicBlock.Type, 0, 0, _tab, spec.ID.ToString(), Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            WaitFor(() => _runtime.FindBlock(block.Id) != null);

            ((IDesignTimeEventInPort)block.GetPort(SequenceBasicBlock.StartSequence)).OnInputEventExecutionRequested();

            // The playback state output follows the sequence.
            WaitFor(() => Equals(RuntimeValue(block, SequenceBasicBlock.SequencePlaybackState.Identifier), (long)PlaybackState.Playing));
            Assert.True(sequence.IsActive);
            Assert.Equal((long)PlaybackState.Playing, RuntimeValue(block, SequenceBasicBlock.SequencePlaybackState.Identifier));

            ((IDesignTimeEventInPort)block.GetPort(SequenceBasicBlock.StopSequence)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(RuntimeValue(block, SequenceBasicBlock.SequencePlaybackState.Identifier), (long)PlaybackState.Stopped));
            Assert.False(sequence.IsActive);
        }

        [Fact]
        public void SetPropertyBlockWritesTheNewValueIntoTheContentObject()
        {
            var spec = _content.CreateObject(Sequence.Type);
            var sequence = (SequenceImpl)_runtimeContent.Create(spec);
            var block = _design.CreateDesignTimeBlock(SetObjectPropertyBlock.Type, 0, 0, _tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            block.GetProperty(EventTriggeredBlock.IsEventBased).Value = true;
            block.GetProperty(SetObjectPropertyBlock.PropertyObject).Value = spec;
            block.Properties.First(p => p.Descriptor.Identifier == SetObjectPropertyBlock.PropertyIdentifierTargetObject).Value =
                new StringDescriptionPair(Sequence.PropertyOpacity.Identifier, Sequence.PropertyOpacity.DisplayName);
            var newValue = block.InterchangeableInputs.First(i => i.Identifier == SetObjectPropertyBlock.PropertyIdentifierNewValue);
            newValue.CurrentContentType = InterchangeableInputType.Property;
            ((IDesignTimeBlockProperty<double>)newValue.CurrentContent).Value = 40.0;
            WaitFor(() => _runtime.FindBlock(block.Id)?.Properties.Any(p => p.Descriptor.Identifier == SetObjectPropertyBlock.PropertyIdentifierNewValue) == true);
            Assert.Equal(100f, sequence.Opacity);

            ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();

            WaitFor(() => sequence.Opacity == 40f);
            Assert.Equal(40f, sequence.Opacity);
        }
    }
}
