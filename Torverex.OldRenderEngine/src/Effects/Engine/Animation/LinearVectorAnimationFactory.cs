/*
 * Singleton factory, reached through Instance since its constructor is private. It registers for
 * the linear vector animation type and creates a LinearVectorAnimationDescImpl per requested
 * object.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public sealed class LinearVectorAnimationFactory : ContentObjectFactory
  {
    private LinearVectorAnimationFactory() : base(LinearVectorAnimationDescImpl.AnimationType)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new LinearVectorAnimationDescImpl(owner, id, designTimeObjectIdentificator);
    }

    public static readonly ContentObjectFactory Instance = new LinearVectorAnimationFactory();
  }
}
