/*
 * Pairs three function classes (RGB, intensity and RGBW) with factories that build a renderer for
 * a given pipeline and state key. Each renderer looks up the pipeline's live model channels
 * manager for its value type once, at construction. On Render it fetches the value array stored in
 * the stage state under ChannelValuesKey and maps each test channel to an index through that
 * manager. It then writes the channel's color, converted to the array's element type, at that
 * index. Channels whose index falls outside the array are skipped, and nothing is written when the
 * state holds no values of the expected type. Intensity and RGBW outputs derive a luminance from
 * the color with weights 0.299, 0.587 and 0.114.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
	/// <summary>
	/// The factory knows its function class before any pipeline exists; CreateRenderer needs a
	/// built pipeline because each renderer resolves its manager in its constructor.
	/// </summary>
	internal abstract class TestChannelDataRendererFactory
	{
		#region Fields - Instance

		private readonly Torverex.Devices.Configuration.DeviceFunctionClass _functionClass;

		#endregion

		#region Methods - Instance

	    /// <summary>
	    /// channelValuesKey is passed through to the renderer and later used to find its value
	    /// array in each stage state.
	    /// </summary>
	    public abstract TestChannelDataRenderer CreateRenderer(ContentRenderPipeline pipeline, object channelValuesKey);

		protected TestChannelDataRendererFactory(Torverex.Devices.Configuration.DeviceFunctionClass functionClass)
		{
			_functionClass = functionClass;
		}

		#endregion

		#region Properties - Instance

	    public Torverex.Devices.Configuration.DeviceFunctionClass FunctionClass => _functionClass;

		#endregion
	}

	internal sealed class RgbTestChannelDataRendererFactory : TestChannelDataRendererFactory
	{
		#region Constructors - Instance

		public RgbTestChannelDataRendererFactory() : base(RgbFaderFuncSpec.Class) {}

		#endregion

		public override TestChannelDataRenderer CreateRenderer(ContentRenderPipeline pipeline, object channelValuesKey) => new RgbTestChannelDataRenderer(pipeline, channelValuesKey);
	}

	internal sealed class IntensityTestChannelDataRendererFactory : TestChannelDataRendererFactory
	{
		#region Constructors - Instance

		public IntensityTestChannelDataRendererFactory() : base(IntensityFaderFuncSpec.Class) {}

		#endregion

		public override TestChannelDataRenderer CreateRenderer(ContentRenderPipeline pipeline, object channelValuesKey) => new IntensityTestChannelDataRenderer(pipeline, channelValuesKey);
	}

	internal sealed class RgbwTestChannelDataRendererFactory : TestChannelDataRendererFactory
	{
		#region Constructors - Instance

		public RgbwTestChannelDataRendererFactory() : base(RgbwFaderFuncSpec.Class) {}

		#endregion

		public override TestChannelDataRenderer CreateRenderer(ContentRenderPipeline pipeline, object channelValuesKey) => new RgbwTestChannelDataRenderer(pipeline, channelValuesKey);
	}

    #region Renderers

	internal sealed class RgbTestChannelDataRenderer : TestChannelDataRenderer
	{
		#region Fields - Instance

		readonly LiveModelChannelsManager<ProPhotoColor> _LiveModelChannelsManager;

		#endregion
		#region Constructors - Instance
		
		public RgbTestChannelDataRenderer(ContentRenderPipeline pipeline, object channelValuesKey) : base(RgbFaderFuncSpec.Class, channelValuesKey)
		{
			// Resolved once per renderer; the result is null when the pipeline has no live manager
			// of ProPhotoColor values for the RGB class.
			_LiveModelChannelsManager = pipeline.GetLiveModelChannelsManager<ProPhotoColor>(FunctionClass);
		}
		
		#endregion

		public override void Render(IStageState state, IList<TestPatternChannelData> channelValues)
		{
			// Null when the detail is missing, is not ChannelsValues<ProPhotoColor>, or has no
			// Values array; in that case Render writes nothing.
			var data = GetChannelValues(state) as ProPhotoColor[];
			if(data != null)
			{
				//Render ProPhotoColor values into target data array.
				for(var i = 0; i < channelValues.Count; i++)
				{
					var tempChannel = channelValues[i];
					var channelIndex = _LiveModelChannelsManager.GetChannelIndex(tempChannel.Channel);
					// Skips channels the manager reports with a negative index and channels whose
					// index lies beyond this state's array.
					if((channelIndex >= 0) && (channelIndex < data.Length))
					{
						data[channelIndex] = tempChannel.Color;
					}
				}
			}
		}

		/// <summary>
		/// The null-conditional yields null when FindDetail returns nothing or a detail of another
		/// type.
		/// </summary>
		protected override object GetChannelValues(IStageState state) => (state.FindDetail(ChannelValuesKey) as ChannelsValues<ProPhotoColor>)?.Values;
	}

	internal sealed class IntensityTestChannelDataRenderer : TestChannelDataRenderer
	{
		#region Fields - Instance

		readonly LiveModelChannelsManager<HdrIntensity> _LiveModelChannelsManager;

		#endregion
		#region Constructors - Instance
		
		public IntensityTestChannelDataRenderer(ContentRenderPipeline pipeline, object channelValuesKey) : base(IntensityFaderFuncSpec.Class, channelValuesKey)
		{
			// Same lookup as the RGB renderer, but for a manager holding HdrIntensity values.
			_LiveModelChannelsManager = pipeline.GetLiveModelChannelsManager<HdrIntensity>(FunctionClass);
		}

		#endregion

		public override void Render(IStageState state, IList<TestPatternChannelData> channelValues)
		{
			var data = GetChannelValues(state) as HdrIntensity[];
			if(data != null)
			{
				//Render HdrIntensity values into target data array.
				for(var i = 0; i < channelValues.Count; i++)
				{
					var tempChannel = channelValues[i];
					var channelIndex = _LiveModelChannelsManager.GetChannelIndex(tempChannel.Channel);
					// Same bounds rule as the RGB renderer; only the converted value differs.
					if((channelIndex >= 0) && (channelIndex < data.Length))
					{
						data[channelIndex] = RenderProPhotoColor(tempChannel.Color);
					}
				}
			}
		}

		protected override object GetChannelValues(IStageState state) => (state.FindDetail(ChannelValuesKey) as ChannelsValues<HdrIntensity>)?.Values;

		/// <summary>
		/// Example: with R=1, G=0, B=0 the intensity is 0.299; with all three at 1 it is 1.0, since
		/// the weights add up to one. Alpha is carried over unchanged.
		/// </summary>
		static HdrIntensity RenderProPhotoColor(ProPhotoColor padTestChannel) => new HdrIntensity(0.299f * padTestChannel.R + 0.587f * padTestChannel.G + 0.114f * padTestChannel.B, padTestChannel.A);
	}

	internal sealed class RgbwTestChannelDataRenderer : TestChannelDataRenderer
	{
		#region Fields - Instance

		readonly LiveModelChannelsManager<RgbwColor> _LiveModelChannelsManager;

		#endregion
		#region Constructors - Instance
		
		public RgbwTestChannelDataRenderer(ContentRenderPipeline pipeline, object channelValuesKey) : base(RgbwFaderFuncSpec.Class, channelValuesKey)
		{
			// Same lookup, for a manager holding RgbwColor values.
			_LiveModelChannelsManager = pipeline.GetLiveModelChannelsManager<RgbwColor>(FunctionClass);
		}
		
		#endregion

		public override void Render(IStageState state, IList<TestPatternChannelData> channelValues)
		{
			var data = GetChannelValues(state) as RgbwColor[];
			if(data != null)
			{
				//Render RgbwColor values into target data array.
				for(var i = 0; i < channelValues.Count; i++)
				{
					var tempChannel = channelValues[i];
					var channelIndex = _LiveModelChannelsManager.GetChannelIndex(tempChannel.Channel);
					if((channelIndex >= 0) && (channelIndex < data.Length))
					{
						data[channelIndex] = RenderProPhotoColor(tempChannel.Color);
					}
				}
			}
		}

		protected override object GetChannelValues(IStageState state) => (state.FindDetail(ChannelValuesKey) as ChannelsValues<RgbwColor>)?.Values;
		
		/// <summary>
		/// Keeps R, G and B as given and adds their luminance as W; for example, G=1 with R and B
		/// at 0 gives W = 0.587.
		/// </summary>
		static RgbwColor RenderProPhotoColor(ProPhotoColor padTestChannel)
		{
			float luminance = 0.299f * padTestChannel.R + 0.587f * padTestChannel.G + 0.114f * padTestChannel.B;
			var w = ( float )luminance;
			return new RgbwColor(padTestChannel.R, padTestChannel.G, padTestChannel.B, w, padTestChannel.A);
		}
	}

	#endregion
}
