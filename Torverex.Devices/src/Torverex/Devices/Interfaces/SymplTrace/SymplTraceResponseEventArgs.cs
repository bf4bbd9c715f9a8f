/*
 * Carries a SymplTrace message type and its JSON payload as event data; both are set once in the
 * constructor and exposed read-only.
 */
namespace Torverex.Devices.Interfaces.SymplTrace
{
    using System;
    using Newtonsoft.Json.Linq;

    internal sealed class SymplTraceResponseEventArgs : EventArgs
    {
        private readonly SymplTraceMessageType _messageType;
        private readonly JObject _payload;

        public SymplTraceResponseEventArgs(SymplTraceMessageType messageType, JObject obj)
        {
            this._messageType = messageType;
            this._payload = obj;
        }

        public SymplTraceMessageType MessageType => this._messageType;

        public JObject Payload => this._payload;
    }
}
