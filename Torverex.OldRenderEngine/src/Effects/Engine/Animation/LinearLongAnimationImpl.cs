/*
 * Animates a long by linear interpolation between bracketing key frames, under
 * KeyFrameAnimationTypes.LongLinearAnimation, using integer arithmetic only.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    internal sealed class LinearLongAnimationImpl : GenericLinearAnimationImpl<long>
    {
        public static readonly ContentObjectType AnimationType = KeyFrameAnimationTypes.LongLinearAnimation;

        public LinearLongAnimationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, AnimationType, id, designTimeObjectIdentificator)
        {
        }

        protected override object Interpolate(object previousValue, long low, long high, long position, long range)
        {
            // Weighted sum then division, truncating toward zero: low 10, high 20, position 1,
            // range 4 gives (30 + 20) / 4 = 12.
            return (low * (range - position) + high * position) / range;
        }
    }
}
