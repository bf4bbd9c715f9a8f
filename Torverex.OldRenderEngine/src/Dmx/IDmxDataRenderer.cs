/*
 * Contract for a renderer that writes channel values into a DMX byte buffer and reports its
 * footprint and device function class.
 */
using Torverex.Devices.Configuration;

namespace Torverex.OldRenderEngine.Dmx
{
    public interface IDmxDataRenderer
    {
        int FootPrint { get; }
        DeviceFunctionClass FunctionClass { get; }

        void Render(
            object channelValues,
            byte[] dmxData,
            int[] channels,
            int[] dmxBaseAddresses,
            int[] dmxChannelOffsets);
    }
}
