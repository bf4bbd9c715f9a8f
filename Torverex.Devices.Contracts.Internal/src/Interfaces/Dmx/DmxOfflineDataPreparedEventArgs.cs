/*
 * Reports offline DMX data prepared for one index as an array of strings and an array of integer
 * hashes. Both arrays are stored without copying, and their lengths are not checked against each
 * other.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dmx
{
    public sealed class DmxOfflineDataPreparedEventArgs : EventArgs
    {
        private readonly int _index;
        private readonly string[] _offlineData;
        private readonly int[] _hashes;

        public DmxOfflineDataPreparedEventArgs(int index, string[] offlineData, int[] hashes)
        {
            _index = index;
            _offlineData = offlineData;
            _hashes = hashes;
        }

        public int Index
        {
            get { return _index; }
        }

        public string[] OfflineData
        {
            get { return _offlineData; }
        }

        public int[] Hashes
        {
            get { return _hashes; }
        }
    }
}
