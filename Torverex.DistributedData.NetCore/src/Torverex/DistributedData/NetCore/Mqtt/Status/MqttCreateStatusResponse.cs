/*
 * Status response for a created topic, with Action fixed to Create.
 */
namespace Torverex.DistributedData.NetCore.Mqtt.Status;

public sealed class MqttCreateStatusResponse(string topic) : MqttStatusResponse(StatusAction.Create)
{
    public string Topic { get; set; } = topic;
}
