/*
 * Animates a double by straight-line interpolation between the two key frames bracketing the time,
 * under KeyFrameAnimationTypes.AngleLinearAnimation; the base class holds the end values outside
 * the frames.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    internal sealed class LinearAngleAnimationImpl : GenericLinearAnimationImpl<double>
    {
        public static readonly ContentObjectType AnimationType = KeyFrameAnimationTypes.AngleLinearAnimation;

        public LinearAngleAnimationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, AnimationType, id, designTimeObjectIdentificator)
        {
        }

        protected override object Interpolate(object previousValue, double low, double high, long position, long range)
        {
            // Example: low 0, high 90, position 25, range 100 gives fraction 0.25 and result 22.5;
            // no wrap-around is applied.
            double fraction = position / (double)range;
            return low * (1 - fraction) + high * fraction;
        }
    }
}
