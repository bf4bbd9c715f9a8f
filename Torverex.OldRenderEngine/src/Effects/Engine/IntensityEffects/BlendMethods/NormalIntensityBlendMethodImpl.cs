/*
 * Performs plain alpha blending: each destination element becomes a mix of source and destination
 * weighted by the source alpha, written in place. Unlike the other blend methods, it indexes the
 * pinned pointers rather than advancing them. Its null checks throw without a parameter name.
 */
using System;
using Torverex.Content.Model;
using Torverex.Content.Model.IntensityEffects.BlendMethods;
using Torverex.Contracts.Internal.Utils;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Effects.Engine.IntensityEffects.BlendMethods
{
	internal sealed class NormalIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal NormalIntensityBlendMethodImplFactory()
			: base(NormalIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new NormalIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class NormalIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public NormalIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, NormalIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new NormalIntensityBlendMethodImplFactory();


		public void Blend(IValueBuffer<HdrIntensity> srcBuffer, IValueBuffer<HdrIntensity> dstBuffer)
		{
			if (null == srcBuffer)
				throw new ArgumentNullException();
			if (null == dstBuffer)
				throw new ArgumentNullException();
			if (dstBuffer.Length != srcBuffer.Length)
				throw new ArgumentException("Two buffers have different lengthes.");

			unsafe
			{
				fixed (HdrIntensity* srcPtr = srcBuffer.Data, dstPtr = dstBuffer.Data)
				{
					// count comes from the source; the length check above makes it equal to the
					// destination length.
					for (int i = 0, count = srcBuffer.Length; i < count; ++i)
					{
						Single alpha = srcPtr[i].A;
						Single rAlpha = 1.0f - alpha;
						// s=1, d=0.2, a=0.25 gives 0.25+0.15=0.4. a=1 copies the source and a=0
						// keeps the destination.
						dstPtr[i].I = srcPtr[i].I * alpha + dstPtr[i].I * rAlpha;
						dstPtr[i].A = alpha + dstPtr[i].A * rAlpha;
					}
				}
			}
		}
	}
}
