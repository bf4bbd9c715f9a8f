/*
 * Adds rendering to position-dependent effects, returning a value buffer for a position, length
 * and index range.
 */
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Effects.Engine
{
    public interface IRenderEffect<in TPositiontype, TValuetype> : IPositionDependentEffect<TPositiontype> 
    {
        IValueBuffer<TValuetype> Render(long position, long length, int startIndex, int count);
    }
}
