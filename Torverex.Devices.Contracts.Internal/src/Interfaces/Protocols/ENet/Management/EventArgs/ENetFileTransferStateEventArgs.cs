/*
 * Reports the current state of an ENet file transfer along with an opaque token object.
 */
using System;
using Torverex.Devices.Contracts.Internal.Enet.Management;

namespace Torverex.Devices.Contracts.Internal.Interfaces.Protocols.ENet.Management.EventArgs
{
    public sealed class ENetFileTransferStateEventArgs : System.EventArgs
    {
        private readonly ENetFileTransferState _currentState;
        /// <summary>
        /// The token is stored and returned unchanged and is never inspected here, so handlers get
        /// back exactly the object that was passed in.
        /// </summary>
        private readonly object _token;

        public ENetFileTransferStateEventArgs(ENetFileTransferState currentState, object token)
        {
            _currentState = currentState;
            _token = token;
        }

        public ENetFileTransferState CurrentState
        {
            get { return _currentState; }
        }

        public object Token
        {
            get { return _token; }
        }
    }
}
