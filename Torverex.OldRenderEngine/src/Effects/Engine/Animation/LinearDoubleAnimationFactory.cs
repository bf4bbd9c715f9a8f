/*
 * Singleton factory, reached through Instance since its constructor is private. It registers for
 * the linear double animation type and creates a LinearDoubleAnimationDescImpl per requested
 * object.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public sealed class LinearDoubleAnimationFactory : ContentObjectFactory
  {
    private LinearDoubleAnimationFactory() : base(LinearDoubleAnimationDescImpl.AnimationType)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new LinearDoubleAnimationDescImpl(owner, id, designTimeObjectIdentificator);
    }

    public static readonly ContentObjectFactory Instance = new LinearDoubleAnimationFactory();
  }
}
