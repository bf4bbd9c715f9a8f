/*
 * Supplies the double key-frame type to the generic linear animation base class, and blends two
 * key values by the share of the range that position has covered.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    internal sealed class LinearDoubleAnimationImpl : GenericLinearAnimationImpl<double>
    {
        public static readonly ContentObjectType AnimationType = KeyFrameAnimationTypes.DoubleLinearAnimation;

        public LinearDoubleAnimationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, AnimationType, id, designTimeObjectIdentificator)
        {
        }

        protected override object Interpolate(object previousValue, double low, double high, long position, long range)
        {
            // Position 30 of range 120 gives fraction 0.25, so low 4 and high 8 yield 4 * 0.75 + 8
            // * 0.25 = 5.
            double fraction = position / (double)range;
            return low * (1 - fraction) + high * fraction;
        }
    }
}
