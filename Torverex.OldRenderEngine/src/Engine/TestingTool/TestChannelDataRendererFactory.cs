using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    /// <summary>
    /// Base for factories that create a test renderer per pipeline for one device function class.
    /// </summary>
    internal abstract class TestChannelDataRendererFactory
    {
        protected TestChannelDataRendererFactory(DeviceFunctionClass funcClass)
        {
            FunctionClass = funcClass;
        }

        /// <summary>
        /// Function class the created renderers handle.
        /// </summary>
        public DeviceFunctionClass FunctionClass { get; }

        /// <summary>
        /// Create an instance of the <see cref="TestChannelDataRenderer"/>.
        /// </summary>
        /// <param name="renderPipeline">The content renderer pipeline.</param>
        /// <param name="key">The content renderer pipeline key that identifies the channels values.</param>
        /// <returns>An instance of the <see cref="TestChannelDataRenderer"/> to render the test pattern on an specific content renderer pipeline.</returns>
        public abstract TestChannelDataRenderer Create(ContentRenderPipeline renderPipeline, object key);
    }
}
