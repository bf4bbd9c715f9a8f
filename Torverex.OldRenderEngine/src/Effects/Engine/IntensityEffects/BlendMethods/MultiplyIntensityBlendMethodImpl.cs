/*
 * Multiplies source and destination intensities for each element and mixes the product into the
 * destination by source alpha, writing in place. The runtime class here is not sealed, while its
 * factory is. Alpha is composited source-over.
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
	internal sealed class MultiplyIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal MultiplyIntensityBlendMethodImplFactory()
			: base(MultiplyIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new MultiplyIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public class MultiplyIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public MultiplyIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, MultiplyIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// Shared factory instance for creating this type from content.
		/// </summary>
		public static readonly ContentObjectFactory Factory = new MultiplyIntensityBlendMethodImplFactory();

		public void Blend(IValueBuffer<HdrIntensity> srcBuffer, IValueBuffer<HdrIntensity> dstBuffer)
		{
			// Null or mismatched buffers are rejected before any pointer is taken, so nothing is
			// written when a check fails.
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
						// s=0.5, d=0.8, a=1 gives 0.4; with a=0.5 it gives 0.2+0.4=0.6. HDR values
						// are not clamped, so a source above 1 brightens.
						d->I = s->I * d->I * a + d->I * ra;
						d->A = ra * d->A + a;

						++s;
						++d;
					}
				}
			}
		}
	}
}
