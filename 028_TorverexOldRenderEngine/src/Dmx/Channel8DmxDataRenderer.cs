using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx
{
    public sealed class Channel8DmxDataRenderer : IDmxDataRenderer
    {
        private Channel8DmxDataRenderer()
        {
        }

        private static readonly EncodingType encodingType = new EncodingType("Dmx8BitIntensity");

        /// <summary>
        /// Created eagerly when the type initializes, so every caller gets the same instance with
        /// no race.
        /// </summary>
        private static readonly Channel8DmxDataRenderer instance = new Channel8DmxDataRenderer();

        public static Channel8DmxDataRenderer Instance => instance;

        public EncodingType OutputEncoding => encodingType;

        public int FootPrint
        {
            get { return 1; }
        }

        public DeviceFunctionClass FunctionClass => RgbFaderFuncSpec.Class;
    }
}
