namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Content.Model.RgbwEffects.BlendMethods;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implementation for the screen blend method effect
	/// </summary>
	public sealed class ScreenRgbwBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
	{
		/// <summary>
		/// Factory for the method.
		/// </summary>
		public static readonly ContentObjectFactory Factory = new ScreenRgbwBlendMethodImplFactory();

		/// <summary>
		/// Initializes a new instance of the <see cref="ScreenRgbwBlendMethodImpl"/> class.
		/// </summary>
		/// <param name="owner">The owning content.</param>
		/// <param name="id">The id of the effect.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		public ScreenRgbwBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
			: base(owner, ScreenRgbwBlendMethod.Type, id, designTimeObjectIdentificator)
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

			// Pointers walk both buffers in lockstep, which relies on the equal-length check
			// above.
			fixed (RgbwColor* sp = srcBuffer.Data)
			{
				fixed (RgbwColor* dp = dstBuffer.Data)
				{
					RgbwColor* src = sp, dst = dp;
					for (int i = 0, c = dstBuffer.Length; i < c; i++, src++, dst++)
					{
						float alpha = src->A, invAlpha = 1f - alpha;
						// Screen inverts both values, multiplies and inverts back, so the result
						// never goes below either input when both are in 0..1; src 0.5 on dst 0.5
						// gives 0.75 before alpha weighting.
						dst->R = (1f - (1f - src->R) * (1f - dst->R)) * alpha + dst->R * invAlpha;
						dst->G = (1f - (1f - src->G) * (1f - dst->G)) * alpha + dst->G * invAlpha;
						dst->B = (1f - (1f - src->B) * (1f - dst->B)) * alpha + dst->B * invAlpha;
						// The white channel is screened exactly like the colour channels.
						dst->W = (1f - (1f - src->W) * (1f - dst->W)) * alpha + dst->W * invAlpha;
						// Source-over alpha: with source alpha 1 the result is always 1, with
						// source alpha 0 the destination alpha is kept.
						dst->A = invAlpha * dst->A + alpha;
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Factory creating <see cref="ScreenRgbwBlendMethodImpl"/> instances.
	/// </summary>
	internal sealed class ScreenRgbwBlendMethodImplFactory : ContentObjectFactory
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ScreenRgbwBlendMethodImplFactory"/> class.
		/// </summary>
		internal ScreenRgbwBlendMethodImplFactory()
			: base(ScreenRgbwBlendMethod.Type)
		{
		}

		/// <summary>
		/// Creates a new <see cref="ScreenRgbwBlendMethodImpl"/> instance.
		/// </summary>
		/// <param name="owner">The owner to use for the object.</param>
		/// <param name="id">The design time object ID to use for the new instance.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		/// <returns>A new <see cref="RuntimeContentObject"/> instance.</returns>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new ScreenRgbwBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}
}
