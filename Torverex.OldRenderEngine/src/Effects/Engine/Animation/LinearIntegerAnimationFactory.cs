/*
 * Singleton factory, reached through Instance since its constructor is private. It registers for
 * the linear integer animation type and creates a LinearIntegerAnimationDescImpl per requested
 * object.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public sealed class LinearIntegerAnimationFactory : ContentObjectFactory
  {
    private LinearIntegerAnimationFactory() : base(LinearIntegerAnimationDescImpl.AnimationType)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new LinearIntegerAnimationDescImpl(owner, id, designTimeObjectIdentificator);
    }

    public static readonly ContentObjectFactory Instance = new LinearIntegerAnimationFactory();
  }
}
