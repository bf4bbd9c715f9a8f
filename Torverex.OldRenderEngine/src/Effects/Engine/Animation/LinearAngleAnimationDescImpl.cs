/*
 * Angle key frame animation that blends the two surrounding double values linearly.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class LinearAngleAnimationDescImpl : AbstractKeyFrameAnimationDescImpl<double>
  {
    public LinearAngleAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, AnimationType, id, designTimeObjectIdentificator)
    {
    }

    protected override object Interpolate(object previousValue, double from, double to, long elapsed, long duration)
    {
      // Fraction of the span passed. Example: frames 10 and 30 at elapsed 25 of 100 give 0.25 and
      // the result 15.
      double progress = elapsed / (double)duration;
      return from * (1.0 - progress) + to * progress;
    }

    public static readonly ContentObjectType AnimationType = Torverex.Content.Model.Animation.KeyFrameAnimationTypes.AngleLinearAnimation;
  }
}
