using System.Text.Json;
using System.Text.Json.Serialization;

namespace Torverex.DistributedData.NetCore.Mqtt;

public static class MqttJsonSerializer
{
    /// <summary>
    /// This is an expression-bodied property, so each access builds a new options instance.
    /// </summary>
    private static JsonSerializerOptions SerializerOptions => new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
        Converters =
        {
            new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower, allowIntegerValues: true)
        }
    };

    /// <summary>
    /// Wraps System.Text.Json with one set of options for MQTT payloads. Property names are written
    /// in snake_case_lower and read case-insensitively. Enums are written as snake-case strings,
    /// while integer enum values are still accepted on read.
    /// </summary>
    public static TValue? Deserialize<TValue>(ReadOnlySpan<byte> utf8Json)
    {
        return JsonSerializer.Deserialize<TValue>(utf8Json, SerializerOptions);
    }

    public static string Serialize<TValue>(TValue value)
    {
        return JsonSerializer.Serialize(value, SerializerOptions);
    }

    public static byte[] SerializeToUtf8Bytes<TValue>(TValue value)
    {
        return JsonSerializer.SerializeToUtf8Bytes(value, SerializerOptions);
    }
}
