namespace Torverex.OldRenderEngine.Effects.Engine.RgbwColorMapping
{
	using System;
	using Torverex.Base.Utils;
	using Torverex.Content.Model;
	using Torverex.Content.Model.RgbwColorMapping;
	using Torverex.Contracts.Internal.Utils;
	using Torverex.Scripting.Compatibility;

	/// <summary>
	/// Implements a color mapped value effect for color to RGBW mapping.
	/// </summary>
	/// <typeparam name="TPositiontype">The effect position depended type.</typeparam>
	internal sealed class ColorToRgbwEffect<TPositiontype> : FilterEffect
	<
		TPositiontype
	>, IRenderEffect<TPositiontype, RgbwColor>
	{
		private readonly IValueBufferManager<RgbwColor> bufferManager;
		private readonly RuntimeProperty<WhiteChannelMapping> whiteChannelMappingProperty;
		private readonly RuntimeProperty<string> formulaProperty;
		private readonly RuntimeProperty<float> offsetProperty;
		private readonly RgbMathExpressionCalculator formulaCalculator;
		private float offsetValue;
		private WhiteChannelMapping whiteChannelMapping;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColorToRgbwEffect&lt;TPositiontype&gt;"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		/// <param name="type">The type.</param>
		/// <param name="id">The id.</param>
		/// <param name="bufferManager">The buffer manager.</param>
		/// <param name="designTimeObjectIdentificator">The design time object identificator.</param>
		public ColorToRgbwEffect(RuntimeContent owner, ContentObjectType type, Guid id, IValueBufferManager<RgbwColor> bufferManager, object designTimeObjectIdentificator)
			: base(owner, type, id, ColorToRgbwEffect.PropertyNameEffect, designTimeObjectIdentificator)
		{
			this.bufferManager = bufferManager;

			// The casts assume the effect type declares these properties with these value types; a
			// mismatch throws here.
			whiteChannelMappingProperty = (RuntimeProperty<WhiteChannelMapping>)this.FindPropertyByIdentifier(ColorToRgbwEffect.PropertyWhiteChannelMapping.Identifier);
			formulaProperty = (RuntimeProperty<string>)this.FindPropertyByIdentifier(ColorToRgbwEffect.PropertyFormula.Identifier);
			offsetProperty = (RuntimeProperty<float>)this.FindPropertyByIdentifier(ColorToRgbwEffect.PropertyOffset.Identifier);
			formulaCalculator = new RgbMathExpressionCalculator();

			// The cached fields start from the current property values by running the change
			// handler once for each.
			this.OnPropertyChanged(whiteChannelMappingProperty);
			this.OnPropertyChanged(offsetProperty);
			// The formula is compiled once here and on each change, so Render only evaluates it.
			this.OnPropertyChanged(formulaProperty);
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

		#region IRenderEffect<TPositiontype,RgbwColor> Members

		/// <summary>
		/// Renders the specified position.
		/// </summary>
		/// <param name="position">The position.</param>
		/// <param name="length">The length.</param>
		/// <param name="startChannel">The start channel.</param>
		/// <param name="channelCount">The channel count.</param>
		/// <returns>Buffer of rendered colors.</returns>
		public unsafe IValueBuffer<RgbwColor> Render(long position, long length, int startChannel, int channelCount)
		{
			IValueBuffer<RgbwColor> dstBuffer = null;

			// Without a prepared input effect nothing is rendered and null is returned.
			IRenderEffect<TPositiontype, ProPhotoColor> srcEffect = (IRenderEffect<TPositiontype, ProPhotoColor>)this.PreparedEffect;
			if (srcEffect != null)
			{
				// The output buffer is allocated before the input renders so it can be released
				// again if the input yields nothing.
				dstBuffer = bufferManager.AllocateBuffer(channelCount);
				IValueBuffer<ProPhotoColor> srcBuffer = srcEffect.Render(position, length, startChannel, channelCount);
				if (srcBuffer == null)
				{
					// release the destination buffer
					dstBuffer.Release();
					dstBuffer = null;
				}
				else
				{
					fixed (RgbwColor* dstPtr = dstBuffer.Data)
					{
						fixed (ProPhotoColor* srcPtr = srcBuffer.Data)
						{
							RgbwColor color = new RgbwColor();
							for (int c = 0; c < channelCount; c++)
							{
								ProPhotoColor src = srcPtr[c];
								color.R = src.R;
								color.G = src.G;
								color.B = src.B;
								// RGB and alpha are copied unchanged; only the mappings that call
								// CalculateOutput rewrite the colour channels.
								color.A = src.A;

								switch (whiteChannelMapping)
								{
									case WhiteChannelMapping.Average:
										{
											// Average: src 0.3, 0.6, 0.9 with offset 0.1 gives W
											// 0.7.
											color.W = (src.R + src.G + src.B) / 3f + offsetValue;
											break;
										}
									case WhiteChannelMapping.Minimum:
										{
											color.W = Math.Min(src.R, Math.Min(src.G, src.B)) + offsetValue;
											break;
										}
									case WhiteChannelMapping.Maximum:
										{
											color.W = Math.Max(src.R, Math.Max(src.G, src.B)) + offsetValue;
											break;
										}
									// 023's model names this version's None, Constant and Custom
									// Off, Offset and Formula (same meaning, other names).
									case WhiteChannelMapping.Off:
										{
											color.W = 0f;
											break;
										}
									case WhiteChannelMapping.Offset:
										{
											color.W = offsetValue;
											break;
										}
									case WhiteChannelMapping.Formula:
										{
											formulaCalculator.ParamR = src.R;
											formulaCalculator.ParamG = src.G;
											formulaCalculator.ParamB = src.B;
											// The custom formula sees only R, G and B; alpha is
											// not passed to it. Until a valid formula was set, W is
											// the offset alone.
											color.W = (float)((formulaCalculator.IsExpressionCompiled ? formulaCalculator.EvaluateExpression() : 0d) + offsetValue);
											break;
										}
									case WhiteChannelMapping.ColorConversion:
										{
											// OutputToAll and SolutionRgb have no namesake in 023's
											// enum; they are its seventh and eighth members, as
											// ConvertA33/ConvertA100 and ConstantLuminance/
											// MaximumLuminance are in the two other versions.
											// OutputToAll (023: ColorConversion) moves the shared
											// minimum into W and subtracts a third of it from each
											// colour channel.
											CalculateOutput(src, ref color, 1f / 3f);
											break;
										}
									case WhiteChannelMapping.DecolorizeConversion:
										{
											// SolutionRgb (023: DecolorizeConversion) subtracts the
											// whole minimum, so at least one colour channel ends at 0.
											CalculateOutput(src, ref color, 1f);
											break;
										}
								}

								// W is always clamped to 0..1 after mapping, since offsets and
								// formulas can push it outside.
								if (color.W < 0)
								{
									color.W = 0;
								}
								else if (color.W > 1)
								{
									color.W = 1;
								}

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

		/// <summary>
		/// Calculates the output.
		/// </summary>
		/// <param name="src">The source.</param>
		/// <param name="color">The color.</param>
		/// <param name="portion">The portion.</param>
		private static void CalculateOutput(ProPhotoColor src, ref RgbwColor color, float portion)
		{
			// Colours are premultiplied by alpha first, so W and the reduced RGB already carry the
			// alpha.
			float alpha = src.A;
			float sr = src.R * alpha;
			float sg = src.G * alpha;
			float sb = src.B * alpha;

			// Starting at 1 caps W at 1 even if all premultiplied channels exceed 1.
			float min = 1;
			min = min < sr ? min : sr;
			min = min < sg ? min : sg;
			min = min < sb ? min : sb;
			color.W = min;
			// With premultiplied 0.8, 0.5, 0.2 and portion 1/3 the result is W 0.2 and RGB about
			// 0.733, 0.433, 0.133.
			min = min * portion;
			color.R = sr - min;
			color.G = sg - min;
			color.B = sb - min;
		}

		/// <summary>
		/// Handles the change of a property of this effect.
		/// </summary>
		/// <param name="property">The changed property.</param>
		protected override void OnHandlePropertyChanged(RuntimeProperty property)
		{
			if (property == null)
			{
				return;
			}

			if (property == whiteChannelMappingProperty)
			{
				whiteChannelMapping = whiteChannelMappingProperty.Value;
			}
			else if (property == offsetProperty)
			{
				// The offset property is a percentage; 10 becomes 0.1 added to W.
				offsetValue = offsetProperty.Value / 100f;
			}
			else if (property == formulaProperty)
			{
				String formula = formulaProperty.Value;
				// Only a formula that passes the model's validation is compiled, else the last one
				// stays: the model's default "Min(R, G, B)" does not compile (the calculator's Min
				// takes two values) and would stop the effect from being built.
				String failureReason;
				if (RgbMathExpressionCalculator.ValidateExpression(formula, out failureReason))
				{
					formulaCalculator.CompileExpression(formula);
				}
			}

			base.OnHandlePropertyChanged(property);
		}
	}
}
