/*
 * Contract for position-dependent effects that take a value buffer, a position, a length and a
 * start index, and return a result buffer.
 */
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
  internal interface ITransformEffect<in TPositionType, TValueType> 
    : IPositionDependentEffect<TPositionType>, IEffect, IRuntimeContentObject
  {
    IValueBuffer<TValueType> Transform(
      long position,
      long length,
      int startIndex,
      IValueBuffer<TValueType> values) ;
  }
}
