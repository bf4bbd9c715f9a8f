/*
 * Replaces each destination intensity, in place, with its absolute difference from the source,
 * mixed in by source alpha. The factory and constructor bind the runtime object to the model Type.
 * Blend checks both buffers, then steps through them pairwise.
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
	internal sealed class DifferenceIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal DifferenceIntensityBlendMethodImplFactory()
			: base(DifferenceIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new DifferenceIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class DifferenceIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public DifferenceIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, DifferenceIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new DifferenceIntensityBlendMethodImplFactory();

		public void Blend(IValueBuffer<HdrIntensity> srcBuffer, IValueBuffer<HdrIntensity> dstBuffer)
		{
			if (srcBuffer == null) throw new ArgumentNullException("srcBuffer");
			if (dstBuffer == null) throw new ArgumentNullException("dstBuffer");
			// Lengths must match because the loop uses one count for both pointers, so a shorter
			// source would be read past its end.
			if (srcBuffer.Length != dstBuffer.Length) throw new ArgumentException("Length of source buffer is not equal to the length of destination buffer.");

			unsafe
			{
				fixed (HdrIntensity* src = srcBuffer.Data, dst = dstBuffer.Data)
				{
					HdrIntensity* s = src;
					HdrIntensity* d = dst;

					for (Int32 i = 0, count = dstBuffer.Length; i < count; ++i)
					{
						Single a = s->A;
						Single ra = 1.0f - a;
						// Math.Abs keeps the result non-negative whichever side is larger: s=0.2,
						// d=0.7 gives 0.5, and with a=1 that 0.5 is written as is.
						Single diff = Math.Abs(d->I - s->I);
						d->I = diff * a + d->I * ra;
						// Source-over alpha: a=0.5 on a destination alpha of 0.5 gives
						// 0.5*0.5+0.5=0.75, and a=1 gives 1.
						d->A = ra * d->A + a;

						++s;
						++d;
					}
				}
			}
		}
	}
}
