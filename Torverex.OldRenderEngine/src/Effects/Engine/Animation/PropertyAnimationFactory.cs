/*
 * Factory for the property keyframing type that creates a PropertyKeyFramingDescImpl per object.
 * Unlike the animation factories here, it has a public constructor and no shared Instance.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  public sealed class PropertyAnimationFactory : ContentObjectFactory
  {
    public PropertyAnimationFactory() : base(PropertyKeyframing.Type)
    {
    }

    public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
    {
      return new PropertyKeyFramingDescImpl(owner, id, designTimeObjectIdentificator);
    }
  }
}
