/*
 * Supplies the float key-frame type to the generic linear animation base class, and blends two key
 * values in single precision by the share of the range covered.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    internal sealed class LinearFloatAnimationImpl : GenericLinearAnimationImpl<float>
    {
        public static readonly ContentObjectType AnimationType = KeyFrameAnimationTypes.FloatLinearAnimation;

        public LinearFloatAnimationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, AnimationType, id, designTimeObjectIdentificator)
        {
        }

        protected override object Interpolate(object previousValue, float low, float high, long position, long range)
        {
            // Single-precision division; very large tick values lose precision in the fraction.
            float fraction = position / (float)range;
            // The two weights sum to one, so fraction 0 returns low and fraction 1 returns high,
            // with values between them in proportion.
            return low * (1 - fraction) + high * fraction;
        }
    }
}
