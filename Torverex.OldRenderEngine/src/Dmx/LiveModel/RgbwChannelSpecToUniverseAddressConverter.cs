/*
 * Maps RGBW fader channels to DMX universe addresses by passing the base address mapping through
 * the renderer's RGBW conversion. The constructor accepts only a channel manager of the RGBW fader
 * class and a non-null renderer. Each mapping call drops the universe's previous RGBW conversion
 * mapping, maps the functions again from the base IDs, and merges the result with the base
 * offsets.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.OldRenderEngine.Rendering.Faders;
using Tuple = System.Tuple<int[], int[], int[]>;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
    public sealed class RgbwChannelSpecToUniverseAddressConverter
      : ChannelSpecToUniverseAddressConverter
    {
        private readonly IDmxRenderer m_Renderer;

        public RgbwChannelSpecToUniverseAddressConverter(
          IDmxRenderer renderer,
          ChannelSpecsManager channelManager)
          : base(
            channelManager,
            RgbwChannelDmxDataRenderer.Instance,
            DmxChannelMappingType.RgbwChannel)
        {
            if (FunctionClass != RgbwFaderFuncSpec.Class)
                throw new ArgumentException(@"Invalid class. expected rgbw fader class", "channelManager");
            if (renderer == null)
                throw new ArgumentNullException("renderer");

            m_Renderer = renderer;
        }

        protected override Tuple GetChannelMapping(
          DmxOutputUniverse universe,
          IDeviceFunction[] funcs,
          int[] channelIDs,
          int[] dmxChannelIDs,
          int[][] dmxChannelOffsets)
        {
            Tuple mapping = base.GetChannelMapping(universe, funcs, channelIDs, dmxChannelIDs, dmxChannelOffsets);
            m_Renderer.RgbwConversionUpdater.UnmapChannels(universe);
            int[] color_IDs, convert_IDs;
            m_Renderer.RgbwConversionUpdater.MapChannels(universe, funcs, mapping.Item1, out color_IDs, out convert_IDs);
            int[] final_dst_IDs, final_dst_offsets;
            // The conversion's colour IDs index funcs and its converted IDs line up with them
            // position by position, while the base offsets are indexed by function.
            YDmxDataRenderer.MergeChannelMapping(funcs, color_IDs, convert_IDs, mapping.Item2,
              out final_dst_IDs, out final_dst_offsets);
            // The third array holds one zero per destination offset.
            return new Tuple(final_dst_IDs, final_dst_offsets, new int[final_dst_offsets.Length]);
        }
    }
}
