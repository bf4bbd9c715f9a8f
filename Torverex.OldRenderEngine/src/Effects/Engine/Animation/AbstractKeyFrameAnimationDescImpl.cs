/*
 * Holds a sorted snapshot of timed key frames and turns a time into a value. Exact or out-of-range
 * times use one frame, and times between two frames go to the subclass's Interpolate. The snapshot
 * is rebuilt whenever the key frame property changes, and Animate only reads it. Subclasses supply
 * the blend and, optionally, how a single value is merged into the previous one.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal abstract class AbstractKeyFrameAnimationDescImpl<TValue> : Torverex.OldRenderEngine.Effects.Engine.Animation.AnimationDescImpl
  {
    /// <summary>
    /// Descriptor looked up once per type and used to recognise key frame changes in
    /// OnPropertyChanged.
    /// </summary>
    private readonly CollectionPropertyDescriptor<KeyValuePair<long, TValue>> keyFramesProperty;

    protected abstract object Interpolate(object previousValue, TValue from, TValue to, long elapsed, long duration);

    /// <summary>
    /// Parallel arrays: times sorted ascending, and each value at the same index as its time. Stays
    /// empty until the property first changes.
    /// </summary>
    private KeyValuePair<long[], TValue[]> keyFrames = AbstractKeyFrameAnimationDescImpl<TValue>.EmptyKeyFrames;

    protected AbstractKeyFrameAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Torverex.Content.Model.ContentObjectType type, Guid id, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
    {
      this.keyFramesProperty = (type.ContentClass.GetPropertyDescriptionByIdentifier(Torverex.Content.Model.Animation.KeyFrameAnimationDescription.PropertyNameKeyFrames) as Torverex.Content.Model.CollectionPropertyDescriptor<KeyValuePair<long, TValue>>);
    }

    private static readonly KeyValuePair<long[], TValue[]> EmptyKeyFrames = new KeyValuePair<long[], TValue[]>(new long[0], new TValue[0]);

    public override object Animate(long time, object previousValue)
    {
      // Reads the field once, so the times and values used below belong to the same snapshot.
      KeyValuePair<long[], TValue[]> frames = this.keyFrames;
      if (frames.Key.Length == 0)
      {
        return default(TValue);
      }
      int index = Array.BinarySearch<long>(frames.Key, time);
      if (index >= 0)
      {
        return this.ApplyValue(previousValue, frames.Value[index]);
      }
      // Example: with times {0, 100} and time 25, the search result's complement is 1, so frames 0
      // and 1 are blended with elapsed 25 and duration 100.
      index = ~index;
      if (index == 0)
      {
        return this.ApplyValue(previousValue, frames.Value[0]);
      }
      if (index >= frames.Key.Length)
      {
        return this.ApplyValue(previousValue, frames.Value[frames.Value.Length - 1]);
      }
      TValue from = frames.Value[index - 1];
      TValue to = frames.Value[index];
      long fromTime = frames.Key[index - 1];
      long toTime = frames.Key[index];
      long elapsed = time - fromTime;
      // Duration is above zero here. Keys are distinct because SortedList.Add throws on a
      // duplicate time, and exact hits were handled above.
      long duration = toTime - fromTime;
      return this.Interpolate(previousValue, from, to, elapsed, duration);
    }

    protected virtual object ApplyValue(object previousValue, TValue value)
    {
      return value;
    }

    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);
      if (property.Description == this.keyFramesProperty)
      {
        KeyValuePair<long[], TValue[]> frames = AbstractKeyFrameAnimationDescImpl<TValue>.EmptyKeyFrames;
        CollectionPropertyValue<KeyValuePair<long, TValue>> value = ((RuntimeProperty<CollectionPropertyValue<KeyValuePair<long, TValue>>>)property).Value;
        if (value != null)
        {
          IList<KeyValuePair<long, TValue>> elements = value.Elements;
          int count = elements.Count;
          if (count > 0)
          {
            SortedList<long, TValue> sortedList = new SortedList<long, TValue>(count);
            for (int i = 0; i < count; i++)
            {
              KeyValuePair<long, TValue> element = elements[i];
              // A repeated time throws ArgumentException before the field is assigned, so the
              // previous snapshot stays in place.
              sortedList.Add(element.Key, element.Value);
            }
            long[] times = new long[count];
            TValue[] values = new TValue[count];
            sortedList.Keys.CopyTo(times, 0);
            sortedList.Values.CopyTo(values, 0);
            frames = new KeyValuePair<long[], TValue[]>(times, values);
          }
        }
        this.keyFrames = frames;
      }
    }
  }
}
