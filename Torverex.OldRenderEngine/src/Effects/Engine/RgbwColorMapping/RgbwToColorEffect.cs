namespace Torverex.OldRenderEngine.Effects.Engine.RgbwColorMapping
{
	using System;
	using Torverex.Content.Model;
	using Torverex.Content.Model.RgbwColorMapping;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implements a color mapped value effect for RGBW to color mapping.
	/// </summary>
	/// <typeparam name="TPositiontype">The effect position depended type.</typeparam>
	internal sealed class RgbwToColorEffect<TPositiontype> : FilterEffect
	<
		TPositiontype
	>, IRenderEffect<TPositiontype, ProPhotoColor>
	{
		private readonly IValueBufferManager<ProPhotoColor> bufferManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="RgbwToColorEffect&lt;TPositiontype&gt;"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="type">The type.</param>
		/// <param name="id">The id.</param>
		/// <param name="bufferManager">The buffer manager.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		public RgbwToColorEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<ProPhotoColor> bufferManager, object designTimeObjectIdentificator)
			: base(owner, type, id, RgbwToColorEffect.PropertyNameEffect, designTimeObjectIdentificator)
		{
			this.bufferManager = bufferManager;
		}

		/// <summary>
		/// Gets the content object type of the effect.
		/// </summary>
		ContentObjectType IEffect.Type
		{
			get
			{
				return base.Type;
			}
		}

		#region IRenderEffect<TPositiontype,ProPhotoColor> Members

		/// <summary>
		/// Renders the specified position.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <param name="length">The length.</param>
		/// <param name="startChannel">The start channel.</param>
		/// <param name="channelCount">The channel count.</param>
		/// <returns>Buffer of rendered colors.</returns>
		public unsafe IValueBuffer<ProPhotoColor> Render(long position, long length, int startChannel, int channelCount)
		{
			IValueBuffer<ProPhotoColor> dstBuffer = null;

			IRenderEffect<TPositiontype, RgbwColor> srcEffect = (IRenderEffect<TPositiontype, RgbwColor>)this.PreparedEffect;
			if (srcEffect != null)
			{
				// The output buffer is allocated first and released again if the input renders
				// nothing.
				dstBuffer = bufferManager.AllocateBuffer(channelCount);
				IValueBuffer<RgbwColor> srcBuffer = srcEffect.Render(position, length, startChannel, channelCount);
				if (srcBuffer == null)
				{
					// release the destination buffer
					dstBuffer.Release();
					dstBuffer = null;
				}
				else
				{
					fixed (ProPhotoColor* dstPtr = dstBuffer.Data)
					{
						fixed (RgbwColor* srcPtr = srcBuffer.Data)
						{
							for (int c = 0; c < channelCount; c++)
							{
								RgbwColor src = srcPtr[c];
								// Only R, G, B and alpha are carried over; the white channel is
								// dropped without being folded into the colour.
								ProPhotoColor color = new ProPhotoColor(src.R, src.G, src.B, src.A);
								dstPtr[c] = color;
							}
						}
					}

					// release the source value buffer
					srcBuffer.Release();
				}
			}

			return dstBuffer;
		}
		#endregion
	}
}
