/*
 * Base class for topic status messages. The JsonDerivedType discriminators let serialization
 * through the base type write and read the concrete create, delete or update shape.
 */
using System.Text.Json.Serialization;
using Torverex.DistributedData.NetCore.Mqtt;

namespace Torverex.DistributedData.NetCore.Mqtt.Status;

[JsonDerivedType(typeof(MqttCreateStatusResponse), "createStatusResponse")]
[JsonDerivedType(typeof(MqttDeleteStatusResponse), "deleteStatusResponse")]
[JsonDerivedType(typeof(MqttUpdateStatusResponse), "updateStatusResponse")]
public abstract class MqttStatusResponse(StatusAction action)
{
    public StatusAction Action { get; set; } = action;
}
