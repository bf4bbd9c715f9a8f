/*
 * Packs color-converted channels into fixed-size blocks of a shared channel space. Each
 * ColorConversionMapping ties one universe and one converter to one block id. MapChannels finds
 * each function's color profile and picks or creates a converter for it. It then appends the
 * function's color index to a mapping that still has room and returns the base address it got.
 * UnmapChannels drops a universe's mappings so they can be rebuilt, and AllocateBlock reuses freed
 * block ids lowest first. The converter list passed to the constructor is the same list that
 * GetConverter appends new converters to.
 */
using System;
using System.Collections.Generic;
using Torverex.OldRenderEngine.Dmx.Topology;
using Torverex.OldRenderEngine.Rendering.Data;
using Torverex.Devices.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration;


namespace Torverex.OldRenderEngine.Dmx.LiveModel
{
	public class ColorConversionConfigUpdater<T>
	{
		readonly List<IConverter<T>> _converter;
		readonly List<ColorConversionMapping<T>> _mappings;
		readonly int _channelBlockSize;

		Func<ColorProfile, IConverter<T>> _defaultConverterFunc;

		/// <summary>
		/// AllocateBlock returns this value and adds one when no gap exists. UnmapChannels resets
		/// it to the highest remaining block id plus one, which is 1 when no mapping is left.
		/// </summary>
		int _blockCount;

		public ColorConversionConfigUpdater (List<IConverter<T>> converter, Func<ColorProfile, IConverter<T>> defaultConverterFunc, int channelBlockSize = 512)
		{
			_mappings = new List<ColorConversionMapping<T>> ();
			_channelBlockSize = channelBlockSize;
			_converter = converter;
			_defaultConverterFunc = defaultConverterFunc;
		}


		public int ChannelBlockSize {
			get {
				return _channelBlockSize;
			}
		}


		public int BlockCount {
			get {
				return _blockCount;
			}
			private set {
				_blockCount = value;
			}
		}

		/// <summary>
		/// Unmaps the channels.
		/// </summary>
		/// <param name="universe">Universe.</param>
		public void UnmapChannels (DmxOutputUniverse universe)
		{
			// remove all mappings to the universe
			_mappings.RemoveAll (x => x.Universe == universe);

			var maxBlockId = 0;
			_mappings.ForEach (x => maxBlockId = Math.Max (x.BlockId, maxBlockId));
			BlockCount = maxBlockId + 1;
		}


		/// <summary>
		/// Returns two index-aligned arrays: the positions in funcs that were mapped and their base
		/// addresses. Functions with no color profile or no converter are skipped, so the result is
		/// true only when every function got an address. With empty funcs it is true and both
		/// arrays are empty.
		/// </summary>
		public bool MapChannels (DmxOutputUniverse universe, IDeviceFunction[] funcs, int[] colorIndexes, out int[] mappedFunctions, out int[] channelBaseAddresses)
		{
			var persistentIndexes = new List<int> (funcs.Length);
			var allocatedIndexes = new List<int> (funcs.Length);

			for (var i = 0; i < funcs.Length; i++) {
				var profile = GetColorProfile (funcs[i]);
				if (profile == null) {
					continue;
				}

				var converter = GetConverter (profile);
				if (converter == null) {
					continue;
				}

				var colorIndex = colorIndexes [i];
				// Each call appends colorIndex to a mapping, so mapping the same universe again
				// without UnmapChannels fills fresh slots.
				var index = GetChannelBaseAddress (universe, converter, colorIndex);

				allocatedIndexes.Add (index);
				persistentIndexes.Add (i);
			}

			mappedFunctions = persistentIndexes.ToArray ();
			channelBaseAddresses = allocatedIndexes.ToArray ();
			return persistentIndexes.Count == funcs.Length;
		}


		public ColorConversionMapping<T>[] GetMappings ()
		{
			return _mappings.ToArray ();
		}

		/// <summary>
		/// Searches linearly by profile and passes over null entries via the ?. check. When nothing
		/// matches, the factory's result is appended even if it is null, and a null result makes
		/// MapChannels skip that function.
		/// </summary>
		IConverter<T> GetConverter (ColorProfile profile)
		{
			for (var i = 0; i < _converter.Count; i++)
			{
				var t = _converter[i];
				if (profile == t?.Profile)
				{
					return t;
				}
			}

			var converter = _defaultConverterFunc(profile);
			_converter.Add(converter);
			return converter;
		}


		static ColorProfile GetColorProfile (IDeviceFunction func)
		{
			ColorProfile result = null;
			// Only a ProfiledDeviceFunctionDescriptor carries a color profile; any other
			// descriptor yields null.
			var desc = func.Descriptor.FunctionChannelDescriptor as ProfiledDeviceFunctionDescriptor;
			if (desc != null) {
				result = desc.ColorProfile;
			}
			return result;
		}


		/// <summary>
		/// The count is taken before the new id is added, so the first entry starts at the block
		/// start. With block size 512, a 3-channel profile and a mapping in block 2 that holds 4
		/// ids, the address is 2 * 512 + 4 * 3 = 1036.
		/// </summary>
		int GetChannelBaseAddress (DmxOutputUniverse universe, IConverter<T> converter, int index)
		{
			var mapping = GetColorConversionMap (universe, converter);
			var channels = mapping.Converter.Profile.NumChannels;
			var channelIds = mapping.ChannelIds;
			var count = channelIds.Count * channels;
			channelIds.Add (index);

			return mapping.BlockId * ChannelBlockSize + count;
		}

		bool CanAllocateBlock (ColorConversionMapping<T> mapping)
		{
			var channels = mapping.Converter.Profile.NumChannels;
			// Checks that one more entry still ends inside the block. With 3 channels and 512 per
			// block, 170 entries fit (510) and the 171st (513) forces a new mapping.
			return (mapping.ChannelIds.Count + 1) * channels <= ChannelBlockSize;
		}


		ColorConversionMapping<T> GetColorConversionMap (DmxOutputUniverse universe, IConverter<T> converter)
		{
			var numMappings = _mappings.Count;
			for (var i = 0; i < numMappings; i++) {
				var mapping = _mappings [i];
				if (mapping.Universe == universe && mapping.Converter == converter && CanAllocateBlock (mapping)) {
					return mapping;
				}
			}

			var result = new ColorConversionMapping<T> (universe, converter, AllocateBlock ());
			_mappings.Add (result);
			return result;
		}


		int AllocateBlock ()
		{
			// Comparing each sorted used id with its position finds the lowest free id: for [0, 1,
			// 3], position 2 holds 3, so block 2 is returned.
			var indexes = _mappings.ConvertAll (x => x.BlockId);
			indexes.Sort ();
			var count = indexes.Count;
			for (var blockId = 0; blockId < count; blockId++) {
				if (blockId < indexes [blockId]) {
					return blockId;
				}
			}
			return BlockCount++;
		}
	}
}
