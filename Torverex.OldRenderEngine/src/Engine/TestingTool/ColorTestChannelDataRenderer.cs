/*
 * Writes test pattern colors into the ProPhotoColor channel values that a content render pipeline
 * keeps in the stage state. The constructor looks up the pipeline's channel manager once. Render
 * then maps each test entry's channel to an array index through that manager and stores the
 * entry's color there, with no conversion.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Channels;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.Scripting.Compatibility;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    /// <summary>
    /// Implements a test pattern channel data renderer for RGB devices.
    /// </summary>
    internal class ColorTestChannelDataRenderer : TestChannelDataRenderer
    {
        #region Instance fields

        private readonly LiveModelChannelsManager<ProPhotoColor> _channelManager;

        #endregion

        #region Construction

        public ColorTestChannelDataRenderer(ContentRenderPipeline renderPipeline, object channelValuesKey)
            : base(RgbFaderFuncSpec.Class, channelValuesKey)
        {
            // The channel manager is looked up by function class once, here, and every Render call
            // reuses it.
            _channelManager = renderPipeline.GetLiveModelChannelsManager<ProPhotoColor>(FunctionClass);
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
            var rgbValues = GetChannelValues(state) as ProPhotoColor[];
            // Nothing is written when the state has no detail under the key, or when that detail
            // is not a ProPhotoColor channel set.
            if (rgbValues != null)
            {
                foreach (var channelData in channelValues)
                {
                    var channelIndex = _channelManager.GetChannelIndex(channelData.Channel);
                    // Channels the manager cannot place, or that fall outside the array, are
                    // skipped. When two entries map to the same index, the later one wins.
                    if (channelIndex >= 0 && channelIndex < rgbValues.Length)
                    {
                        rgbValues[channelIndex] = channelData.Color;
                    }
                }
            }
        }

        protected override object GetChannelValues(IStageState state)
        {
            var channelValues = state.FindDetail(ChannelValuesKey) as ChannelsValues<ProPhotoColor>;
            return channelValues?.Values;
        }
        #endregion
    }
}
