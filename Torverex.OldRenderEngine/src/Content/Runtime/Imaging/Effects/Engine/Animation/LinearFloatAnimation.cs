/*
 * Animates a float value between key frames by linear blending, with the fraction worked out in
 * float precision.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.Engine.Animation
{
	internal sealed class LinearFloatAnimation : KeyFrameAnimationDescImpl<float>
	{
		public static readonly ContentObjectType ObjectType = KeyFrameAnimationTypes.FloatLinearAnimation;

		public LinearFloatAnimation(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
			: base(owner, ObjectType, id, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// time1 is the elapsed time and time2 the span: 50 of 200 between values 0 and 8 gives 2.
		/// </summary>
		protected override object Interpolate(object previousValue, float value1, float value2, long time1, long time2)
		{
			float fraction = (float)time1 / (float)time2;
			return value1 * (1f - fraction) + value2 * fraction;
		}
	}
}
