/*
 * Fills an MQTT command response with a result string, optionally compressed. The text is UTF-8
 * encoded, written through a compression stream picked by the method, and the compressed bytes are
 * Base64-encoded so that Result stays a string. The chosen method is stored next to the result so
 * a reader knows how to reverse it.
 */
using System.Text;
using Torverex.DistributedData.NetCore.Mqtt.Command;

namespace Torverex.DistributedData.NetCore.Extensions;

public static class MqttCommandResponseExtensions
{
    public static void SetCompressedResult(this MqttCommandResponse response, string input,
        CompressionMethod method)
    {
        var result = method switch
        {
            CompressionMethod.None => input,
            CompressionMethod.GZip => Convert.ToBase64String(Compress(input,
                static stream => new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionLevel.Optimal))),
            CompressionMethod.Deflate => Convert.ToBase64String(Compress(input,
                static stream => new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionLevel.Optimal))),
            CompressionMethod.Zlib => Convert.ToBase64String(Compress(input,
                static stream => new System.IO.Compression.ZLibStream(stream, System.IO.Compression.CompressionLevel.Optimal))),
            CompressionMethod.Brotli => Convert.ToBase64String(Compress(input,
                static stream => new System.IO.Compression.BrotliStream(stream, System.IO.Compression.CompressionLevel.Optimal))),
            _ => throw new ArgumentOutOfRangeException(nameof(method), method, "The selected compression algorithm is not supported.")
        };
        
        // Compression and Result are only assigned after the switch succeeds, so an unsupported
        // method throws before the response is touched.
        response.Compression = method;
        response.Result = result;
    }

    private static byte[] Compress(string input, Func<Stream, Stream> createCompressionStream)
    {
        var inBytes = Encoding.UTF8.GetBytes(input);
        using var outStream = new MemoryStream();
        // The compression stream must be disposed before ToArray, because disposal flushes its
        // last block into outStream. Reading earlier would return truncated data.
        using (var gZipStream = createCompressionStream(outStream))
        {
            gZipStream.Write(inBytes, 0, inBytes.Length);
        }

        return outStream.ToArray();
    }
}
