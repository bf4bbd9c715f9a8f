/*
 * Contract for runtime content objects that blend a source value buffer with a destination buffer
 * of the same type.
 */
using Torverex.Contracts.Internal.Utils ;
using Torverex.Content.Model ;

namespace Torverex.OldRenderEngine.Effects.Engine
{
  internal interface IBlendMethod<TValueType> : IRuntimeContentObject 
  {
    void Blend(IValueBuffer<TValueType> src, IValueBuffer<TValueType> dst) ;
  }
}
