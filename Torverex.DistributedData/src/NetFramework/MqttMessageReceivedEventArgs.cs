using System;

namespace Torverex.DistributedData.NetFramework
{
    /// <summary>
    /// Provides a message that arrived on a subscribed MQTT topic of the pool.
    /// </summary>
    /// <remarks>
    /// It stands in the namespace of the core's pool (<c>DataHubClient</c>) rather than in
    /// <c>Torverex.DistributedData</c>: the broker accessor of the services has a type of the same
    /// name in <c>Torverex.DistributedData.NetCore.Mqtt</c>, and its users import both namespaces.
    /// </remarks>
    public sealed class MqttMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes the instance of the <see cref="MqttMessageReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="topic">The topic the message was published to.</param>
        /// <param name="payload">The raw payload of the message.</param>
        /// <param name="senderId">The identifier of the client that published the message.</param>
        public MqttMessageReceivedEventArgs(string topic, byte[] payload, string senderId)
        {
            Topic = topic;
            Payload = payload;
            SenderId = senderId;
        }

        /// <summary>
        /// The topic the message was published to.
        /// </summary>
        public string Topic { get; }

        /// <summary>
        /// The raw payload of the message.
        /// </summary>
        public byte[] Payload { get; }

        /// <summary>
        /// The identifier of the client that published the message.
        /// </summary>
        public string SenderId { get; }
    }
}
