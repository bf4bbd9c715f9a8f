/*
 * Base for animation descriptions: Animate maps a time and the target's previous value to the new
 * value to set.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public abstract class AnimationDescImpl : RuntimeContentObject
  {
    public abstract object Animate(long time, object previousValue);

    protected AnimationDescImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
    {
    }
  }
}
