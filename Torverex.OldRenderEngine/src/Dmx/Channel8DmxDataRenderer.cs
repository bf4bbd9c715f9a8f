/*
 * Converts floating-point colour channel values into 8-bit DMX slots for the RGB fader function
 * class. It uses one eagerly created shared instance, and each channel fills one slot.
 */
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

        private static readonly Channel8DmxDataRenderer instance = new Channel8DmxDataRenderer();

        public static Channel8DmxDataRenderer Instance => instance;

        public EncodingType OutputEncoding => encodingType;

        public int FootPrint
        {
            get { return 1; }
        }

        public DeviceFunctionClass FunctionClass => RgbFaderFuncSpec.Class;
        /// <summary>
        /// Writes each converted colour channel value (0..1, clamped) as one 8-bit DMX channel at
        /// base address plus offset.
        /// </summary>
        public void Render(object channelValues, byte[] dmxData, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
        {
            // channelValues must be a float array; any other type throws at this cast.
            var values = (float[])channelValues;
            for (int i = 0; i < channels.Length; i++)
            {
                // Entry i of the parallel arrays picks the source value and the destination slot
                // (base plus offset), as in the byte renderer.
                dmxData[dmxBaseAddresses[i] + dmxChannelOffsets[i]] = ToDmx(values[channels[i]]);
            }
        }

        private static byte ToDmx(float value)
        {
            // Values at or below 0 map to 0 and values at or above 1 map to 255, so the product
            // below stays within byte range.
            if (value <= 0f) return 0;
            if (value >= 1f) return 255;
            // Rounds to the nearest step: 0.2 gives 51.5, which truncates to 51, and 0.5 gives
            // 128.
            return (byte)(value * 255f + 0.5f);
        }
    }
}
