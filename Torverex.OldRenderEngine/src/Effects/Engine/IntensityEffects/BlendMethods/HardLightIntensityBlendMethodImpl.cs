/*
 * Applies a hard-light blend in place, choosing for each element between a multiply form and a
 * screen form by the source intensity, then mixing by source alpha. The factory builds the runtime
 * object from the owner, id and design-time identifier it is given. Blend checks both buffers and
 * loops over them.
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
	internal sealed class HardLightIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal HardLightIntensityBlendMethodImplFactory()
			: base(HardLightIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new HardLightIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class HardLightIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public HardLightIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, HardLightIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new HardLightIntensityBlendMethodImplFactory();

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

					// count comes from the destination, which equals the source length after the
					// check above.
					for (Int32 i = 0, count = dstBuffer.Length; i < count; ++i)
					{
						Single a = s->A;
						Single ra = 1.0f - a;
						// Sources at or below 0.5 use 2*s*d (s=0.25, d=0.4 gives 0.2). Sources
						// above it use 1-(2-2s)(1-d) (s=0.75, d=0.4 gives 1-0.5*0.6=0.7). In the
						// first branch the alpha factor is folded into the product.
						d->I = s->I <= 0.5f ? s->I * d->I * a * 2.0f + d->I * ra : (1.0f - (2.0f - s->I * 2.0f) * (1.0f - d->I)) * a + d->I * ra;
						d->A = ra * d->A + a;

						++s;
						++d;
					}
				}
			}
		}
	}
}
