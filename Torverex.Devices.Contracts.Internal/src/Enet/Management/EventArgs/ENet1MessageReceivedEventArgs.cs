/*
 * Carries a received ENet1 message of any type TMessageClass together with the IP address it came
 * from; both are set once in the constructor and exposed read-only, with no null checks.
 */
using System;
using System.Net;

namespace Torverex.Devices.Contracts.Internal.Enet.Management.EventArgs
{
    public sealed class ENet1MessageReceivedEventArgs<TMessageClass> : System.EventArgs
    {
        private readonly TMessageClass _message;
        private readonly IPAddress _sender;

        public ENet1MessageReceivedEventArgs(IPAddress sender, TMessageClass message)
        {
            _sender = sender;
            _message = message;
        }

        public TMessageClass Message
        {
            get { return _message; }
        }

        public IPAddress Sender
        {
            get { return _sender; }
        }
    }
}
