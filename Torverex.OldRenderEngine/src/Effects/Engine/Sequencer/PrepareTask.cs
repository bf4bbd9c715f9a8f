/*
 * Packages one effect with a position and length so that Run later prepares that effect for
 * exactly that span.
 */
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Effects.Engine.Sequencer
{
  internal class PrepareTask: ITask
  {
    private readonly IEffect _effect;
    private readonly long _length;
    private readonly long _position;

    public PrepareTask(IEffect effect, long position, long length)
    {
      _effect = effect;
      _position = position;
      _length = length;
    }

    public void Run()
    {
      _effect.Prepare(_position, _length);
    }
  }
}
