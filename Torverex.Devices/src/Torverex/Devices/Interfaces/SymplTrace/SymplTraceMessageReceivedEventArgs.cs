/*
 * Carries one decoded SymplTrace frame from SymplTraceConnection to its MessageReceived
 * subscribers: the message type from the header and the JSON payload.
 */
using System;
using System.Net.Sockets;
using Torverex.Contracts.Internal.Common;
using Torverex.Contracts.Internal.Devices;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Devices.Configuration;
using Torverex.Devices.Configuration.Attributes;
using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Interfaces;
using Torverex.Devices.Contracts.Internal.Interfaces.SymplTrace;
using Torverex.Devices.Interfaces.SymplTrace.Topology;
using Torverex.Sympholight.RedisKeyValueStore;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torverex.Devices.Interfaces.SymplTrace
{
    /// <summary>
    /// Event arguments.
    /// </summary>
    internal sealed class SymplTraceMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Payload is null when the frame's length field was zero. A non-empty payload that fails
        /// to parse as JSON never reaches this constructor, because the connection logs the error
        /// and raises no event.
        /// </summary>
        public SymplTraceMessageReceivedEventArgs(SymplTraceMessageType messageType, JObject payload)
        {
            MessageType = messageType;
            Payload = payload;
        }


        /// <summary>
        /// Contains the message type.
        /// </summary>
        public SymplTraceMessageType MessageType { get; }

        /// <summary>
        /// Contains the message payload.
        /// </summary>
        public JObject Payload { get; }
    }
}
