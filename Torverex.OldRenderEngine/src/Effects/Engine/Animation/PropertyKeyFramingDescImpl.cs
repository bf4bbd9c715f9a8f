/*
 * Drives one property of a target object from an animation. Each Apply call reads the current
 * target, property id and animation. It then writes the animation's value for the given time,
 * starting from the property's present value.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.OldRenderEngine.Effects.Engine.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class PropertyKeyFramingDescImpl : RuntimeContentObject
  {
    private AnimationDescImpl animation;

    private RuntimeContentObject target;

    private string targetPropertyId;

    public PropertyKeyFramingDescImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, PropertyKeyframing.Type, id, designTimeObjectIdentificator)
    {
      this.target = base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyTarget);
      this.targetPropertyId = base.GetPropertyValue<string, string>(PropertyKeyframing.PropertyTargetPropertyId);
      this.animation = (AnimationDescImpl)base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyAnimationSpec);
    }

    public void Apply(long time)
    {
      // A disabled keyframing leaves the target untouched.
      if (base.GetPropertyValue<bool, bool>(PropertyKeyframing.PropertyIsEnabled))
      {
        // Re-read on every call, so changes made since construction take effect without an event
        // handler.
        this.target = base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyTarget);
        this.targetPropertyId = base.GetPropertyValue<string, string>(PropertyKeyframing.PropertyTargetPropertyId);
        this.animation = (AnimationDescImpl)base.GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(PropertyKeyframing.PropertyAnimationSpec);
        // Nothing is written when there is no target, or when the target has no property with that
        // id.
        RuntimeProperty runtimeProperty = this.target?.FindPropertyByIdentifier(this.targetPropertyId);
        if (runtimeProperty != null)
        {
          // Passing the current value lets animations such as the vector one keep the components
          // they do not animate.
          runtimeProperty.SetValue(this.animation.Animate(time, runtimeProperty.Value));
        }
      }
    }

    /// <summary>
    /// Shared zero-length array for places that need an empty set of keyframings.
    /// </summary>
    public static readonly PropertyKeyFramingDescImpl[] Empty = new PropertyKeyFramingDescImpl[0];
  }
}
