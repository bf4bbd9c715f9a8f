namespace Torverex.OldRenderEngine.Dmx
{
	using System.Collections.Generic;

	/// <summary>
	/// All mappings from channel to universe.
	/// </summary>
	internal class DmxUniverseChannelRenderMappings
	{
		/// <summary>
		/// Collects the channel mappings of one universe and builds a cached render job from them.
		/// </summary>
		private readonly DmxOutputUniverse _universe;
		private volatile bool _changed;
		private volatile DmxRenderPart _renderJob;
		private volatile List<DmxUniverseChannelRenderMapping> _mappings = new List<DmxUniverseChannelRenderMapping>();
		private volatile bool _sorted = true;

		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <param name="universe">The output DMX universe.</param>
		/// <param name="renderer">The renderer to be usedn</param>
		public DmxUniverseChannelRenderMappings(DmxOutputUniverse universe, IDmxDataRenderer renderer)
		{
			Renderer = renderer;
			_universe = universe;
		}

		public IDmxDataRenderer Renderer { get; }

		/// <summary>
		/// Maps the channels to this universe.
		/// </summary>
		/// <param name="channels">The channels.</param>
		/// <param name="dmxBaseAddresses">The DMX base addresses.</param>
		/// <param name="dmxChannelOffsets">The DMX channel offsets.</param>
		public void MapChannels(int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
		{
			for (var i = 0; i < channels.Length; ++i)
			{
				var map = new DmxUniverseChannelRenderMapping(channels[i], dmxBaseAddresses[i],
				                                              dmxChannelOffsets[i]);
				_mappings.Add(map);
			}
			// Added mappings break the order, so the next unmap or job build sorts the list again.
			_sorted = false;
			Invalidate();
		}

		/// <summary>
		/// Unmaps all channels from this universe.
		/// </summary>
		/// <returns>True, if successful.</returns>
		public bool UnMapAllChannels()
		{
			// Returns false when nothing was mapped, and the cached job is kept.
			if (_mappings.Count > 0)
			{
				_mappings.Clear();
				Invalidate();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unmaps the channels from this universe.
		/// </summary>
		/// <param name="channels">The channels.</param>
		/// <param name="dmxBaseAddresses">The DMX base addresses.</param>
		/// <param name="dmxChannelOffsets">The DMX channel offsets.</param>
		public void UnMapChannels(int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
		{
			var unMapCount = channels.Length;
			if (unMapCount > 0)
			{
				// Sort unMaps
				var unMaps = new List<DmxUniverseChannelRenderMapping>(unMapCount);
				for (var i = 0; i < unMapCount; ++i)
				{
					unMaps.Add(new DmxUniverseChannelRenderMapping(
					           	channels[i], dmxBaseAddresses[i], dmxChannelOffsets[i]));
				}
				unMaps.Sort();

				// Sort mappings
				SortByBaseAddress();

				// Merge
				var mappings = _mappings;
				var mappingsCount = mappings.Count;
				var mergedMappings = new List<DmxUniverseChannelRenderMapping>(mappingsCount);
				var mappingsIndex = 0;
				var unMapIndex = 0;
				// Both lists are sorted, so one pass matches them; each unmap removes one equal
				// mapping.
				var unMap = unMaps[unMapIndex++];
				while (mappingsIndex < mappingsCount)
				{
					var map = mappings[mappingsIndex++];
					while (unMapIndex < unMapCount && unMap.CompareTo(map) < 0)
					{
						unMap = unMaps[unMapIndex++];
					}
					if (map == unMap)
					{
						if (unMapIndex >= unMapCount)
						{
							// When every unmap has been used, the remaining mappings are copied
							// below.
							break;
						}
						unMap = unMaps[unMapIndex++];
					}
					else
					{
						mergedMappings.Add(map);
					}
				}
				while (mappingsIndex < mappingsCount)
				{
					mergedMappings.Add(mappings[mappingsIndex++]); // add the rest
				}

				// assign result
				if (mergedMappings.Count != mappingsCount)
				{
					_mappings = mergedMappings;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Create a render job to render mapped channels to the universe.
		/// </summary>
		/// <returns>The render job.</returns>
		public DmxRenderPart CreateRenderJob()
		{
			// The job is rebuilt only after a change; otherwise the cached job, possibly null, is
			// returned.
			if (_changed)
			{
				SortByBaseAddress();
				var mappingCount = _mappings.Count;
				var channels = new List<int>(mappingCount);
				var baseAddresses = new List<int>(mappingCount);
				var channelOffsets = new List<int>(mappingCount);
				long universeLength = _universe.Length;
				long footPrint = Renderer.FootPrint;
				for (var i = 0; i < _mappings.Count; ++i)
				{
					var map = _mappings[i];
					var baseAddr = map.BaseAddress;
					// Mappings whose footprint would run past the universe end are dropped. The
					// longs keep the sum from overflowing; for example base 510 with footprint 4
					// does not fit a universe of 512.
					if (baseAddr + footPrint <= universeLength)
					{
						//may not exists, if the renderer has a mismatching footprint with mapping
						channels.Add(map.Channel);
						baseAddresses.Add(baseAddr);
						channelOffsets.Add(map.ChannelOffset);
					}
				}
				// Null when no mapping fits.
				_renderJob = channels.Count > 0
					? new DmxRenderPart(Renderer, channels.ToArray(), baseAddresses.ToArray(), channelOffsets.ToArray())
					: null;
				_changed = false;
			}
			return _renderJob;
		}

		/// <summary>
		/// Invalidates this configuration.
		/// </summary>
		internal void Invalidate()
		{
			// Clearing the job forces the next request to rebuild it.
			_renderJob = null;
			_changed = true;
		}

		private void SortByBaseAddress()
		{
			if (!_sorted)
			{
				_mappings.Sort();
				_sorted = true;
			}
		}
	}
}
