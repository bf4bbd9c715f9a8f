/*
 * Abstracts an MQTT connection. Callers check IsAvailable, publish messages while optionally
 * naming a required licensable feature, and manage topic subscriptions. Incoming traffic arrives
 * through two events, one for raw application messages and one for commands. Subscribe and
 * unsubscribe each accept either a params array or any sequence.
 */
using Torverex.DistributedData.NetCore.Mqtt.Command;
using Torverex.Fundamentals.Licensing;
using MQTTnet;
using MQTTnet.Packets;

namespace Torverex.DistributedData.NetCore.Mqtt;

public interface IMqttAccessor
{
    bool IsAvailable { get; }

    bool PublishServiceStatus { get; }

    string InstanceInformationTopic { get; }

    string VersionPrefixTopic { get; }

    event EventHandler<MqttMessageReceivedEventArgs> ApplicationMessageReceived;

    event EventHandler<MqttCommandReceivedArgs> MqttCommandReceived;

    Task PublishAsync(MqttApplicationMessage applicationMessage, LicensableFeatures? requiredFeature = null);

    Task SubscribeAsync(params MqttTopicFilter[] topicFilters);

    Task SubscribeAsync(IEnumerable<MqttTopicFilter> topicFilters);

    Task UnsubscribeAsync(params string[] topics);

    Task UnsubscribeAsync(IEnumerable<string> topics);
}
