/*
 * Composites RGBW channel values over the layer saved earlier in the frame by the generic base
 * blender. CopyToResult stores the channels before the sequence renders, and MergeResult then
 * mixes the sequence's output over that saved layer by its alpha times sequence opacity, writing
 * the result back into the channels.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
	/// <summary>
	/// Blender implementing the opacity composition for RGBW color sequences.
	/// </summary>
	internal class SequenceRgbwOpacityBlender : SequenceOpacityBlender<RgbwColor>
	{
		#region Construction and Destruction

		/// <summary>
		/// The base class sets this manager's buffer length to the channel count before each
		/// allocation.
		/// </summary>
		public SequenceRgbwOpacityBlender()
			: base(new ValueBufferManager<RgbwColor>(32))
		{
		}

		#endregion

		#region Protected Methods

		protected unsafe override void MergeResult(IValueBuffer<RgbwColor> resultBuffer, ChannelsValues<RgbwColor> channelValues, float opacity)
		{
			var opacityValues = channelValues.Values;
			var opacityCount = opacityValues.Length;

			// The loop runs over every channel value, so the result buffer must hold at least that
			// many entries.
			fixed (RgbwColor* pResultColors = resultBuffer.Data)
			fixed (RgbwColor* pOpacityColors = opacityValues)
			{
				for (var c = 0; c < opacityCount; c++)
				{
					// For example, channel alpha 1 and opacity 0.25 give 0.25, keeping 0.75 of the
					// saved layer.
					var a = pOpacityColors[c].A * opacity;
					var iA = 1.0f - a;

					pOpacityColors[c].R = pOpacityColors[c].R * a + iA * pResultColors[c].R;
					pOpacityColors[c].G = pOpacityColors[c].G * a + iA * pResultColors[c].G;
					pOpacityColors[c].B = pOpacityColors[c].B * a + iA * pResultColors[c].B;
					// White is mixed with the same weights as red, green and blue.
					pOpacityColors[c].W = pOpacityColors[c].W * a + iA * pResultColors[c].W;
					pOpacityColors[c].A = a + iA * pResultColors[c].A;
				}
			}
		}

		protected unsafe override void CopyToResult(IValueBuffer<RgbwColor> resultBuffer, ChannelsValues<RgbwColor> channelValues, int channelCount)
		{
			fixed (RgbwColor* pResultColors = resultBuffer.Data)
			fixed (RgbwColor* pOpacityColors = channelValues.Values)
			{
				// The count comes from PrepareStage rather than the current array length.
				for (var c = 0; c < channelCount; c++)
				{
					pResultColors[c] = pOpacityColors[c];
				}
			}
		}

		#endregion
	}
}
