/*
 * Sets up the default single-channel intensity data: one intensity channel type, its fader
 * descriptor, a one-entry 8-bit DMX mapping and the table linking that mapping to the descriptor.
 * Fields initialize in written order, so the channel and the encoding come before the descriptors
 * that read them.
 */
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Dmx;
using Torverex.OldRenderEngine.Dmx.Topology;

namespace Torverex.OldRenderEngine.Rendering.Data
{
    public static class IntensityDefaults
    {
        #region DMX mappings

        #region Generic

        public static readonly ChannelType IntensityChannel = new ChannelType("Rendering.Intensity.Channel");

        /// <summary>
        /// 8 bits per channel.
        /// </summary>
        public static readonly EncodingType DmxChannelEncoding = Intensity8DmxDataRenderer.Instance.OutputEncoding;

        public static readonly IntensityDeviceFunctionDescriptor GenericIntensityFaderFunc= new IntensityDeviceFunctionDescriptor(IntensityChannel);

        #endregion

        /// <summary>
        /// The only channel takes value 0 and the 8-bit encoding from Intensity8DmxDataRenderer,
        /// giving an 8-bit mapping.
        /// </summary>
        public static readonly DmxChannelMappingDescriptor DefaultDmxChannelMappingChannelIntensity = new DmxChannelMappingDescriptor(0, 1, DmxChannelEncoding, IntensityChannel);

        public static readonly DmxChannelMapping DefaultChannelMapping = new DmxChannelMapping(
            "Rendering.IntensityDefault",
            new[]
            {
                DefaultDmxChannelMappingChannelIntensity,
            });

        public static readonly DmxChannelMapping[] DefaultChannelMappings = new[]
        {
            DefaultChannelMapping,
        };

        /// <summary>
        /// Every mapping in DefaultChannelMappings has an entry here.
        /// </summary>
        public static readonly Dictionary<DmxChannelMapping, IntensityDeviceFunctionDescriptor> DefaultFaderFuncPerMapping = new Dictionary<DmxChannelMapping, IntensityDeviceFunctionDescriptor>()
        {
            { DefaultChannelMapping, GenericIntensityFaderFunc },
        };

        #endregion
    }
}
