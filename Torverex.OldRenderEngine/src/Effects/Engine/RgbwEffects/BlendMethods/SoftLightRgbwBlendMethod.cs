namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Content.Model.RgbwEffects.BlendMethods;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implementation for the soft light blend method effect
	/// </summary>
	public sealed class SoftLightRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
	{
		/// <summary>
		/// Factory for the method.
		/// </summary>
		public static readonly ContentObjectFactory Factory = new SoftLightRgbwBlendMethodImplFactory();

		/// <summary>
		/// Initializes a new instance of the <see cref="SoftLightRgbwBlendMethodImpl"/> class.
		/// </summary>
		/// <param name="owner">The owning content.</param>
		/// <param name="id">The id of the effect.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		public SoftLightRgbwBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
			: base(owner, SoftLightRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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

			fixed (RgbwColor* srcPtr = srcBuffer.Data)
			{
				fixed (RgbwColor* dstPtr = dstBuffer.Data)
				{
					RgbwColor* src = srcPtr, dst = dstPtr;
					for (int i = 0, c = dstBuffer.Length; i < c; i++, src++, dst++)
					{
						float alpha = src->A, invAlpha = 1f - alpha;
						float outR, outG, outB, outW, tempValue;

						// Red
						if (src->R <= 0.5f)
						{
							// For a source of 0.5 or less the destination is darkened by a
							// parabola term; src 0.5 leaves it unchanged, and src 0 on dst 0.5
							// gives 0.25.
							outR = dst->R - (1 - 2 * src->R) * dst->R * (1 - dst->R);
						}
						else
						{
							// For a source above 0.5 the brightening target depends on the
							// destination: a cubic up to 0.25, the square root above it.
							if (dst->R <= 0.25f)
							{
								// The cubic is 16d³ − 12d² + 4d; at d 0.25 it gives 0.5, the same
								// as the square root, so both branches meet there.
								tempValue = ((16 * dst->R - 12) * dst->R + 4) * dst->R;
							}
							else
							{
								tempValue = (float)Math.Sqrt(dst->R);
							}
							// The destination moves toward the target by (2·src − 1); src 1 on dst
							// 0.25 gives 0.5.
							outR = dst->R + (2 * src->R - 1) * (tempValue - dst->R);
						}

						// Green
						if (src->G <= 0.5f)
						{
							outG = dst->G - (1 - 2 * src->G) * dst->G * (1 - dst->G);
						}
						else
						{
							if (dst->G <= 0.25f)
							{
								tempValue = ((16 * dst->G - 12) * dst->G + 4) * dst->G;
							}
							else
							{
								tempValue = (float)Math.Sqrt(dst->G);
							}
							outG = dst->G + (2 * src->G - 1) * (tempValue - dst->G);
						}

						// Blue
						if (src->B <= 0.5f)
						{
							outB = dst->B - (1 - 2 * src->B) * dst->B * (1 - dst->B);
						}
						else
						{
							if (dst->B <= 0.25f)
							{
								tempValue = ((16 * dst->B - 12) * dst->B + 4) * dst->B;
							}
							else
							{
								tempValue = (float)Math.Sqrt(dst->B);
							}
							outB = dst->B + (2 * src->B - 1) * (tempValue - dst->B);
						}

						// White
						if (src->W <= 0.5f)
						{
							outW = dst->W - (1 - 2 * src->W) * dst->W * (1 - dst->W);
						}
						else
						{
							if (dst->W <= 0.25f)
							{
								tempValue = ((16 * dst->W - 12) * dst->W + 4) * dst->W;
							}
							else
							{
								tempValue = (float)Math.Sqrt(dst->W);
							}
							outW = dst->W + (2 * src->W - 1) * (tempValue - dst->W);
						}

						dst->R = outR * alpha + dst->R * invAlpha;
						dst->G = outG * alpha + dst->G * invAlpha;
						dst->B = outB * alpha + dst->B * invAlpha;
						dst->W = outW * alpha + dst->W * invAlpha;
						// Alpha uses the same source-over rule as the other blend methods.
						dst->A = alpha + dst->A * invAlpha;
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Factory creating <see cref="SoftLightRgbwBlendMethodImpl"/> instances.
	/// </summary>
	internal sealed class SoftLightRgbwBlendMethodImplFactory : ContentObjectFactory
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SoftLightRgbwBlendMethodImplFactory"/> class.
		/// </summary>
		internal SoftLightRgbwBlendMethodImplFactory()
			: base(SoftLightRgbwBlendMethod.Type)
		{
		}

		/// <summary>
		/// Creates a new <see cref="SoftLightRgbwBlendMethodImpl"/> instance.
		/// </summary>
		/// <param name="owner">The owner to use for the object.</param>
		/// <param name="id">The design time object ID to use for the new instance.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		/// <returns>A new <see cref="RuntimeContentObject"/> instance.</returns>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new SoftLightRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}
}
