/*
 * Animates a double angle between key frames by plain linear blending, weighting by elapsed time
 * over the span between the two frames.
 */
using Torverex.Content.Model;
using Torverex.Content.Model.Animation;

namespace Torverex.OldRenderEngine.Content.Runtime.Imaging.Effects.Engine.Animation
{
	internal sealed class LinearAngleAnimation : KeyFrameAnimationDescImpl<double>
	{
		public static readonly ContentObjectType ObjectType = KeyFrameAnimationTypes.AngleLinearAnimation;

		public LinearAngleAnimation(RuntimeContent owner, System.Guid id, object designTimeObjectIdentificator)
			: base(owner, ObjectType, id, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// time1 is the elapsed time and time2 the span: 25 of 100 between values 10 and 30 gives
		/// 15.
		/// </summary>
		protected override object Interpolate(object previousValue, double value1, double value2, long time1, long time2)
		{
			double fraction = (double)time1 / (double)time2;
			return value1 * (1.0 - fraction) + value2 * fraction;
		}
	}
}
