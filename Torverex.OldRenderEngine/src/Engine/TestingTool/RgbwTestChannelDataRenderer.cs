using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    /// <summary>
    /// Implements a test pattern channel data renderer for RGBW devices.
    /// </summary>
    internal class RgbwTestChannelDataRenderer : TestChannelDataRenderer
    {
        #region Instance fields

        /// <summary>
        /// Maps test-pattern channels to indexes in the RGBW channel values array.
        /// </summary>
        private readonly LiveModelChannelsManager<RgbwColor> _channelManager;

        #endregion

        #region Construction

        public RgbwTestChannelDataRenderer(ContentRenderPipeline renderPipeline, object channelValuesKey)
            : base(RgbwFaderFuncSpec.Class, channelValuesKey)
        {
            _channelManager = renderPipeline.GetLiveModelChannelsManager<RgbwColor>(FunctionClass);
        }

        #endregion

        #region TestChannelDataRenderer

        /// <summary>
        /// Renders the test pattern for the given channel values.
        /// </summary>
        /// <param name="state">The current stage state.</param>
        /// <param name="channelValues">The test pattern values to render.</param>
        public override void Render(IStageState state, System.Collections.Generic.IList<TestPatternChannelData> channelValues)
        {
            // Null when the stage has no RGBW values for this key, and nothing is written then.
            var rgbwValues = GetChannelValues(state) as RgbwColor[];
            if (rgbwValues != null)
            {
                foreach (var channelData in channelValues)
                {
                    // Channels outside the array are ignored, as in the other test renderers.
                    var channelIndex = _channelManager.GetChannelIndex(channelData.Channel);
                    if (channelIndex >= 0 && channelIndex < rgbwValues.Length)
                    {
                        rgbwValues[channelIndex] = ConvertToRgbwColor(channelData.Color);
                    }
                }
            }
        }

        protected override object GetChannelValues(IStageState state)
        {
            var channelValues = state.FindDetail(ChannelValuesKey) as ChannelsValues<RgbwColor>;
            return channelValues?.Values;
        }
        #endregion

		#region Private methods

		/// <summary>
		/// RGB and alpha are kept, and white is set to the luma, for example 0.5 grey gives W 0.5.
		/// </summary>
		private static RgbwColor ConvertToRgbwColor(ProPhotoColor color)
		{
            // https://en.wikipedia.org/wiki/YUV "For NTSC transmission, the Y signal was compatible with older black and white TVs, while the U and V colour difference signals held the colour information.":
            const float Kr = 0.299f, Kg = 0.587f, Kb = 0.114f;

            var wIntensity = Kr * color.R + Kg * color.G + Kb * color.B;
			return new RgbwColor(color.R, color.G, color.B, wIntensity, color.A);
		}

		#endregion
	}
}
