/*
 * A command request, identified by its topic and a RequestId, a field that MqttCommandResponse
 * also carries.
 */
using System.Text.Json.Serialization;

namespace Torverex.DistributedData.NetCore.Mqtt.Command;

public class MqttCommandRequest
{
    public string Topic { get; set; }
    
    public Guid RequestId { get; set; }
}
