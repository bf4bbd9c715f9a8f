/*
 * Composites ProPhotoColor channel values over a saved background using alpha times opacity, and
 * copies channel values into that background buffer, working through pinned pointers.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
	/// <summary>
	/// Blender implementing the opacity composition for color sequences.
	/// </summary>
	internal class SequenceColorOpacityBlender : SequenceOpacityBlender<ProPhotoColor>
	{
		#region Construction and Destruction

		public SequenceColorOpacityBlender()
			: base(new ValueBufferManager<ProPhotoColor>(32))
		{
		}

		#endregion

		#region Protected Methods

		protected unsafe override void MergeResult(IValueBuffer<ProPhotoColor> resultBuffer, ChannelsValues<ProPhotoColor> channelValues, float opacity)
		{
			var opacityValues = channelValues.Values;
			var opacityCount = opacityValues.Length;

			fixed (ProPhotoColor* pResultColors = resultBuffer.Data)
			fixed (ProPhotoColor* pOpacityColors = opacityValues)
			{
				for (var c = 0; c < opacityCount; c++)
				{
					// Effective alpha is the channel's own alpha scaled by opacity; e.g. alpha 1.0
					// and opacity 0.5 with R 1.0 over a background R of 0.2 gives 0.5 + 0.5 × 0.2
					// = 0.6.
					var a = pOpacityColors[c].A * opacity;
					var iA = 1.0f - a;

					// The blended result is written back into the channel values; the result
					// buffer keeps the background.
					pOpacityColors[c].R = pOpacityColors[c].R * a + iA * pResultColors[c].R;
					pOpacityColors[c].G = pOpacityColors[c].G * a + iA * pResultColors[c].G;
					pOpacityColors[c].B = pOpacityColors[c].B * a + iA * pResultColors[c].B;
					pOpacityColors[c].A = a + iA * pResultColors[c].A;
				}
			}
		}

		protected unsafe override void CopyToResult(IValueBuffer<ProPhotoColor> resultBuffer, ChannelsValues<ProPhotoColor> channelValues, int channelCount)
		{
			fixed (ProPhotoColor* pResultColors = resultBuffer.Data)
			fixed (ProPhotoColor* pOpacityColors = channelValues.Values)
			{
				// Pointer access has no bounds checks, so channelCount must not exceed the length
				// of either array.
				for (var c = 0; c < channelCount; c++)
				{
					pResultColors[c] = pOpacityColors[c];
				}
			}
		}
		
		#endregion
	}
}
