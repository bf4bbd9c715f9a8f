/*
 * Applies a blend in place that computes d*(d + 2s(1-d)) for each element, mixes it into the
 * destination by source alpha and composites alpha source-over. The factory forwards the creation
 * arguments to the runtime constructor.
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
	internal sealed class OverlayIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal OverlayIntensityBlendMethodImplFactory()
			: base(OverlayIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new OverlayIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class OverlayIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public OverlayIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, OverlayIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new OverlayIntensityBlendMethodImplFactory();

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
						// The destination drives the curve. With d=0.5, s=0 gives 0.25, s=0.5
						// gives 0.5 and s=1 gives 0.75, all before alpha mixing. d=0 yields 0 and
						// d=1 yields 1.
						d->I = (d->I * (d->I + 2.0f * s->I * (1.0f - d->I))) * a + d->I * ra;
						d->A = ra * d->A + a;

						// Both pointers advance together, so element i of the source always pairs
						// with element i of the destination.
						++s;
						++d;
					}
				}
			}
		}
	}
}
