/*
 * Keeps one renderer's channel mappings for one universe and turns them into a cached render part.
 * Add appends mappings and marks the list unsorted. Remove sorts both the stored mappings and the
 * ones to remove, then merges them in one pass. Every change drops the cached part and sets
 * _isDirty. GetRenderPart then sorts the list, skips mappings that would run past the universe
 * length and caches the outcome until the next change.
 */
using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
    /// <summary>
    /// Mappings of one renderer in one universe. DmxRenderPart is rebuilt lazily from the sorted mappings after
    /// each change.
    /// </summary>
    internal sealed class RID
    {
        private readonly DmxOutputUniverse _universe;
        private readonly IDmxDataRenderer _renderer;

        /// <summary>
        /// When set, GetRenderPart rebuilds _renderPart before returning it.
        /// </summary>
        private volatile bool _isDirty;
        private volatile List<DmxUniverseChannelRenderMapping> _mappings = new List<DmxUniverseChannelRenderMapping>();
        private volatile DmxRenderPart _renderPart;
        /// <summary>
        /// Starts true because an empty list is already sorted; Add clears it and EnsureSorted
        /// restores it.
        /// </summary>
        private volatile bool _mappingsSorted = true;

        public RID(DmxOutputUniverse universe, IDmxDataRenderer renderer)
        {
            _renderer = renderer;
            _universe = universe;
        }

        public IDmxDataRenderer Renderer
        {
            get { return _renderer; }
        }

        /// <summary>
        /// The three arrays are read in parallel by index, so baseAddresses and offset must be at
        /// least as long as channels. Mappings are appended without any duplicate check.
        /// </summary>
        public void Add(int[] channels, int[] baseAddresses, int[] offset)
        {
            for (int i = 0; i < channels.Length; i++)
            {
                DmxUniverseChannelRenderMapping mapping = new DmxUniverseChannelRenderMapping(channels[i], baseAddresses[i], offset[i]);
                _mappings.Add(mapping);
            }
            _mappingsSorted = false;
            MarkForRebuild();
        }

        /// <summary>
        /// Returns false with no rebuild when there is nothing to remove, so callers can tell
        /// whether the render part changed.
        /// </summary>
        public bool RemoveAll()
        {
            if (_mappings.Count > 0)
            {
                _mappings.Clear();
                MarkForRebuild();
                return true;
            }
            return false;
        }

        public void Remove(int[] channels, int[] baseAddresses, int[] offsets)
        {
            int count = channels.Length;
            if (count > 0)
            {
                List<DmxUniverseChannelRenderMapping> removedMappings = new List<DmxUniverseChannelRenderMapping>(count);
                for (int i = 0; i < count; i++)
                    removedMappings.Add(new DmxUniverseChannelRenderMapping(channels[i], baseAddresses[i], offsets[i]));
                // Sorting both lists lets the loop below walk them together like a merge, moving
                // the removal cursor forward only while it is still below the current mapping.
                removedMappings.Sort();
                EnsureSorted();

                int mappingCount = _mappings.Count;
                
                // The following detects the presence of an mapping specification with the same renderer, 
                // channel and base address, but differing start numbers. Otherwise, this code would be simpler and faster.
                List<DmxUniverseChannelRenderMapping> list = new List<DmxUniverseChannelRenderMapping>(mappingCount);
                int j = 0, ri = 0;
                // count > 0 guarantees element 0 exists; ri now points one past the current
                // removal candidate.
                DmxUniverseChannelRenderMapping removedMapping = removedMappings[ri++];
                while (j < mappingCount)
                {
                    DmxUniverseChannelRenderMapping mapping = _mappings[j++];
                    while (ri < count && Comparer<DmxUniverseChannelRenderMapping>.Default.Compare(removedMapping, mapping) < 0)
                        removedMapping = removedMappings[ri++];
                    // An equal pair drops this mapping and consumes that removal entry, so each
                    // entry deletes at most one stored copy. For example, removing A once from [A,
                    // A] leaves [A], while removing [A, A] leaves an empty list.
                    if (mapping == removedMapping)
                    {
                        if (ri < count)
                        {
                            removedMapping = removedMappings[ri++];
                            continue;
                        }
                        // The last removal entry was used, so the remaining mappings are copied
                        // unchanged and the loop ends.
                        while (j < mappingCount)
                            list.Add(_mappings[j++]);
                    }
                    else
                    {
                        list.Add(mapping);
                    }
                }

                // The list is swapped and the cache invalidated only when something was removed.
                // The merged list is still sorted, so _mappingsSorted needs no change.
                if (list.Count != mappingCount)
                {
                    _mappings = list;
                    MarkForRebuild();
                }
            }
        }

        public DmxRenderPart GetRenderPart()
        {
            if (_isDirty)
            {
                EnsureSorted();
                // Build a new set of renderers that match the currently available universes. 
                int count = _mappings.Count;
                List<int> channels = new List<int>(count);
                List<int> baseAddresses = new List<int>(count);
                List<int> offsets = new List<int>(count);
                // Widening to long keeps baseAddress + footprint from overflowing int.
                long universeLength = _universe.Length;
                long renderFootprint = Renderer.FootPrint;
                for (int i = 0; i < _mappings.Count; i++)
                {
                    DmxUniverseChannelRenderMapping mapping = _mappings[i];
                    int baseAddress = mapping.BaseAddress;
                    // Example: for a 512-byte universe and a footprint of 3, base address 510
                    // gives 513 > 512 and is skipped, while 509 gives exactly 512 and is kept.
                    if (baseAddress + renderFootprint > universeLength)
                        continue; // Drop any assignments that do not fit in the current length of the _universe
                    channels.Add(mapping.Channel);
                    baseAddresses.Add(baseAddress);
                    offsets.Add(mapping.ChannelOffset);
                }

                // No fitting mapping caches null, so callers get null both for an empty list and
                // for a list where nothing fits. _isDirty is cleared either way, so that null is
                // not rebuilt on every call.
                _renderPart = channels.Count > 0 ? new DmxRenderPart(Renderer, channels.ToArray(), baseAddresses.ToArray(), offsets.ToArray()) : null;
                _isDirty = false; 
            }
            return _renderPart;
        }

        /// <summary>
        /// Internal so code outside this class can also force the next GetRenderPart to rebuild.
        /// </summary>
        internal void MarkForRebuild()
        {
            _renderPart = null;
            _isDirty = true;
        }

        private void EnsureSorted()
        {
            if (!_mappingsSorted)
            {
                _mappings.Sort();
                _mappingsSorted = true;
            }
        }
    }
}
