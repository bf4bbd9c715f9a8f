/*
 * Lamp states as byte codes, serialized to JSON by name, not number.
 */
using System.Text.Json.Serialization;

namespace Torverex.Model.Devices.Rdm;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LampState : byte
{
    Off = 0x00,
    On = 0x01,
    Strike = 0x02,
    Standby = 0x03,
    NotPresent = 0x04,
    Error = 0x7F,
}
