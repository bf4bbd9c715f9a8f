/*
 * Status response for a deleted topic, with Action fixed to Delete.
 */
namespace Torverex.DistributedData.NetCore.Mqtt.Status;

public sealed class MqttDeleteStatusResponse(string topic) : MqttStatusResponse(StatusAction.Delete)
{
    public string Topic { get; set; } = topic;
}
