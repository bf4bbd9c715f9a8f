/*
 * Animates an int by linear interpolation between bracketing key frames, under
 * KeyFrameAnimationTypes.IntLinearAnimation, using integer arithmetic only.
 */
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Effects.Engine.Animation
{
    internal sealed class LinearIntegerAnimationImpl : GenericLinearAnimationImpl<int>
    {
        public static readonly ContentObjectType AnimationType = KeyFrameAnimationTypes.IntLinearAnimation;

        public LinearIntegerAnimationImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
            : base(owner, AnimationType, id, designTimeObjectIdentificator)
        {
        }

        protected override object Interpolate(object previousValue, int low, int high, long position, long range)
        {
            // Products are computed as long because range is long; division truncates toward zero,
            // e.g. low 0, high 10, position 1, range 3 gives 10 / 3 = 3.
            return (int)((low * (range - position) + high * position) / range);
        }
    }
}
