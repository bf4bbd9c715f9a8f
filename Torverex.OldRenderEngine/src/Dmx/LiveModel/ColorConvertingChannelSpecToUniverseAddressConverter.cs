/*
 * Specialises the address converter for RGB faders whose output passes through color conversion.
 * It always uses Channel8DmxDataRenderer.Instance and the multi-channel mapping type, and it
 * refuses any other function class. Its GetChannelMapping takes the base mapping and re-registers
 * the universe's functions with the renderer's color conversion updater. It then merges the
 * resulting base addresses into data channel indexes and offsets.
 */
using System;
using Torverex.OldRenderEngine.Rendering.Faders;
using Torverex.OldRenderEngine.Engine.Channels.Specification;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Dmx.LiveModel
{

	public sealed class ColorConvertingChannelSpecToUniverseAddressConverter : ChannelSpecToUniverseAddressConverter
	{
		readonly IDmxRenderer _renderer;
		
		public ColorConvertingChannelSpecToUniverseAddressConverter (IDmxRenderer renderer, ChannelSpecsManager channelManager) :
			base (channelManager, Channel8DmxDataRenderer.Instance, DmxChannelMappingType.MultiChannel) {

			if (FunctionClass != RgbFaderFuncSpec.Class) {
				throw new ArgumentException ("Color convert renderer only supports RgbFaders", "channelManager");
			}

			if (renderer == null) {
				throw new ArgumentNullException ("renderer");
			}

			_renderer = renderer;

		}


		protected override Tuple<int[], int[], int[]> GetChannelMapping
		(DmxOutputUniverse universe,
		IDeviceFunction[] funcs,
		int[] channelIDs,
		int[] dmxChannelIDs,
		int[][] dmxChannelOffsets) {

			var mapping = base.GetChannelMapping (universe, funcs, channelIDs, dmxChannelIDs, dmxChannelOffsets);

			var universes = _renderer.ColorConversionUpdater;

			// Unmapping first frees this universe's blocks, so MapChannels below can reuse them
			// instead of stacking new entries onto the old mappings.
			universes.UnmapChannels(universe);

			int[] persistentIndexes;
			int[] channelBaseAddresses;

			// The spec channel ids serve as color indexes, and only the functions listed in
			// persistentIndexes receive a base address.
			universes.MapChannels (universe, funcs, mapping.Item1, out persistentIndexes, out channelBaseAddresses);

			int[] dataChannelIndexes, dataChannelOffsets;
			YDmxDataRenderer.MergeChannelMapping (funcs, persistentIndexes, channelBaseAddresses, mapping.Item2, out dataChannelIndexes, out dataChannelOffsets);

			// In place of the base class's per-entry first offsets, the third array is zero-filled
			// with one entry per merged offset.
			return new Tuple<int[], int[], int[]> (
				dataChannelIndexes,
				dataChannelOffsets,
				new int[dataChannelOffsets.Length]
			        );
		}
	}
}
