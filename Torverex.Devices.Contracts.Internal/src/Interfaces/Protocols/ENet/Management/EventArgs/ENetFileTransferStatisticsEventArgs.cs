/*
 * Reports progress of an ENet file transfer: its state, an opaque token, a display name, bytes
 * transferred, total bytes and elapsed transfer time. All six values are stored as passed and
 * exposed read-only. Nothing is derived here, so any progress ratio or rate is left to the reader.
 */
using System;
using Torverex.Devices.Contracts.Internal.Enet.Management;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs
{
    public class ENetFileTransferStatisticsEventArgs : System.EventArgs
    {
        private readonly ENetFileTransferState _currentState;
        private readonly object _token;
        private readonly string _displayName;
        /// <summary>
        /// Byte counts are int, so sizes above 2,147,483,647 bytes cannot be represented. The
        /// constructor does not check that bytesTransferred stays within bytesTotal, nor that
        /// either value is non-negative.
        /// </summary>
        private readonly int _bytesTransferred;
        private readonly int _bytesTotal;
        private readonly TimeSpan _totalTransferTime;

        public ENetFileTransferStatisticsEventArgs(ENetFileTransferState currentState, object token, string displayName, int bytesTransferred, int bytesTotal, TimeSpan totalTransferTime)
        {
            _currentState = currentState;
            _token = token;
            _displayName = displayName;
            _bytesTransferred = bytesTransferred;
            _bytesTotal = bytesTotal;
            _totalTransferTime = totalTransferTime;
        }

        public ENetFileTransferState CurrentState
        {
            get { return _currentState; }
        }

        public object Token
        {
            get { return _token; }
        }

        public string DisplayName
        {
            get { return _displayName; }
        }

        public int BytesTransferred
        {
            get { return _bytesTransferred; }
        }

        public int BytesTotal
        {
            get { return _bytesTotal; }
        }

        public TimeSpan TotalTransferTime
        {
            get { return _totalTransferTime; }
        }
    }
}
