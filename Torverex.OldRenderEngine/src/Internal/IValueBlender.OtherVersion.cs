/*
 * Blends the values of a source buffer into a destination buffer of the same value type.
 */
using Torverex.Content.Model;
using Torverex.Base.Utils;

namespace Torverex.OldRenderEngine.Internal
{
  internal interface IValueBlender<TValue> : IRuntimeContentObject
  {
    void Blend(ValueBuffer<TValue> src, ValueBuffer<TValue> dst);
  }
}
