/*
 * Singleton factory, reached through Instance since its constructor is private. It registers for
 * the linear angle animation type and creates a LinearAngleAnimationDescImpl per requested object.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public sealed class LinearAngleAnimationFactory : ContentObjectFactory
  {
    private LinearAngleAnimationFactory() : base(LinearAngleAnimationDescImpl.AnimationType)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new LinearAngleAnimationDescImpl(owner, id, designTimeObjectIdentificator);
    }

    public static readonly ContentObjectFactory Instance = new LinearAngleAnimationFactory();
  }
}
