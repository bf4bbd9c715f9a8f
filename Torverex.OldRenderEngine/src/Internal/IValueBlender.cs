/*
 * Contract for blending a source value buffer with a destination value buffer.
 */
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Utils;

namespace Torverex.OldRenderEngine.Internal
{
    internal interface IValueBlender<TValue> : IRuntimeContentObject
    {
        void Blend(IValueBuffer<TValue> src, IValueBuffer<TValue> dst);
    }
}
