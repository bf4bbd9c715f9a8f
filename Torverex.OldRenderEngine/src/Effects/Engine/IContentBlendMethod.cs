using Torverex.Contracts.Internal.Utils ;
using Torverex.Content.Model ;

namespace Torverex.OldRenderEngine.Effects.Engine
{
  /// <summary>
  /// A blend method content object of the colour effects; blends a source layer onto a destination.
  /// </summary>
  internal interface IContentBlendMethod<TValueType> : IBlendMethod<TValueType>
  {
  }
}
