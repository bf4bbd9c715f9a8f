/*
 * Computes the value between two float key frames by linear blending in single precision. The
 * current value passed in as previousValue is ignored.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
  internal sealed class LinearFloatAnimationDescImpl : AbstractKeyFrameAnimationDescImpl<float>
  {
    public LinearFloatAnimationDescImpl(Torverex.Content.Model.RuntimeContent owner, Guid id, object designTimeObjectIdentificator) : base(owner, AnimationType, id, designTimeObjectIdentificator)
    {
    }

    /// <summary>
    /// The long elapsed and duration become float, which holds integers exactly only up to 2^24.
    /// Longer times lose precision sooner than in the double version.
    /// </summary>
    protected override object Interpolate(object previousValue, float from, float to, long elapsed, long duration)
    {
      // Linear blend in single precision. Example: 2 to 4 with elapsed 1 of 4 gives 2.5.
      float progress = elapsed / (float)duration;
      return from * (1f - progress) + to * progress;
    }

    public static readonly ContentObjectType AnimationType = Torverex.Content.Model.Animation.KeyFrameAnimationTypes.FloatLinearAnimation;
  }
}
