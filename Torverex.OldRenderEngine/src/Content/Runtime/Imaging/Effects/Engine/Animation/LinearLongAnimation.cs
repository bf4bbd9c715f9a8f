/*
 * Animates a long value between key frames by integer linear blending of the two frame values.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.Engine.Animation
{
	internal sealed class LinearLongAnimation : KeyFrameAnimationDescImpl<long>
	{
		public static readonly ContentObjectType ObjectType = KeyFrameAnimationTypes.LongLinearAnimation;

		public LinearLongAnimation(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
			: base(owner, ObjectType, id, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// Division truncates toward zero: from 0 to 3 at 1 of 2, the sum (0 + 3) / 2 gives 1.
		/// </summary>
		protected override object Interpolate(object previousValue, long value1, long value2, long time1, long time2)
		{
			return (value1 * (time2 - time1) + value2 * time1) / time2;
		}
	}
}
