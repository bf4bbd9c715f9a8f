/*
 * Carries prepared offline data for one DMX index together with its hashes; the arrays are stored
 * as passed, not copied, so later changes made through the caller's references are visible to
 * handlers.
 */
using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Dmx;

namespace Torverex.Devices.Interfaces.Dmx
{
    /// <summary>
    /// Event arguments for the OfflineDataPrepared event.
    /// </summary>
    public sealed class DmxOfflineDataPreparedEventArgs : EventArgs
    {
        private readonly int _index;
        private readonly string[] _offlineData;
        private readonly int[] _hashes;

        public DmxOfflineDataPreparedEventArgs(int index, string[] offlineData, int[] hashes)
        {
            this._index = index;
            this._offlineData = offlineData;
            this._hashes = hashes;
        }

        public int Index => this._index;

        public string[] OfflineData => this._offlineData;

        public int[] Hashes => this._hashes;
    }
}
