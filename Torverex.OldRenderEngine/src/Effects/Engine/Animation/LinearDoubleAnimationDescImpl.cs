/*
 * Computes the value between two double key frames by linear blending. The current value passed in
 * as previousValue is ignored, so the result depends only on the two frame values and the elapsed
 * share of the duration.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class LinearDoubleAnimationDescImpl : AbstractKeyFrameAnimationDescImpl<double>
  {
    public LinearDoubleAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, AnimationType, id, designTimeObjectIdentificator)
    {
    }

    protected override object Interpolate(object previousValue, double from, double to, long elapsed, long duration)
    {
      // Linear blend. Example: 0 to 10 with elapsed 3 of 4 gives 7.5.
      double progress = elapsed / (double)duration;
      // Writing the blend as from times (1 - p) plus to times p returns exactly to when p is 1, so
      // the last frame value is hit without rounding drift.
      return from * (1.0 - progress) + to * progress;
    }

    public static readonly ContentObjectType AnimationType = Torverex.Content.Model.Animation.KeyFrameAnimationTypes.DoubleLinearAnimation;
  }
}
