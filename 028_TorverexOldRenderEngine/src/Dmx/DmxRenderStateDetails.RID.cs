using System;
using System.Collections.Generic;

namespace Torverex.OldRenderEngine.Dmx
{
    /// <summary>
    /// Mappings of one renderer in one universe. OID is rebuilt lazily from the sorted JIDs after
    /// each change.
    /// </summary>
    internal sealed class RID
    {
        private readonly DmxOutputUniverse _universe;
        private readonly IDmxDataRenderer _renderer;

        private volatile bool _isDirty;
        private volatile List<JID> _tempJids = new List<JID>();
        private volatile OID _oid;
        private volatile bool _jidsSorted = true;

        public RID(DmxOutputUniverse universe, IDmxDataRenderer renderer)
        {
            _renderer = renderer;
            _universe = universe;
        }

        public IDmxDataRenderer Renderer
        {
            get { return _renderer; }
        }

        public void Add(int[] channels, int[] baseAddresses, int[] offset)
        {
            for (int i = 0; i < channels.Length; i++)
            {
                JID jid = new JID(channels[i], baseAddresses[i], offset[i]);
                _tempJids.Add(jid);
            }
            _jidsSorted = false;
            MarkForRebuild();
        }

        public bool RemoveAll()
        {
            if (_tempJids.Count > 0)
            {
                _tempJids.Clear();
                MarkForRebuild();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both lists are sorted, so one merge pass removes matches. Each removal spec consumes at
        /// most one equal entry.
        /// </summary>
        public void Remove(int[] channels, int[] baseAddresses, int[] offsets)
        {
            int count = channels.Length;
            if (count > 0)
            {
                List<JID> removedJids = new List<JID>(count);
                for (int i = 0; i < count; i++)
                    removedJids.Add(new JID(channels[i], baseAddresses[i], offsets[i]));
                removedJids.Sort();
                EnsureSorted();

                int jidCount = _tempJids.Count;
                
                // The following detects the presence of an mapping specification with the same renderer, 
                // channel and base address, but differing start numbers. Otherwise, this code would be simpler and faster.
                List<JID> list = new List<JID>(jidCount);
                int j = 0, ri = 0;
                JID rjid = removedJids[ri++];
                while (j < jidCount)
                {
                    JID jid = _tempJids[j++];
                    while (ri < count && Comparer<JID>.Default.Compare(rjid, jid) < 0)
                        rjid = removedJids[ri++];
                    if (jid == rjid)
                    {
                        // Once every spec is consumed, the rest are copied unchanged.
                        if (ri < count)
                        {
                            rjid = removedJids[ri++];
                            continue;
                        }
                        while (j < jidCount)
                            list.Add(_tempJids[j++]);
                    }
                    else
                    {
                        list.Add(jid);
                    }
                }

                // Rebuild is only forced when something was actually removed.
                if (list.Count != jidCount)
                {
                    _tempJids = list;
                    MarkForRebuild();
                }
            }
        }

        public OID GetRenderOID()
        {
            if (_isDirty)
            {
                EnsureSorted();
                // Build a new set of renderers that match the currently available universes. 
                int count = _tempJids.Count;
                List<int> channels = new List<int>(count);
                List<int> baseAddresses = new List<int>(count);
                List<int> offsets = new List<int>(count);
                long universeLength = _universe.Length;
                long renderFootprint = Renderer.FootPrint;
                for (int i = 0; i < _tempJids.Count; i++)
                {
                    JID jid = _tempJids[i];
                    int baseAddress = jid.BaseAddress;
                    // For example, with footprint 3 in a 512 universe, base 510 is dropped because
                    // 513 > 512. Long operands avoid overflow.
                    if (baseAddress + renderFootprint > universeLength)
                        continue; // Drop any assignments that do not fit in the current length of the _universe
                    channels.Add(jid.Channel);
                    baseAddresses.Add(baseAddress);
                    offsets.Add(jid.ChannelOffset);
                }

                // Null means this renderer has nothing that fits in the universe.
                _oid = channels.Count > 0 ? new OID(Renderer, channels.ToArray(), baseAddresses.ToArray(), offsets.ToArray()) : null;
                _isDirty = false; 
            }
            return _oid;
        }

        internal void MarkForRebuild()
        {
            _oid = null;
            _isDirty = true;
        }

        private void EnsureSorted()
        {
            if (!_jidsSorted)
            {
                _tempJids.Sort();
                _jidsSorted = true;
            }
        }
    }
}
