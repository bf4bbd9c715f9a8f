/*
 * Blends a source intensity buffer into a destination in place, keeping the lighter value of each
 * element and compositing alpha source-over. It mirrors the darken method with the comparison
 * branches swapped. Blend reads no state from the object, so one instance works with any pair of
 * equal-length buffers.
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
	internal sealed class LightenIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal LightenIntensityBlendMethodImplFactory()
			: base(LightenIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new LightenIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class LightenIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public LightenIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, LightenIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new LightenIntensityBlendMethodImplFactory();

		public void Blend(IValueBuffer<HdrIntensity> srcBuffer, IValueBuffer<HdrIntensity> dstBuffer)
		{
			if (srcBuffer == null) throw new ArgumentNullException("srcBuffer");
			if (dstBuffer == null) throw new ArgumentNullException("dstBuffer");
			if (srcBuffer.Length != dstBuffer.Length) throw new ArgumentException("Length of source buffer is not equal to the length of destination buffer.");

			unsafe
			{
				// Pinning keeps both buffers' data fixed in memory while the pointers s and d step
				// through it together.
				fixed (HdrIntensity* src = srcBuffer.Data, dst = dstBuffer.Data)
				{
					HdrIntensity* s = src;
					HdrIntensity* d = dst;

					for (Int32 i = 0, count = dstBuffer.Length; i < count; ++i)
					{
						Single a = s->A;
						Single ra = 1.0f - a;
						// If the destination is lighter, both terms use d->I, so it stays the
						// same. Otherwise the source is mixed in: s=0.8, d=0.4, a=0.5 gives
						// 0.4+0.2=0.6.
						d->I = s->I < d->I ? d->I * a + d->I * ra : s->I * a + d->I * ra;
						d->A = ra * d->A + a;

						++s;
						++d;
					}
				}
			}
		}
	}
}
