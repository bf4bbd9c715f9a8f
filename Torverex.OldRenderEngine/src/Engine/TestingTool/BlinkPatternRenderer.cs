using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
	/// <summary>Implements <see cref="TestPatternRenderer"/> to produce a blink pattern.</summary>
	public sealed class BlinkPatternRenderer : TestPatternRenderer
	{
		#region Fields - Static

		static readonly ProPhotoColor DimColor = new ProPhotoColor(24, 24, 24);
		static readonly ProPhotoColor BrightColor = ProPhotoColors.White;

		#endregion

		#region Constructors - Instance

		[Obsolete("Use shared instance instead.")]
		public BlinkPatternRenderer()
		{
		}

		#endregion

		#region Fields - Static read-only

		/// <summary>Shared instance of this renderer.</summary>
		public static readonly BlinkPatternRenderer Instance = new BlinkPatternRenderer();

		#endregion

		#region Methods - Instance (overrides)

		/// <summary>Prepares state of this renderer for rendering frames.</summary>
		/// <param name="outputTime">Pattern generation output time, in microseconds.</param>
		/// <param name="channelsDictionary">
		///    Dictionary of lists of <see cref="TestPatternChannelData"/> data for
		///    channels to update, signed <see cref="IDeviceFunctionClass"/> indexes.</param>
		public override void PrepareFrame(long outputTime, Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
		{
			// Scales microseconds to cycles at 0.75 per second, so 2,000,000 µs gives 1.5.
			var seconds = outputTime / 1000000.0 * 0.75; //0.75 cycles/second
			// b runs over two seconds of cycle time: the first half ramps up and the second half
			// ramps down, so each blink rises and then falls.
			var b = seconds % 2;
			var t = seconds % 1;
			var exponent = 2.0;
			// Squaring gives an ease-in curve; for example, t = 0.5 gives 0.25 on the rise and
			// 0.75 on the fall.
			if((b >= 0) && (b < 1))
				t = Math.Pow(t, exponent);
			else
				t = 1 - Math.Pow(t, exponent);
			// t stays in [0,1) for non-negative time, so the color stays between DimColor and
			// white.
			var color = ProPhotoColor.Interpolate(DimColor, BrightColor, (float)t);
			foreach(var functionClass in channelsDictionary.Keys)
			{
				FillChannels(channelsDictionary[functionClass], color);
			}
		}

		/// <summary>Prepares state of this renderer for rendering.</summary>
		protected override void PreparePatternRenderer(Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
		{
			// Starts every channel at DimColor, which matches the frame at t = 0.
			foreach(var functionClass in channelsDictionary.Keys)
			{
				FillChannels(channelsDictionary[functionClass], DimColor);
			}
		}
		
		#endregion
	}
}
