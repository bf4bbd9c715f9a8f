/*
 * Holds the render setup a stage state carries. DmxRendererConfiguration pairs the universe array
 * with the channel data renderers built for it and exposes the universe ids in the same order.
 * Render has each ChannelDataRenderer write, in turn, into the DmxRenderResult for the given
 * state. OID bundles one data renderer with parallel arrays of channels, DMX base addresses and
 * channel offsets.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Dmx.LiveModel;
using Torverex.OldRenderEngine.Engine.Core;
using System;
using Torverex.Devices.Contracts.Internal.Rendering;
using Torverex.OldRenderEngine.Rendering.Data;

namespace Torverex.OldRenderEngine.Dmx
{
    /// <summary>
    /// Stage state detail to hold the universes and renderers.
    /// </summary>
    internal sealed class DmxRendererConfiguration : StageStateDetail
    {
        /// <summary>
        /// Lookup key passed to FindDetail, SetDetail and DeleteDetail on the stage state.
        /// </summary>
        public static readonly object Key = new object();

        private readonly ChannelDataRenderer[] _renderers;
        private readonly DmxOutputUniverse[] _universes;
        private readonly Guid[] _universeIds;

        public DmxRendererConfiguration(ChannelDataRenderer[] renderers, DmxOutputUniverse[] universes)
            : base(Key)
        {
            _renderers = renderers;
            _universes = universes;
            // A null universes array throws here. An empty one gives an empty id array, and
            // DmxRenderResult then allocates no buffers.
            _universeIds = new Guid[universes.Length];
            // Ids are copied in universe order, so UniverseIds[i] matches Universes[i] and DmxRenderResult
            // buffer i.
            for (int i = 0; i < universes.Length; i++ )
            {
                UniverseIds[i] = universes[i].Id;
            }
        }

        public DmxOutputUniverse[] Universes
        {
            get { return _universes; }
        }
        public Guid[] UniverseIds
        {
            get { return _universeIds; }
        }

        /// <summary>
        /// Renderers run in array order, each given the same result object, which is passed through
        /// even when it is null.
        /// </summary>
        public void Render(DmxRenderResult dataStateDetail, IStageState state)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                _renderers[i].Render(state, dataStateDetail);
            }
        }
    }

    /// <summary>
    /// Stores the renderer and the three arrays as given, without copying, so later changes to
    /// those arrays show through the properties.
    /// </summary>
    internal sealed class OID
    {
        private readonly IDmxDataRenderer _renderer;
        private readonly int[] _channels;
        private readonly int[] _dmxBaseAddresses;
        private readonly int[] _dmxChannelOffsets;
        
        public OID(IDmxDataRenderer renderer, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
        {
            _renderer = renderer;
            _channels = channels;
            _dmxBaseAddresses = dmxBaseAddresses;
            _dmxChannelOffsets = dmxChannelOffsets;
        }

        public IDmxDataRenderer Renderer
        {
            get { return _renderer; }
        }
        public int[] Channels
        {
            get { return _channels; }
        }
        public int[] DmxBaseAddresses
        {
            get { return _dmxBaseAddresses; }
        }
        public int[] DmxChannelOffsets
        {
            get { return _dmxChannelOffsets; }
        }
    }
}
