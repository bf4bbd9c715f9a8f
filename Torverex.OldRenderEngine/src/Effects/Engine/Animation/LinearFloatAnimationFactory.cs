/*
 * Singleton factory, reached through Instance since its constructor is private. It registers for
 * the linear float animation type and creates a LinearFloatAnimationDescImpl per requested object.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public sealed class LinearFloatAnimationFactory : ContentObjectFactory
  {
    private LinearFloatAnimationFactory() : base(LinearFloatAnimationDescImpl.AnimationType)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new LinearFloatAnimationDescImpl(owner, id, designTimeObjectIdentificator);
    }

    public static readonly ContentObjectFactory Instance = new LinearFloatAnimationFactory();
  }
}
