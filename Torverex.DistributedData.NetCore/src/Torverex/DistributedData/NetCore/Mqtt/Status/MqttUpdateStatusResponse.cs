/*
 * An update status holding the old and new topic. The parameterless constructor sets both to empty
 * strings.
 */
namespace Torverex.DistributedData.NetCore.Mqtt.Status;

public sealed class MqttUpdateStatusResponse(string oldTopic, string newTopic) : MqttStatusResponse(StatusAction.Update)
{
    public MqttUpdateStatusResponse() : this(string.Empty, string.Empty)
    {
    }

    public string New { get; set; } = newTopic;

    public string Old { get; set; } = oldTopic;
}
