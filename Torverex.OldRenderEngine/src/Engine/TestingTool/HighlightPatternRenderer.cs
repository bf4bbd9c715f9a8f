using System.Collections.Generic;
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Engine.Core;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
	/// <summary>Implements <see cref="TestPatternRenderer"/> to produce a highlight pattern.</summary>
	public sealed class HighlightPatternRenderer : TestPatternRenderer
	{
		#region Constructors - Instance

		[Obsolete("Use shared instance instead.")]
		public HighlightPatternRenderer()
		{
		}

		#endregion
		
		#region Fields - Static read-only

		/// <summary>Shared instance of this renderer.</summary>
		public static readonly HighlightPatternRenderer Instance = new HighlightPatternRenderer();

		static readonly ProPhotoColor DimColor = new ProPhotoColor(24, 24, 96);
		static readonly ProPhotoColor HighlightColor = ProPhotoColors.White;

		#endregion
		
		#region Methods - Instance (overrides)

		/// <summary>Prepares state of this renderer for rendering frames.</summary>
		/// <param name="outputTime">Pattern generation output time, in microseconds.</param>
		/// <param name="channelsDictionary">
		///    Dictionary of lists of <see cref="TestPatternChannelData"/> data for
		///    channels to update, signed <see cref="IDeviceFunctionClass"/> indexes.</param>
		public override void PrepareFrame(long outputTime, Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
		{
			//This pattern does not change over time...
		}

		/// <inheritdoc/>
		protected override void PreparePatternRenderer(Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
		{
			//First, light up any selected devices.
			foreach(var functionClass in channelsDictionary.Keys)
			{
				// Selected channels get full white before the dim pass so the two sets can be told
				// apart; this pattern is static, so all work happens here.
				FillChannels(channelsDictionary[functionClass], HighlightColor);
			}
			//Then, any unassigned channels in the universe will be dimly lit.
			GetUnselectedChannelsInUniverse(channelsDictionary, out var functionsNotSelected);
			var channelsNotSelected = new List<TestPatternChannelData>();
			foreach(var function in functionsNotSelected)
			{
				var functionClass = function.Descriptor.Type.FunctionClass;
				// Unselected functions are added to the shared dictionary, creating the list for
				// their class if needed, so the caller renders them too.
				if(!channelsDictionary.TryGetValue(functionClass, out var channelsForFunctionClass))
				{
					channelsDictionary.Add(functionClass, channelsForFunctionClass = new List<TestPatternChannelData>());
				}
				var channel = new TestPatternChannelData(function);
				channelsForFunctionClass.Add(channel);
				channelsNotSelected.Add(channel);
			}
			// Only the newly added channels get dimmed, so the selected channels keep their
			// highlight.
			FillChannels(channelsNotSelected, DimColor);
		}

		#endregion
	}
}
