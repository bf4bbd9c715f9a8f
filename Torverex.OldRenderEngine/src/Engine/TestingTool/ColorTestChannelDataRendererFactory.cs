using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    /// <summary>
    /// Represents a test pattern channel data renderer factory for RGB devices.
    /// </summary>
    internal sealed class ColorTestChannelDataRendererFactory : TestChannelDataRendererFactory
    {
        #region Construction

        /// <summary>
        /// Registers this factory for the RGB fader function class.
        /// </summary>
        public ColorTestChannelDataRendererFactory()
            : base(RgbFaderFuncSpec.Class)
        {

        }
        #endregion

        #region TestChannelDataRendererFactory

        /// <summary>
        /// Create an instance of the <see cref="TestChannelDataRenderer"/>.
        /// </summary>
        /// <param name="renderPipeline">The content renderer pipeline.</param>
        /// <param name="key">The content renderer pipeline key that identifies the channels values.</param>
        /// <returns>An instance of the <see cref="TestChannelDataRenderer"/> to render the test pattern on an specific content renderer pipeline.</returns>
        public override TestChannelDataRenderer Create(ContentRenderPipeline renderPipeline, object key)
        {
            // Each call builds a new renderer bound to the given pipeline and channel key.
            return new ColorTestChannelDataRenderer(renderPipeline, key);
        }
        #endregion
    }
}
