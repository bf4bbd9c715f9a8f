/*
 * Hands DMX data received on a port to handlers as a buffer plus a count of valid bytes.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Dmx
{
    public sealed class DmxDataReceivedEventArgs : EventArgs
    {
        private readonly int _portIndex;
        private readonly byte[] _data;
        /// <summary>
        /// This count is not checked against _data.Length, and the buffer is not copied, so readers
        /// should bound their reads by both values.
        /// </summary>
        private readonly int _validLength;

        public DmxDataReceivedEventArgs(int portIndex, byte[] data, int validLength)
        {
            _portIndex = portIndex;
            _data = data;
            _validLength = validLength;
        }

        public int PortIndex
        {
            get { return _portIndex; }
        }
        
        public byte[] Data
        {
            get { return _data; }
        }

        public int ValidLength
        {
            get { return _validLength; }
        }


    }
}
