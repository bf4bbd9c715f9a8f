/*
 * Applies a dodge blend that brightens the destination by dividing it by the inverse of the
 * source, writing in place and mixing by source alpha. Results cap at 1, so a bright source
 * saturates. The factory forwards the owner, id and design-time identifier to the runtime
 * constructor.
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
	internal sealed class IntensityDodgeIntensityBlendMethodImplFactory: ContentObjectFactory
	{
		internal IntensityDodgeIntensityBlendMethodImplFactory()
			: base(IntensityDodgeIntensityBlendMethod.Type)
		{
		}

		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
		{
			return new IntensityDodgeIntensityBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}

	public sealed class IntensityDodgeIntensityBlendMethodImpl: RuntimeContentObject, IIntensityBlendEffectMethod<HdrIntensity>
	{
		public IntensityDodgeIntensityBlendMethodImpl(RuntimeContent owner, Guid id, Object designTimeObjectIdentificator)
			: base(owner, IntensityDodgeIntensityBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		public static readonly ContentObjectFactory Factory = new IntensityDodgeIntensityBlendMethodImplFactory();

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

					// check if src is lower than 1
					// dst = dst / (1 - src), if result < 1
					// dst = 1, otherwise

					for (Int32 i = 0, count = dstBuffer.Length; i < count; ++i)
					{
						Single a = s->A;
						Single ra = 1.0f - a;
						// One is the result in two cases: a source of 1 or more, which skips
						// dividing by zero or a negative, and a quotient that reaches 1.
						Single resColor = 1.0f;
						if (s->I < 1.0f)
						{
							// s=0.5, d=0.3 gives 0.6, which is kept. s=0.5, d=0.6 gives 1.2, so
							// resColor stays 1.
							Single tmp = d->I / (1.0f - s->I);
							if (tmp < 1.0f)
								resColor = tmp;
						}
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
