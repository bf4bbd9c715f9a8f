/*
 * Divides each destination intensity by the source intensity and mixes the quotient in by source
 * alpha, writing in place. A source of zero falls back to a fixed quotient instead of dividing.
 * The runtime class is created through the factory held in its static Factory field.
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
	internal sealed class DivideIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal DivideIntensityBlendMethodImplFactory()
			: base(DivideIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new DivideIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public class DivideIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public DivideIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, DivideIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new DivideIntensityBlendMethodImplFactory();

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

					for (Int32 i = 0, count = dstBuffer.Length; i < count; ++i)
					{
						Single a = s->A;
						Single ra = 1.0f - a;
						// Default for a zero source: the quotient is taken as 1.0.
						Single resColor = 1.0f;
						// Single.Epsilon is the smallest positive float, so only zero or subnormal
						// sources skip the division. d=0.3, s=0.6 gives 0.5, and d=0.9, s=0.3
						// gives 3.0, since nothing clamps the HDR result.
						if (Math.Abs(s->I) > Single.Epsilon)
							resColor = d->I / s->I;

						// With a=0 the destination is left as it was; with a=1 it becomes the
						// quotient outright.
						d->I = resColor * a + d->I * ra;
						d->A = ra * d->A + a;

						++s;
						++d;
					}
				}
			}
		}
	}
}
