/*
 * Position-dependent effect that fills a ValueBuffer with count values across the start-to-end
 * range and returns a buffer holding them.
 */
using Torverex.Base.Utils;
using Torverex.OldRenderEngine.Effects.Engine;

namespace Torverex.OldRenderEngine.Internal
{
  internal interface IPositionValueEffect<in TPosition, TValue> : IPositionDependentEffect<TPosition>, IEffect, Torverex.Content.Model.IRuntimeContentObject
  {
    ValueBuffer<TValue> ComputeValues(
      long start,
      long end,
      int count,
      ValueBuffer<TValue> buffer);
  }
}
