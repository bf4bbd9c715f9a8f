/*
 * Integer key frame animation whose linear blend uses whole-number arithmetic.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class LinearIntegerAnimationDescImpl : AbstractKeyFrameAnimationDescImpl<int>
  {
    public LinearIntegerAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, AnimationType, id, designTimeObjectIdentificator)
    {
    }

    protected override object Interpolate(object previousValue, int from, int to, long elapsed, long duration)
    {
      // Weights each end by its share in long arithmetic, then divides, truncating toward zero.
      // Example: from 0 to 10 at elapsed 1 of 3 gives 10 / 3, that is 3, before the cast to int.
      return (int)((from * (duration - elapsed) + to * elapsed) / duration);
    }

    public static readonly ContentObjectType AnimationType = Torverex.Content.Model.Animation.KeyFrameAnimationTypes.IntLinearAnimation;
  }
}
