/*
 * Marked as a singleton service, it holds a replaceable topic list that starts out empty.
 */
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.DistributedData.NetCore.Mqtt;

[SingletonService]
public class MqttSubscription
{
    public IEnumerable<string> Topics { get; set; } = new List<string>();
}
