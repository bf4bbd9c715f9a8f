/*
 * A command's result string, the compression applied to it, and the matching RequestId.
 */
namespace Torverex.DistributedData.NetCore.Mqtt.Command;

public sealed class MqttCommandResponse
{
    public CompressionMethod Compression { get; set; }
    
    public string Result { get; set; }

    public Guid RequestId { get; set; }
}
