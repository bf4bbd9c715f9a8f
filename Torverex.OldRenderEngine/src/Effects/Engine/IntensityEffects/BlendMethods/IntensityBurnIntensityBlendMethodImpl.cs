/*
 * Applies a burn blend that darkens the destination by the inverse of the source, writing in place
 * and mixing by source alpha. Results clamp to zero rather than going negative. The factory and
 * the static Factory field bind the runtime object to the model Type.
 */
#region Using Directives
using System;

using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

#endregion

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
	internal sealed class IntensityBurnIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal IntensityBurnIntensityBlendMethodImplFactory()
			: base(IntensityBurnIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new IntensityBurnIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class IntensityBurnIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public IntensityBurnIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, IntensityBurnIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new IntensityBurnIntensityBlendMethodImplFactory();

		public void Blend(IValueBuffer<HdrIntensity> srcBuffer, IValueBuffer<HdrIntensity> dstBuffer)
		{
			if (srcBuffer == null) throw new ArgumentNullException("srcBuffer");
			if (dstBuffer == null) throw new ArgumentNullException("dstBuffer");
			if (srcBuffer.Length != dstBuffer.Length) throw new ArgumentException("Length of source buffer is not equal to the length of destination buffer.");

			unsafe
			{
				fixed (HdrIntensity* src = srcBuffer.Data, dst = dstBuffer.Data)
				{
					HdrIntensity* s = src;
					HdrIntensity* d = dst;

					// check if src is greater than 0
					// dst = 1 - (1 - dst) / src, if result > 0
					// dst = 0, if result <= 0

					for (Int32 i = 0, count = dstBuffer.Length; i < count; ++i)
					{
						Single a = s->A;
						Single ra = 1.0f - a;
						// Zero is the result in two cases: a source of zero or below, which skips
						// the division, and a quotient of 1 or more.
						Single resColor = 0.0f;
						if (s->I > 0.0f)
						{
							Single tmp = (1.0f - d->I) / s->I;
							// s=0.5, d=0.8 gives tmp 0.4 and a result of 0.6. s=0.5, d=0.2 gives
							// tmp 1.6, so the result stays 0.
							if (tmp < 1.0f)
								resColor = 1.0f - tmp;
						}
						d->I = resColor * a + d->I * ra;
						// Alpha uses the same source-over rule as the other blend methods.
						d->A = a + d->A * ra;

						++s;
						++d;
					}
				}
			}
		}
	}
}
