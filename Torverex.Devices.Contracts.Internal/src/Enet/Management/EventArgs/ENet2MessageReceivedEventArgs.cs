/*
 * Carries a received ENet2 message and the IP address it came from.
 */
using System;
using System.Net;
using Torverex.Devices.Contracts.Internal.Enet.Protocol;

namespace Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs
{
    public sealed class ENet2MessageReceivedEventArgs : System.EventArgs
    {
        private readonly IENet2Message _message;
        private IPAddress _sender;

        public ENet2MessageReceivedEventArgs(IENet2Message message, IPAddress sender)
        {
            _message = message;
            Sender = sender;
        }

        public IENet2Message Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Unlike Message, Sender has a setter, so any holder of these event args can replace the
        /// address after construction. The constructor itself assigns it through this setter.
        /// </summary>
        public IPAddress Sender
        {
            get { return _sender; }
            set { _sender = value; }
        }
    }
}
