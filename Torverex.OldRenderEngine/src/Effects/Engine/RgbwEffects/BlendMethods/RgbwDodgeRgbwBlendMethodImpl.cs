namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Content.Model.RgbwEffects.BlendMethods;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implementation for the dodge blend method effect
	/// </summary>
	public sealed class RgbwDodgeRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
	{
		/// <summary>
		/// Factory for the method.
		/// </summary>
		public static readonly ContentObjectFactory Factory = new RgbwDodgeRgbwBlendMethodFactory();

		/// <summary>
		/// Initializes a new instance of the <see cref="RgbwDodgeRgbwBlendMethodImpl"/> class.
		/// </summary>
		/// <param name="owner">The owning content.</param>
		/// <param name="id">The id of the effect.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		public RgbwDodgeRgbwBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
			: base(owner, RgbwDodgeRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
		{
		}

		#region IColorValueBlender<RgbwColor> Members

		/// <summary>
		/// Blends the specified source buffer into the specified destination buffer.
		/// </summary>
		/// <param name="srcBuffer">The source buffer.</param>
		/// <param name="dstBuffer">The destination buffer.</param>
		public unsafe void Blend(IValueBuffer<RgbwColor> srcBuffer, IValueBuffer<RgbwColor> dstBuffer)
		{
			if (srcBuffer == null)
			{
				throw new ArgumentNullException("srcBuffer");
			}

			if (dstBuffer == null)
			{
				throw new ArgumentNullException("dstBuffer");
			}

			if (srcBuffer.Length != dstBuffer.Length)
			{
				throw new ArgumentException("Source buffer has to be the same size as destination buffer!");
			}

			// Each pixel is composited in place: the destination buffer is overwritten, so source
			// and destination must not be the same buffer if the source values are still needed
			// afterwards.
			fixed (RgbwColor* sp = srcBuffer.Data)
			{
				fixed (RgbwColor* dp = dstBuffer.Data)
				{
					RgbwColor* src = sp, dst = dp;
					for (int i = 0, c = dstBuffer.Length; i < c; i++, src++, dst++)
					{
						// Source alpha weights the dodge result against the untouched destination;
						// with alpha 0 the destination channels stay unchanged and only A is
						// recomputed.
						float alpha = src->A, invAlpha = 1f - alpha;
						// Channels whose source is at or above 1 keep this default, so a full
						// source channel always dodges to full output.
						float outR = 1f, outG = 1f, outB = 1f, outW = 1f;

						// Red
						if (src->R < 1f)
						{
							// Dodge divides the destination by the inverted source; for dst 0.4
							// and src 0.5 this gives 0.8, and for dst 0.6 and src 0.5 it gives
							// 1.2, which is capped below.
							float sub = dst->R / (1f - src->R);
							// Results of 1 or more leave the default of 1, which caps the dodge at
							// full intensity.
							if (sub < 1f)
							{
								outR = sub;
							}
						}

						// Green
						if (src->G < 1f)
						{
							float sub = dst->G / (1f - src->G);
							if (sub < 1f)
							{
								outG = sub;
							}
						}

						// Blue
						if (src->B < 1f)
						{
							float sub = dst->B / (1f - src->B);
							if (sub < 1f)
							{
								outB = sub;
							}
						}

						// White
						if (src->W < 1f)
						{
							float sub = dst->W / (1f - src->W);
							if (sub < 1f)
							{
								outW = sub;
							}
						}

						dst->R = outR * alpha + dst->R * invAlpha;
						dst->G = outG * alpha + dst->G * invAlpha;
						dst->B = outB * alpha + dst->B * invAlpha;
						dst->W = outW * alpha + dst->W * invAlpha;
						// Alpha is composited as source-over: for source alpha 0.5 over
						// destination alpha 0.5 the result is 0.75.
						dst->A = invAlpha * dst->A + alpha;
					}
				}
			}
		}
		#endregion
	}
}
