/*
 * Holds one received MQTT command with its name, sender client id and raw message, and parses the
 * JSON payload into a request on the first read of CommandRequest. A payload that fails JSON
 * parsing gives a null request instead of an exception.
 */
using System.Buffers;
using System.Text.Json;
using MQTTnet;

namespace Torverex.DistributedData.NetCore.Mqtt.Command;

public sealed class MqttCommandReceivedArgs
{
    /// <summary>
    /// Lazy so the payload is parsed at most once, and only if a handler reads CommandRequest.
    /// </summary>
    private readonly Lazy<MqttCommandRequest?> _commandRequest;

    public MqttCommandReceivedArgs(string command, string clientId, MqttApplicationMessage applicationMessage)
    {
        Command = command;
        ClientId = clientId;
        ApplicationMessage = applicationMessage;
        _commandRequest = new Lazy<MqttCommandRequest?>(() =>
        {
            try
            {
                return MqttJsonSerializer.Deserialize<MqttCommandRequest>(applicationMessage.Payload.ToArray());
            }
            catch (JsonException)
            {
                // Only JSON errors become null. Lazy caches that null, so later reads don't parse
                // again.
                return null;
            }
        });
    }

    public string Command { get; }
    
    public string ClientId { get; }

    public MqttApplicationMessage ApplicationMessage { get; }

    public MqttCommandRequest? CommandRequest => _commandRequest.Value;
}
