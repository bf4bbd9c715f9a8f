/*
 * Intensity counterpart of the color blender: merges HdrIntensity channel values over the saved
 * background by alpha times opacity, and copies channel values into that background buffer.
 */
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Engine;
using Torverex.Contracts.Internal.Utils;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
	/// <summary>
	/// Blender implementing the opacity composition for intensity sequences.
	/// </summary>
	internal class SequenceIntensityOpacityBlender : SequenceOpacityBlender<HdrIntensity>
	{
		#region Construction and Destruction

		public SequenceIntensityOpacityBlender()
			: base(new ValueBufferManager<HdrIntensity>(32))
		{
		}

		#endregion

		#region Protected Methods

		protected unsafe override void MergeResult(IValueBuffer<HdrIntensity> resultBuffer, ChannelsValues<HdrIntensity> channelValues, float opacity)
		{
			var opacityValues = channelValues.Values;
			// The loop covers every channel value, and pointers skip bounds checks, so the result
			// buffer must be at least this long.
			var opacityCount = opacityValues.Length;

			fixed (HdrIntensity* pOpacityColors = opacityValues)
			fixed (HdrIntensity* pResultColors = resultBuffer.Data)
			{
				for (var c = 0; c < opacityCount; c++)
				{
					// E.g. alpha 0.8 with opacity 0.5 gives a = 0.4, so intensity 1.0 over a
					// background of 0.5 becomes 0.4 + 0.6 × 0.5 = 0.7.
					var a = pOpacityColors[c].A * opacity;
					var iA = 1.0f - a;

					pOpacityColors[c].I = pOpacityColors[c].I * a + pResultColors[c].I * iA;
					// Alpha is composited too: the new alpha plus the share of background alpha it
					// leaves uncovered.
					pOpacityColors[c].A = a + pResultColors[c].A * iA;
				}
			}
		}

		protected unsafe override void CopyToResult(IValueBuffer<HdrIntensity> resultBuffer, ChannelsValues<HdrIntensity> channelValues, int channelCount)
		{
			fixed (HdrIntensity* pResultColors = resultBuffer.Data)
			fixed (HdrIntensity* pOpacityColors = channelValues.Values)
			{
				for (var c = 0; c < channelCount; c++)
				{
					pResultColors[c] = pOpacityColors[c];
				}
			}
		}
		
		#endregion
	}
}
