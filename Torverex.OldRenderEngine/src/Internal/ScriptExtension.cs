/*
 * Declares a slot that pairs an enabled flag with a task host. It also declares a buffered
 * render-effect contract whose render call takes a caller-supplied target buffer and returns a
 * value buffer.
 */
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Effects.Engine;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Internal
{
    internal struct TaskHostSlot
    {
        public bool Enabled;
        public TaskHost Host;
    }

    internal interface IBufferedRenderEffect<in TPositiontype, TValuetype> : IPositionDependentEffect<TPositiontype>
    {
        IValueBuffer<TValuetype> RenderInto(long position, long length, int startIndex, IValueBuffer<TValuetype> target);
    }
}
