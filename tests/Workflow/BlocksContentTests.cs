using System;
using System.Linq;
using SympholightCore.Workflow.Blocks.ContentModel.Engine;
using SympholightCore.Workflow.Blocks.ContentModel.Model;
using SympholightCore.Workflow.Blocks.Sequencer.Engine;
using SympholightCore.Workflow.Blocks.Sequencer.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using Torverex.Base.Data;
using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.Engine;
using Torverex.Scripting.Compatibility;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// Blocks that act on the show's content, joined as the console joins them: a sequence of the
    /// show, its runtime object made by the sequence factory, and workflow blocks that target it.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksContentTests : IDisposable
    {
        private readonly DesignTimeContent _content = new DesignTimeContent("Show");
        private readonly RuntimeContent _runtimeContent = new RuntimeContent();
        private readonly WorkflowTestHost _host;

        public BlocksContentTests()
        {
            _runtimeContent.Register(new SequenceFactory());
            ContentObjectDataTypeProvider.Initialize(_content, _runtimeContent);
            _host = new WorkflowTestHost(design =>
            [
                (new SequenceBasicDesignTimeBlockFactory(_content, design), new SequenceBasicRuntimeBlockFactory(_runtimeContent, design)),
                (SetObjectPropertyDesignTimeBlockFactory.Instance, SetObjectPropertyRuntimeBlockFactory.Instance)
            ]);
        }

        public void Dispose()
        {
            _host.Stop();
            ContentObjectDataTypeProvider.Uninitialize();
            _host.Dispose();
        }

        [Fact]
        public void ControlSequenceBlockStartsAndStopsTheSequence()
        {
            var spec = _content.CreateObject(Sequence.Type);
            var sequence = (SequenceImpl)_runtimeContent.Create(spec);
            var block = _host.Create(SequenceBasicBlock.Type, spec.ID.ToString());
            WaitFor(() => _host.Runtime.FindBlock(block.Id) != null);

            ((IDesignTimeEventInPort)block.GetPort(SequenceBasicBlock.StartSequence)).OnInputEventExecutionRequested();

            // The playback state output follows the sequence.
            WaitFor(() => Equals(_host.RuntimeValue(block, SequenceBasicBlock.SequencePlaybackState.Identifier), (long)PlaybackState.Playing));
            Assert.True(sequence.IsActive);
            Assert.Equal((long)PlaybackState.Playing, _host.RuntimeValue(block, SequenceBasicBlock.SequencePlaybackState.Identifier));

            ((IDesignTimeEventInPort)block.GetPort(SequenceBasicBlock.StopSequence)).OnInputEventExecutionRequested();
            WaitFor(() => Equals(_host.RuntimeValue(block, SequenceBasicBlock.SequencePlaybackState.Identifier), (long)PlaybackState.Stopped));
            Assert.False(sequence.IsActive);
        }

        [Fact]
        public void SetPropertyBlockWritesTheNewValueIntoTheContentObject()
        {
            var spec = _content.CreateObject(Sequence.Type);
            var sequence = (SequenceImpl)_runtimeContent.Create(spec);
            var block = _host.Create(SetObjectPropertyBlock.Type);
            block.GetProperty(EventTriggeredBlock.IsEventBased).Value = true;
            block.GetProperty(SetObjectPropertyBlock.PropertyObject).Value = spec;
            block.Properties.First(p => p.Descriptor.Identifier == SetObjectPropertyBlock.PropertyIdentifierTargetObject).Value =
                new StringDescriptionPair(Sequence.PropertyOpacity.Identifier, Sequence.PropertyOpacity.DisplayName);
            SetInputProperty(block, SetObjectPropertyBlock.PropertyIdentifierNewValue, 40.0);
            WaitFor(() => _host.Runtime.FindBlock(block.Id)?.Properties.Any(p => p.Descriptor.Identifier == SetObjectPropertyBlock.PropertyIdentifierNewValue) == true);
            Assert.Equal(100f, sequence.Opacity);

            ((IDesignTimeEventInPort)block.GetPort(EventTriggeredBlock.RunEvent)).OnInputEventExecutionRequested();

            WaitFor(() => sequence.Opacity == 40f);
            Assert.Equal(40f, sequence.Opacity);
        }

        [Fact]
        public void ABlockPlacedBeforeItsSequenceExistsLeavesTheSequenceAliveWhenItGoes()
        {
            var spec = _content.CreateObject(Sequence.Type);
            var block = _host.Create(SequenceBasicBlock.Type, spec.ID.ToString());
            WaitFor(() => _host.Runtime.FindBlock(block.Id) != null);

            // The sequence is made after the block, and the block takes it up when it is added.
            var sequence = (SequenceImpl)_runtimeContent.Create(spec);
            ((IDesignTimeEventInPort)block.GetPort(SequenceBasicBlock.StartSequence)).OnInputEventExecutionRequested();
            WaitFor(() => sequence.IsActive);
            Assert.True(sequence.IsActive);

            // The block is deleted; the sequence is still held by its creator.
            _host.Design.RemoveDesignTimeBlock(block);
            WaitFor(() => _host.Runtime.FindBlock(block.Id) == null);
            Assert.Null(_host.Runtime.FindBlock(block.Id));
            Assert.False(sequence.IsReleased);
        }
    }
}
