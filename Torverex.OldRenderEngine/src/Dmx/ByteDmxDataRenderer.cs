/*
 * Copies byte-valued channels unchanged into DMX frame buffers, one DMX slot per channel. A single
 * shared instance serves every byte fader mapping and is tagged with the "DmxByte" output
 * encoding.
 */
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx
{
    public sealed class ByteDmxDataRenderer : IDmxDataRenderer
    {
        private static ByteDmxDataRenderer instance;
        private static readonly EncodingType encodingType = new EncodingType("DmxByte");

        private ByteDmxDataRenderer()
        {
        }

        /// <summary>
        /// Created on first access and then reused, so every caller gets the same renderer object.
        /// </summary>
        public static ByteDmxDataRenderer Instance => instance ?? (instance = new ByteDmxDataRenderer());

        public EncodingType OutputEncoding => encodingType;

        public DeviceFunctionClass FunctionClass => ByteFaderFuncSpec.Class;

        public int FootPrint
        {
            get { return 1; }
        }

        /// <summary>
        /// Copies each byte channel value to base address plus offset.
        /// </summary>
        public void Render(object channelValues, byte[] dmxData, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
        {
            // channelValues must be a byte array; any other type throws at this cast.
            var values = (byte[])channelValues;
            for (int i = 0; i < channels.Length; i++)
            {
                // The four arrays are parallel: entry i names a source index into values and a
                // destination slot. For example, base 10, offset 2 and channels[i] 5 copy
                // values[5] into dmxData[12].
                dmxData[dmxBaseAddresses[i] + dmxChannelOffsets[i]] = values[channels[i]];
            }
        }
    }
}
