/*
 * Holds the timing, enabled flag and animator list of a sequence item, reading them from the
 * design-time spec at initialization and updating them as runtime properties change. Process is
 * the per-frame entry: a disabled item does nothing, while an enabled one advances its animators
 * to the local time, adjusts the opacity for fade-in or fade-out, and hands the result to the
 * subclass Render.
 */
using System;
using System.Collections.Generic;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Sequencer.Engine;

namespace A
{
  internal abstract class RuntimeSequenceItem : RuntimeContentObject
  {
    private bool isEnabled;
    private long start;
    /// <summary>
    /// Starts as PAD.K, which GetAnimators also returns for a null or empty list.
    /// </summary>
    private PAD[] animators = PAD.K;
    private long length;
    private long offset;
    protected static readonly int ProcessorCount = Environment.ProcessorCount;

    public long Start
    {
      get
      {
        return start;
      }
      private set
      {
        start = value;
      }
    }

    public long Length
    {
      get
      {
        return length;
      }
      private set
      {
        length = value;
      }
    }

    public long Offset
    {
      get
      {
        return offset;
      }
      private set
      {
        offset = value;
      }
    }

    protected RuntimeSequenceItem(RuntimeContent content, ContentObjectType type, Guid id, object tag)
      : base(content, type, id, tag)
    {
    }

    protected override void OnInitializing(DesignTimeContentObject spec)
    {
      base.OnInitializing(spec);
      Start = spec.GetPropertyValue<long, long>(SequenceItem.PropertyStart);
      Length = spec.GetPropertyValue<long, long>(SequenceItem.PropertyLength);
      Offset = spec.GetPropertyValue<long, long>(SequenceItem.PropertyOffset);
      isEnabled = spec.GetPropertyValue<bool, bool>(SequenceItem.PropertyIsEnabled);
    }

    protected override void OnPropertyChanged(RuntimeProperty property)
    {
      base.OnPropertyChanged(property);
      // Only the property that changed is re-read, and a description matching none of these is
      // ignored.
      if (property.Description == SequenceItem.PropertyStart)
        Start = ((RuntimeProperty<long>) property).Value;
      else if (property.Description == SequenceItem.PropertyLength)
        Length = ((RuntimeProperty<long>) property).Value;
      else if (property.Description == SequenceItem.PropertyOffset)
        Offset = ((RuntimeProperty<long>) property).Value;
      else if (property.Description == SequenceItem.PropertyIsEnabled)
      {
        isEnabled = ((RuntimeProperty<bool>) property).Value;
      }
      else
      {
        if (!(property.Description == PropertyAnimator.PropertyAnimations))
          return;
        // The whole animator array is replaced rather than edited in place.
        animators = GetAnimators(((RuntimeProperty<IList<RuntimeContentObject>>) property).Value);
      }
    }

    internal void Process(Sequencer sequencer, IStageState state, long localTime, float opacity)
    {
      // A disabled item neither advances its animators nor renders.
      if (!isEnabled)
        return;
      UpdateAnimators(localTime);
      float fadedOpacity = ApplyFade(localTime, opacity);
      Render(sequencer, state, localTime, fadedOpacity);
    }

    protected abstract void Render(Sequencer sequencer, IStageState state, long localTime, float opacity);

    private float ApplyFade(long localTime, float opacity)
    {
      ZTD fadeIn = (ZTD) GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SequenceItem.PropertyFadeInConfiguration);
      // Fade-in takes precedence while the local time is below its length, and fade-out is checked
      // only after that.
      if (fadeIn != null && fadeIn.IsEnabled && fadeIn.Length > localTime)
        return fadeIn.NY(localTime, 0.0f, opacity);
      ZTD fadeOut = (ZTD) GetPropertyValue<DesignTimeContentObject, RuntimeContentObject>(SequenceItem.PropertyFadeOutConfiguration);
      if (fadeOut != null && fadeOut.IsEnabled)
      {
        // Fade-out covers the item's final stretch: with Length 1000 and a fade length of 200 it
        // starts at 800, so a local time of 900 passes 100 to NY.
        long fadeOutStart = Length - fadeOut.Length;
        if (fadeOutStart < localTime)
          return fadeOut.NY(localTime - fadeOutStart, opacity, 0.0f);
      }
      // Outside both fades, or with neither fade enabled, the opacity passes through unchanged.
      return opacity;
    }

    private void UpdateAnimators(long localTime)
    {
      foreach (PAD pad in animators)
        pad.BY(localTime);
    }

    private static PAD[] GetAnimators(IList<RuntimeContentObject> objects)
    {
      if (objects != null)
      {
        int count = objects.Count;
        if (count > 0)
        {
          // Entries that are not PAD are skipped, so the result can be shorter than the list, or
          // even empty.
          List<PAD> padList = new List<PAD>(count);
          for (int index = 0; index < count; ++index)
          {
            PAD pad = objects[index] as PAD;
            if (pad != null)
              padList.Add(pad);
          }
          return padList.ToArray();
        }
      }
      return PAD.K;
    }
  }
}
