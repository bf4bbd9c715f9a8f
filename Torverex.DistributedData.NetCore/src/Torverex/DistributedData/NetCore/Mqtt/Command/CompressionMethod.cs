/*
 * Compression choices for a command response result, where None means plain text.
 */
using System.Text.Json.Serialization;

namespace Torverex.DistributedData.NetCore.Mqtt.Command;

public enum CompressionMethod
{
    None,
    GZip,
    Deflate,
    Zlib,
    Brotli
}
