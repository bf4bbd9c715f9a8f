using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    /// <summary>
    /// Implements a test pattern channel data renderer for intensity devices.
    /// </summary>
    internal class IntensityTestChannelDataRenderer : TestChannelDataRenderer
    {
        #region Instance fields

        /// <summary>
        /// Maps test-pattern channels to indexes in the intensity channel values array.
        /// </summary>
        private readonly LiveModelChannelsManager<HdrIntensity> _channelManager;

        #endregion

        #region Construction

        public IntensityTestChannelDataRenderer(ContentRenderPipeline renderPipeline, object channelValuesKey)
            : base(IntensityFaderFuncSpec.Class, channelValuesKey)
        {
            _channelManager = renderPipeline.GetLiveModelChannelsManager<HdrIntensity>(FunctionClass);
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
            // Null when the stage has no intensity values for this key, and nothing is written
            // then.
            var intensityValues = GetChannelValues(state) as HdrIntensity[];
            if (intensityValues != null)
            {
                foreach (var channelData in channelValues)
                {
                    var channelIndex = _channelManager.GetChannelIndex(channelData.Channel);
                    if (channelIndex >= 0 && channelIndex < intensityValues.Length)
                    {
                        // Test patterns arrive as colours, so each is reduced to one luma value
                        // before it is stored.
                        intensityValues[channelIndex] = ConvertToHdrIntensity(channelData.Color);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the raw intensity array, or null when the detail is missing or of another type.
        /// </summary>
        protected override object GetChannelValues(IStageState state)
        {
            var channelValues = state.FindDetail(ChannelValuesKey) as ChannelsValues<HdrIntensity>;
            return channelValues?.Values;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Luma weights sum to 1, so white 1,1,1 gives intensity 1 and pure red gives 0.299; alpha
        /// passes through unchanged.
        /// </summary>
        private static HdrIntensity ConvertToHdrIntensity(ProPhotoColor color)
        {
            // https://en.wikipedia.org/wiki/YUV "For NTSC transmission, the Y signal was compatible with older black and white TVs, while the U and V colour difference signals held the colour information.":
            const float Kr = 0.299f, Kg = 0.587f, Kb = 0.114f;
                
            var intensity = Kr * color.R + Kg * color.G + Kb * color.B;
            return new HdrIntensity(intensity, color.A);
        }

        #endregion
    }
}
