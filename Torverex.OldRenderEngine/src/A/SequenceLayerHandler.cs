/*
 * Defines the hooks a sequence layer receives: Initialize and Cleanup per stage state, and
 * BeginSequence and EndSequence around each sequence, each given the sequencer and the stage
 * state.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Sequencer.Engine;

namespace A
{
  internal abstract class SequenceLayerHandler
  {
    protected SequenceLayerHandler()
    {
    }

    public abstract void Initialize(Sequencer sequencer, IStageState state);

    public abstract void BeginSequence(Sequencer sequencer, IStageState state, SequenceImpl sequence);

    public abstract void EndSequence(Sequencer sequencer, IStageState state, SequenceImpl sequence);

    public abstract void Cleanup(Sequencer sequencer, IStageState state);
  }
}
