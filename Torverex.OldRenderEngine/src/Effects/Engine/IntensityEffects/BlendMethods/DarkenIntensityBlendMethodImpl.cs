/*
 * Blends a source intensity buffer into a destination buffer in place, keeping the darker value of
 * each element and mixing by source alpha. The internal factory carries the model Type and builds
 * the runtime object through its public constructor. Blend then walks both buffers in step with
 * raw pointers.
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
	internal sealed class DarkenIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal DarkenIntensityBlendMethodImplFactory()
			: base(DarkenIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new DarkenIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class DarkenIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public DarkenIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, DarkenIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new DarkenIntensityBlendMethodImplFactory();

		public void Blend(IValueBuffer<HdrIntensity> srcBuffer, IValueBuffer<HdrIntensity> dstBuffer)
		{
			if (srcBuffer == null) throw new ArgumentNullException("srcBuffer");
			if (dstBuffer == null) throw new ArgumentNullException("dstBuffer");
			if (srcBuffer.Length != dstBuffer.Length) throw new ArgumentException("Length of source buffer is not equal to the length of destination buffer.");

			unsafe
			{
				// Both buffers are pinned so the pointers stay valid for the whole loop; s and d
				// advance together, one element each pass.
				fixed (HdrIntensity* src = srcBuffer.Data, dst = dstBuffer.Data)
				{
					HdrIntensity* s = src;
					HdrIntensity* d = dst;

					for (Int32 i = 0, count = dstBuffer.Length; i < count; ++i)
					{
						Single a = s->A;
						Single ra = 1.0f - a;
						d->I = s->I < d->I ? s->I * a + d->I * ra : d->I * a + d->I * ra;
						d->A = ra * d->A + a;

						++s;
						++d;
					}
				}
			}
		}
	}
}
