/*
 * Carries a SymplTrace message type and its JSON payload as event data, both fixed once in the
 * constructor and exposed only through read-only properties.
 */
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using System;
    using Newtonsoft.Json.Linq;

    internal sealed class PayloadReceivedEventArgs : EventArgs
    {
        private readonly SymplTraceMessageType _messageType;
        private readonly JObject _payload;

        public PayloadReceivedEventArgs(SymplTraceMessageType messageType, JObject payload)
        {
            _messageType = messageType;
            _payload = payload;
        }

        public SymplTraceMessageType MessageType => _messageType;
        public JObject Payload => _payload;
    }
}
