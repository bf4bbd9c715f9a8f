/*
 * Connects a channel specification manager to a DMX output universe. The constructor first checks
 * that the manager, the data renderer and the mapping type all belong to one function class.
 * MapChannels then clears the renderer's earlier channel assignments on a universe and pulls the
 * spec's mappings for the chosen mapping type as arrays. It passes those arrays through the
 * virtual GetChannelMapping and applies the result to the universe. Subclasses change only
 * GetChannelMapping, so the order of clearing, fetching and applying stays fixed.
 */
using System;
using System.Collections.Generic;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.Devices;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
	
	public class ChannelSpecToUniverseAddressConverter
	{
		readonly ChannelSpecsManager _channelManager;
		readonly protected IDmxDataRenderer _dataRenderer;
		readonly protected DmxChannelMappingType _mappingType;
		readonly IDeviceFunctionClass _funcClass;

		public ChannelSpecToUniverseAddressConverter (ChannelSpecsManager channelManager, IDmxDataRenderer dataRenderer, DmxChannelMappingType mappingType)
		{
			if (channelManager == null) {
				throw new ArgumentNullException ("channelManager");
			}
			var funcClass = channelManager.FunctionClass;

			if (dataRenderer == null) {
				throw new ArgumentNullException ("dataRenderer");
			}
			// The function class is read from the manager first, so both later checks compare
			// against it; any mismatch throws before a field is set.
			if (dataRenderer.FunctionClass != funcClass) {
				throw new ArgumentException ("Does not match function class of the channel manager.", "dataRenderer");
			}

			if (mappingType == null) {
				throw new ArgumentNullException ("mappingType");
			}
			if (mappingType.FunctionType.FunctionClass != funcClass) {
				throw new ArgumentException ("Does not match function class of the channel manager.", "mappingType");
			}

			_funcClass = funcClass;
			_channelManager = channelManager;
			_dataRenderer = dataRenderer;
			_mappingType = mappingType;
		}


		public IDeviceFunctionClass FunctionClass {
			get {
				return _funcClass;
			}
		}


		public ChannelSpecsManager ChannelManager {
			get {
				return _channelManager;
			}
		}


		/// <summary>
		/// The unmap below runs unconditionally, so when AsArrays returns false the universe is
		/// left with no mappings for this renderer.
		/// </summary>
		public void MapChannels (Dictionary<IDeviceFunction, int> channelMaps, DmxOutputUniverseSpec universeSpec, DmxOutputUniverse universe)
		{

			// reset existing mappings
			universe.UnMapAllChannels (_dataRenderer);

			// update existing mappings, but don't create new ones
			// because the renderer needs to iterate differently than the validator

			IDeviceFunction[] functions;
			int[] specChannelIds, dataChannelIds;
			int[][] dataChannelOffsets;

			// The arrays reach GetChannelMapping index-aligned: it reads the offsets list at the
			// same index i as the data channel id.
			if (universeSpec.GetChannelMappings (_mappingType).AsArrays (channelMaps, out functions, out specChannelIds, out dataChannelIds, out dataChannelOffsets)) {
				var mapping = GetChannelMapping (universe, functions, specChannelIds, dataChannelIds, dataChannelOffsets);

				universe.MapChannels (mapping.Item1, mapping.Item2, mapping.Item3, _dataRenderer);
			}
		}


		/// <summary>
		/// Returns the spec channel ids and data channel ids as they came in, plus one DMX offset
		/// per entry, taken from its first listed offset or 0 when it lists none. For offsets
		/// [[2,5],[],[7]] the third array is [2,0,7].
		/// </summary>
		protected virtual Tuple<int[], int[], int[]> GetChannelMapping (DmxOutputUniverse universe, IDeviceFunction[] funcs, int[] channelIDs, int[] dmxChannelIDs, int[][] dmxChannelOffsets)
		{
			var mappedChannels = new int[dmxChannelIDs.Length];

			for (var i = 0; i < mappedChannels.Length; i++) {
				mappedChannels [i] = dmxChannelOffsets[i].Length > 0 ? dmxChannelOffsets[i][0] : 0;
			}

			return new Tuple<int[], int[], int[]> (
				channelIDs,
				dmxChannelIDs,
				mappedChannels
			);
		}
	}
}
