/*
 * Animates an int value between key frames by integer linear blending of the two frame values.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.Engine.Animation
{
	internal sealed class LinearIntAnimation : KeyFrameAnimationDescImpl<int>
	{
		public static readonly ContentObjectType ObjectType = KeyFrameAnimationTypes.IntLinearAnimation;

		public LinearIntAnimation(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
			: base(owner, ObjectType, id, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// The arithmetic runs in long because the times are long. For 10 to 20 at 25 of 100, (750
		/// + 500) / 100 gives 12, since 12.5 is truncated.
		/// </summary>
		protected override object Interpolate(object previousValue, int value1, int value2, long time1, long time2)
		{
			return (int)((value1 * (time2 - time1) + value2 * time1) / time2);
		}
	}
}
