/*
 * Applies an exclusion blend in place: s + d - 2sd for each element, mixed into the destination by
 * source alpha, with alpha composited source-over. The factory forwards creation to the runtime
 * constructor. Blend keeps no state between calls.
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
	internal sealed class ExclusionIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal ExclusionIntensityBlendMethodImplFactory()
			: base(ExclusionIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new ExclusionIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class ExclusionIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public ExclusionIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, ExclusionIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		/// <summary>
		/// One shared factory instance, exposed so callers can create this runtime type from its
		/// model Type.
		/// </summary>
		public static readonly ContentObjectFactory Factory = new ExclusionIntensityBlendMethodImplFactory();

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
						// Equal inputs of 0.5 give 0.5+0.5-0.5=0.5. s=1, d=0.2 gives 1.2-0.4=0.8,
						// the inverse of d. s=0 leaves d as it is.
						Single res = s->I + d->I - 2.0f * s->I * d->I;
						d->I = res * a + d->I * ra;
						// Same result as the ra * d->A + a form the other methods use.
						d->A = a + d->A * ra;

						++s;
						++d;
					}
				}
			}
		}
	}
}
