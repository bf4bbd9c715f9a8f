/*
 * Singleton factory, reached through Instance since its constructor is private. It registers for
 * the linear long animation type and creates a LinearLongAnimationDescImpl per requested object.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public sealed class LinearLongAnimationFactory : ContentObjectFactory
  {
    private LinearLongAnimationFactory() : base(LinearLongAnimationDescImpl.AnimationType)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new LinearLongAnimationDescImpl(owner, id, designTimeObjectIdentificator);
    }

    public static readonly ContentObjectFactory Instance = new LinearLongAnimationFactory();
  }
}
