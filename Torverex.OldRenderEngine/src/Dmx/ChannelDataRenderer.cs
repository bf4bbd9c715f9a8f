/*
 * Groups the DMX output mappings of all universes by the data renderer that handles them, keeping
 * only mappings for one function class. On each frame it fetches the channel values once from the
 * stage state. Each renderer then writes them into the frame buffer of every universe it serves.
 * Subclasses supply the values. A universe's index in the constructor's list is the buffer index
 * used at render time, so the frame's buffers must line up with that list.
 */
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Configuration;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
    public abstract class ChannelDataRenderer
    {
        /// <summary>
        /// Each renderer key holds one entry per matching mapping, carrying the universe index and
        /// that mapping's parallel channel, address and offset arrays.
        /// </summary>
        private readonly Dictionary<IDmxDataRenderer, List<OutputData>> byRendererMap = new Dictionary<IDmxDataRenderer, List<OutputData>>();

        protected ChannelDataRenderer(DeviceFunctionClass functionClass, IList<DmxOutputUniverse> universes)
        {
            for (int universeIndex = 0; universeIndex < universes.Count; universeIndex++)
            {
                var mappings = universes[universeIndex].GetMergeData();
                // Universes with no merge data contribute nothing.
                if (mappings != null)
                {
                    foreach (var mapping in mappings)
                    {
                        IDmxDataRenderer renderer = mapping.Renderer;
                        // Mappings whose renderer serves another function class are skipped.
                        if (renderer.FunctionClass == functionClass)
                        {
                            List<OutputData> outputs;
                            if (!byRendererMap.TryGetValue(renderer, out outputs))
                            {
                                outputs = new List<OutputData>();
                                byRendererMap[renderer] = outputs;
                            }

                            // universeIndex is stored as the buffer index that Render uses to pick
                            // the frame buffer.
                            outputs.Add(new OutputData(universeIndex, mapping.Channels, mapping.DmxBaseAddresses, mapping.DmxChannelOffsets));
                        }
                    }
                }
            }
        }

        internal void Render(IStageState currentState, DmxRenderResult frame)
        {
            object values = this.GetChannelValues(currentState);

            var buffers = frame.Buffers;

            // A null from GetChannelValues skips the whole frame, leaving the buffers untouched.
            if (values != null)
            {
                foreach (var kvp in byRendererMap)
                {
                    var renderer = kvp.Key;

                    foreach (var output in kvp.Value)
                        renderer.Render(values, buffers[output.BufferIdx], output.Channels, output.Addresses, output.Offsets);

                }
            }
        }

        protected abstract object GetChannelValues(IStageState state);
    }

    /// <summary>
    /// Stores a mapping's arrays by reference together with the buffer index they target.
    /// </summary>
    sealed class OutputData
    {
        public readonly int[] Channels;
        public readonly int[] Addresses;
        public readonly int[] Offsets;
        public readonly int BufferIdx;

        public OutputData(int bufferIdx, int[] channels, int[] addresses, int[] offsets)
        {
            BufferIdx = bufferIdx;
            Channels = channels;
            Addresses = addresses;
            Offsets = offsets;
        }
    }
}
