/*
 * Step animation: holds the value of the latest key frame at or before the time, with no blending
 * between frames. The key frames are copied and sorted by time when the object is initialised from
 * its specification. They are copied and sorted again on each change of the key frame property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class StepAnimationDescImpl<TValue> : Torverex.OldRenderEngine.Effects.Engine.Animation.AnimationDescImpl
  {
    private readonly CollectionPropertyDescriptor<KeyValuePair<long, TValue>> keyFramesProperty;

    /// <summary>
    /// Null when the specification has no key frame value; otherwise a list sorted by time.
    /// </summary>
    private IList<KeyValuePair<long, TValue>> keyFrames;

    public StepAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
    {
      this.keyFramesProperty = (type.ContentClass.GetPropertyDescriptionByIdentifier(Torverex.Content.Model.Animation.KeyFrameAnimationDescription.PropertyNameKeyFrames) as Torverex.Content.Model.CollectionPropertyDescriptor<KeyValuePair<long, TValue>>);
    }

    public override object Animate(long time, object previousValue)
    {
      if (this.keyFrames == null || this.keyFrames.Count == 0)
      {
        // Without frames, the animated property keeps its value.
        return previousValue;
      }
      // Times before the first frame use its value. Example: with frames A at 0, B at 10 and C at
      // 20, time 15 gives B and time -5 gives A.
      TValue value = this.keyFrames[0].Value;
      // The frames are sorted by time when they are read, so the scan stops at the first later
      // frame.
      for (int i = 0; i < this.keyFrames.Count; i++)
      {
        KeyValuePair<long, TValue> keyFrame = this.keyFrames[i];
        // Uses greater-than, so among frames sharing one time, the later one in the stable OrderBy
        // result wins.
        if (keyFrame.Key > time)
        {
          break;
        }
        value = keyFrame.Value;
      }
      return value;
    }

    protected override void OnInitialized(DesignTimeContentObject specification)
    {
      base.OnInitialized(specification);
      CollectionPropertyValue<KeyValuePair<long, TValue>> propertyValue = specification.GetPropertyValue<CollectionPropertyValue<KeyValuePair<long, TValue>>, CollectionPropertyValue<KeyValuePair<long, TValue>>>(this.keyFramesProperty);
      this.keyFrames = ((propertyValue != null) ? propertyValue.Elements.OrderBy(keyFrame => keyFrame.Key).ToList() : null);
    }

    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);
      if (property.Description == this.keyFramesProperty)
      {
        CollectionPropertyValue<KeyValuePair<long, TValue>> value = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, TValue>>>)property).Value;
        this.keyFrames = (value != null) ? value.Elements.OrderBy(keyFrame => keyFrame.Key).ToList() : null;
      }
    }
  }
}
