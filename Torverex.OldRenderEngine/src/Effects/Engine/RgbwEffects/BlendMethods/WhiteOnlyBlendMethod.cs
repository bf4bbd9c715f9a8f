namespace Torverex.OldRenderEngine.Effects.Engine.RgbwEffects.BlendMethods
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Content.Model.RgbwEffects.BlendMethods;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implementation for the white only blend method effect
	/// </summary>
	public class WhiteOnlyBlendMethodImpl : RuntimeContentObject, IBlendMethod<RgbwColor>
	{
		/// <summary>
		/// Factory for the method.
		/// </summary>
		public static readonly ContentObjectFactory Factory = new WhiteOnlyBlendMethodImplFactory();

		/// <summary>
		/// Initializes a new instance of the <see cref="WhiteOnlyBlendMethodImpl"/> class.
		/// </summary>
		/// <param name="owner">The owning content.</param>
		/// <param name="id">The id of the effect.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		public WhiteOnlyBlendMethodImpl(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
			: base(owner, WhiteOnlyBlendMethod.Type, id, designTimeObjectIdentificator)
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

			fixed (RgbwColor* srcp = srcBuffer.Data)
			{
				fixed (RgbwColor* dstp = dstBuffer.Data)
				{
					RgbwColor* src = srcp, dst = dstp;
					for (int i = 0, c = dstBuffer.Length; i < c; i++, src++, dst++)
					{
						// Only the white channel and alpha are written; R, G and B of the
						// destination are left exactly as they were.
						float alpha = src->A, invAlpha = 1 - alpha;
						// The white value is a plain alpha mix of source over destination, with no
						// blend function applied.
						dst->W = src->W * alpha + invAlpha * dst->W;
						dst->A = alpha + invAlpha * dst->A;
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Factory creating <see cref="WhiteOnlyBlendMethodImpl"/> instances.
	/// </summary>
	internal sealed class WhiteOnlyBlendMethodImplFactory : ContentObjectFactory
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WhiteOnlyBlendMethodImplFactory"/> class.
		/// </summary>
		internal WhiteOnlyBlendMethodImplFactory()
			: base(WhiteOnlyBlendMethod.Type)
		{
		}

		/// <summary>
		/// Creates a new <see cref="WhiteOnlyBlendMethodImpl"/> instance.
		/// </summary>
		/// <param name="owner">The owner to use for the object.</param>
		/// <param name="id">The design time object ID to use for the new instance.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		/// <returns>A new <see cref="RuntimeContentObject"/> instance.</returns>
		public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
		{
			return new WhiteOnlyBlendMethodImpl(owner, id, designTimeObjectIdentificator);
		}
	}
}
