/*
 * Long key frame animation with a whole-number linear blend.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class LinearLongAnimationDescImpl : AbstractKeyFrameAnimationDescImpl<long>
  {
    public LinearLongAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, AnimationType, id, designTimeObjectIdentificator)
    {
    }

    protected override object Interpolate(object previousValue, long from, long to, long elapsed, long duration)
    {
      // Same weighting as the integer variant, without a narrowing cast. Example: from 100 to 200
      // at elapsed 1 of 4 gives (300 + 200) / 4 = 125.
      return (from * (duration - elapsed) + to * elapsed) / duration;
    }

    public static readonly ContentObjectType AnimationType = Torverex.Content.Model.Animation.KeyFrameAnimationTypes.LongLinearAnimation;
  }
}
