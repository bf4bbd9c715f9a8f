/*
 * Hands out universe indices to buses in first-seen order. The first distinct bus ID gets 0 and
 * the next gets 1, and a bus seen again keeps its earlier index.
 */
using System;
using System.Collections.Generic;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Repository
{
    public class RepositoryUniverseMapping
    {
        private readonly Dictionary<Guid, int> _busToIndexMapping = new Dictionary<Guid, int>();

        private int _index = 0;

        public int GetBusIndex(IBus bus)
        {
            if (bus is null)
            {
                // A null bus maps to -1, the value also written to a disconnected fixture's
                // universe.
                return -1;
            }

            if (!_busToIndexMapping.TryGetValue(bus.ID, out var index))
            {
                index = _index;
                _busToIndexMapping.Add(bus.ID, index);
                _index++;
            }

            return index;
        }

        /// <summary>
        /// Numbering restarts at 0 and every bus is forgotten, so indices given out earlier can go
        /// to different buses afterwards.
        /// </summary>
        public void Reset()
        {
            _index = 0;
            _busToIndexMapping.Clear();
        }
    }
}
