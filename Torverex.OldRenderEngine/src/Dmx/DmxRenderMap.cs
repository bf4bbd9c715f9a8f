/*
 * Records, for one output universe spec, the DMX start channel and per-channel offsets each device
 * function is mapped to. It can flatten that record into parallel arrays for rendering. Every
 * change takes the universe manager's lock and raises a mapping-changed event through it.
 * DmxChannelMappingType pairs a mapping kind with the device function type it carries.
 */
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.OldRenderEngine.Dmx.Topology;
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
    public sealed class DmxChannelMappings
    {
        /// <summary>
        /// Keyed by function; the tuple holds the start channel as passed to MapFunction and the
        /// channel offsets.
        /// </summary>
        private readonly Dictionary<IDeviceFunction, Tuple<int, int[]>> map = new Dictionary<IDeviceFunction, Tuple<int, int[]>>();

        private readonly DmxOutputUniverseSpec parent;
        private readonly DmxChannelMappingType type;

        internal DmxChannelMappings(DmxOutputUniverseSpec parent, DmxChannelMappingType type)
        {
            this.parent = parent;
            this.type = type;
        }

        public DmxChannelMappingType MappingType { get { return type; } }

        /// <summary>
        /// A null function is ignored. Mapping a function that is already present replaces its
        /// entry and still raises an Added event.
        /// </summary>
        public void MapFunction(IDeviceFunction function, int dmxStartChannel, int[] channelOffsets)
        {
            if (function != null)
            {
                parent.Manager.Lock();

                map[function] = new Tuple<int, int[]>(dmxStartChannel, channelOffsets);

                parent.Manager.RaiseMappingChanged(DmxMappingEventKind.Added, parent, dmxStartChannel, function);

                parent.Manager.Unlock();
            }
        }

        public bool UnMapFunction(IDeviceFunction function)
        {
            bool result = false;

            parent.Manager.Lock();

            Tuple<int, int[]> channelOffsetInfo;
            if (map.TryGetValue(function, out channelOffsetInfo))
            {
                // The event is raised before removal, so handlers can still find the mapping.
                // Returns false when the function was not mapped.
                parent.Manager.RaiseMappingChanged(DmxMappingEventKind.Removed, parent, channelOffsetInfo.Item1, function);
                map.Remove(function);
                result = true;
            }

            parent.Manager.Unlock();
            return result;
        }

        /// <summary>
        /// Emits only functions found in functionMapping, each with its channel id from that
        /// dictionary. The four output arrays are parallel and follow the map's enumeration order.
        /// Returns false when none matched.
        /// </summary>
        public bool AsArrays(Dictionary <IDeviceFunction, int> functionMapping,
            out IDeviceFunction[] deviceFuncs, out int[] channelIDs, out int[] dmxChannelIDs, out int[][] dmxChannelOffsets)
        {
            int count = map.Count;

            List<IDeviceFunction> allDeviceFuncs = new List<IDeviceFunction>(count);
            List<int> allChannelIDs = new List<int>(count);
            List<int> allDmxChannelIDs = new List<int>(count);
            List<int[]> allDmxChannelOffsets = new List<int[]>(count);

            foreach (var kvp in map)
            {
                int value;

                if (functionMapping.TryGetValue(kvp.Key, out value))
                {
                    allDeviceFuncs.Add(kvp.Key);
                    allChannelIDs.Add(value);
                    // Converts the start channel to a zero-based slot: start channel 1 becomes 0
                    // and 10 becomes 9.
                    allDmxChannelIDs.Add(kvp.Value.Item1 - 1);
                    allDmxChannelOffsets.Add(kvp.Value.Item2);
                }
            }

            deviceFuncs = allDeviceFuncs.ToArray();
            channelIDs = allChannelIDs.ToArray();
            dmxChannelIDs = allDmxChannelIDs.ToArray();
            dmxChannelOffsets = allDmxChannelOffsets.ToArray();

            return deviceFuncs.Length > 0;
        }
    }

    /// <summary>
    /// Each mapping type only names a device function type; the static fields are the predefined
    /// kinds.
    /// </summary>
    public sealed class DmxChannelMappingType
    {
        public static readonly DmxChannelMappingType Rgb8 = new DmxChannelMappingType(DmxRgbFaderFunctionDescriptor.Type);
        public static readonly DmxChannelMappingType Intensity8 = new DmxChannelMappingType(DmxIntensityFaderFunctionDescriptor.Type);
        public static readonly DmxChannelMappingType MultiChannel = new DmxChannelMappingType(DmxRgbFaderFunctionDescriptor.Type);
        public static readonly DmxChannelMappingType RgbwChannel = new DmxChannelMappingType(DmxRgbwFaderFunctionDescriptor.Type);
        public static readonly DmxChannelMappingType SingleChannel = new DmxChannelMappingType(DmxChannelFaderFunctionDescriptor.Type);

        private readonly DeviceFunctionType deviceFuncType;

        public DmxChannelMappingType(DeviceFunctionType functionType)
        {
            deviceFuncType = functionType;
        }

        public DeviceFunctionType FunctionType { get { return deviceFuncType; } }
    }
}
