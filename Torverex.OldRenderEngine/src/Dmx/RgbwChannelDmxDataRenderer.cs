/*
 * Shared single instance for the RGBW function class that writes already converted float channel
 * values as one 8-bit DMX channel each.
 */
using Torverex.Devices.Configuration;
using Torverex.OldRenderEngine.Rendering.Faders;

namespace Torverex.OldRenderEngine.Dmx
{
  public sealed class RgbwChannelDmxDataRenderer : IDmxDataRenderer
  {
    private static RgbwChannelDmxDataRenderer _instance;
    private RgbwChannelDmxDataRenderer()
    {
    }

    public static RgbwChannelDmxDataRenderer Instance
    {
      get { return _instance ?? (_instance = new RgbwChannelDmxDataRenderer()); }
    }

    public int FootPrint
    {
      get { return 1; }
    }

    public DeviceFunctionClass FunctionClass
    {
      get { return RgbwFaderFuncSpec.Class; }
    }

    /// <summary>
    /// Writes each converted RGBW channel value (0..1, clamped) as one 8-bit DMX channel at base
    /// address plus offset.
    /// </summary>
    public void Render(object channelValues, byte[] dmxData, int[] channels, int[] dmxBaseAddresses, int[] dmxChannelOffsets)
    {
      // channelValues must be a float array, or the cast throws. The three index arrays run in
      // parallel, and channels[i] picks the value.
      var values = (float[])channelValues;
      for (int i = 0; i < channels.Length; i++)
      {
        dmxData[dmxBaseAddresses[i] + dmxChannelOffsets[i]] = ToDmx(values[channels[i]]);
      }
    }

    private static byte ToDmx(float value)
    {
      if (value <= 0f) return 0;
      if (value >= 1f) return 255;
      // Rounds to the nearest step, for example 0.25 gives 63.75 + 0.5 = 64.25, stored as 64.
      return (byte)(value * 255f + 0.5f);
    }
  }
}
