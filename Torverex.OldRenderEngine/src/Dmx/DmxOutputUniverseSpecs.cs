/*
 * Keeps DMX output universe specifications in one list behind a single lock, where they can be
 * created, removed, cleared and copied. Each spec is built with a reference back to this owner.
 * Through that owner, internal code can hold the same monitor with Lock and Unlock and can raise
 * MappingChanged and UniverseChanged. Mapping events reuse one shared argument object rather than
 * allocating one per event.
 */
using System;
using System.Collections.Generic;
using Torverex.Contracts.Internal.Common;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Dmx
{
    public sealed class DmxOutputUniverseSpecs
    {
        /// <summary>
        /// The public members touch this list only while holding _sync, and AsHashSet hands out a
        /// copy rather than the list itself.
        /// </summary>
        private readonly List<DmxOutputUniverseSpec> _universes = new List<DmxOutputUniverseSpec>();
        public event EventHandler<DmxMappingEventArgs> MappingChanged;
        public event EventHandler<ValueEventArgs<DmxOutputUniverseSpec>> UniverseChanged;
        private readonly object _sync = new object();
        /// <summary>
        /// Every RaiseMappingChanged call reuses this one instance, so a handler should read its
        /// fields during the call and not keep the object, since the next raise overwrites them.
        /// </summary>
        private readonly DmxMappingEventArgs _eventArgs = new DmxMappingEventArgs();
        
        public void Clear()
        {
            lock (_sync)
            {
                _universes.Clear();
            }
        }

        public DmxOutputUniverseSpec CreateUniverse(int universeLength, Guid id)
        {
            // The spec is constructed outside the lock, and only the list insertion needs _sync.
            DmxOutputUniverseSpec universe = new DmxOutputUniverseSpec(this, universeLength, id);
            lock (_sync)
            {
                _universes.Add(universe);
            }
            return universe;
        }

        public bool DeleteUniverse(DmxOutputUniverseSpec universe)
        {
            lock (_sync)
            {
                // Returns false if the spec is not in the list, for example after Clear.
                return _universes.Remove(universe);
            }
        }

        /// <summary>Builds a new HashSet from the current universe specifications.
        /// This method is thread safe.</summary>
        public HashSet<DmxOutputUniverseSpec> AsHashSet()
        {
            lock (_sync)
            {
                return new HashSet<DmxOutputUniverseSpec>(_universes);
            }
        }

        #region Internal
        /// <summary>
        /// Enters the same monitor the public methods use, so internal code can keep the list
        /// stable across several steps. Each Lock must be matched by Unlock on the same thread, or
        /// Monitor.Exit throws SynchronizationLockException.
        /// </summary>
        internal void Lock()
        {
            System.Threading.Monitor.Enter(_sync);
        }

        internal void Unlock()
        {
            System.Threading.Monitor.Exit(_sync);
        }

        internal void RaiseMappingChanged(DmxMappingEventKind kind, DmxOutputUniverseSpec universe, int dmxStartChannel, IDeviceFunction function)
        {
            _eventArgs.Kind = kind;
            _eventArgs.Universe = universe;
            _eventArgs.DmxStartChannel = dmxStartChannel;
            _eventArgs.Function = function;
            if (MappingChanged != null)
                MappingChanged(this, _eventArgs);
        }

        internal void RaiseUniverseChanged(ValueEventArgs<DmxOutputUniverseSpec> args)
        {
            if (UniverseChanged != null)
                UniverseChanged(this, args);
        }
        #endregion
    }
}
