/*
 * Pairs a received MQTT application message with a client identifier, both fixed at construction.
 */
using MQTTnet;

namespace Torverex.DistributedData.NetCore.Mqtt;

public sealed class MqttMessageReceivedEventArgs(string clientId, MqttApplicationMessage applicationMessage)
{
    public string ClientId { get; } = clientId;

    public MqttApplicationMessage ApplicationMessage { get; } = applicationMessage;
}
