/*
 * Three playback states, written to JSON by name rather than by number, each with a matching
 * Description attribute.
 */
using System;
using System.ComponentModel;
using System.Text.Json.Serialization;


namespace Torverex.Model.Dmx.Content;

[Serializable]
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PlaybackState
{
    [Description("Stopped")] Stopped,
    [Description("Running")] Running,
    [Description("Paused")] Paused,
}
